/*
 * A balance amount alongside a success flag and an accompanying message.
 */
namespace MibeRex.Entities
{
    public class BillingBalance
    {
        public decimal Balance { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
