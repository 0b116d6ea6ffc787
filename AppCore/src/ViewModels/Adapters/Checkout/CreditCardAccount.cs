namespace AppCore.ViewModels.Adapters.Checkout
{
    /// <summary>
    /// A credit card entered during checkout, as handed to the order submission.
    /// </summary>
    public class CreditCardAccount
    {
        public string CardNumber { get; set; }
        public int ExpiryMonth { get; set; }
        public int ExpiryYear { get; set; }
        public string CVV { get; set; }
        public string ZipCode { get; set; }
        public string BillingCountry { get; set; }
        public bool SaveOnFile { get; set; }
        public decimal Amount { get; set; }
    }
}
