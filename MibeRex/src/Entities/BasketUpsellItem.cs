/*
 * Immutable pair of an item id and quantity; both are set only through the constructor.
 */
namespace MibeRex.Entities
{
    public class BasketUpsellItem
    {
        public long Id { get; private set; }
        public int Quantity { get; private set; }

        public BasketUpsellItem(long id, int quantity)
        {
            Id = id;
            Quantity = quantity;
        }
    }
}
