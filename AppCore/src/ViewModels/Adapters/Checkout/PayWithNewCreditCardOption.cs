using MvvmCross.Localization;

namespace AppCore.ViewModels.Adapters.Checkout
{
    /// <summary>
    /// The entry for adding a new credit card.
    /// </summary>
    public class PayWithNewCreditCardOption : PaymentOptionBase
    {
        public PayWithNewCreditCardOption(IMvxLanguageBinder language)
            : base(language.GetText("PaymentOption_PayWithNewCreditCard"))
        {
        }
    }
}
