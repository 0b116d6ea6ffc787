using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters.Checkout
{
    /// <summary>
    /// A gift card entered during checkout, as handed to the order submission. Balance is null
    /// until it has been looked up.
    /// </summary>
    public class GiftCardAccount
    {
        public string CardNumber { get; set; }
        public string Pin { get; set; }
        public string Description { get; set; }
        public long BillingSchemeId { get; set; }
        public BillingBalance Balance { get; set; }
        public bool SaveOnFile { get; set; }
        public decimal Amount { get; set; }
    }
}
