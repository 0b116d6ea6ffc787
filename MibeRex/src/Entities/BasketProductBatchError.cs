/*
 * Ties an error message to the product id it concerns.
 */
namespace MibeRex.Entities
{
    public class BasketProductBatchError
    {
        public long ProductId { get; set; }
        public string Message { get; set; }
    }
}
