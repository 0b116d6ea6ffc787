/*
 * Records one chosen option's Id, Name and Quantity, with Quantity set by the constructor.
 */
namespace AppCore.Data.Entities
{
    public class OptionSelectionItem
    {
        public OptionSelectionItem()
        {
            //Default for menu items is 1
            Quantity = 1;
        }
        public long Id { get; set; }
        public int Quantity { get; set; }
        public string Name { get; set; }
    }
}
