using MibeRex.Entities;
using MvvmCross.Localization;

namespace AppCore.ViewModels.Adapters.Checkout
{
    /// <summary>
    /// The entry for adding a new gift card of the given billing scheme.
    /// </summary>
    public class PayWithNewGiftCardOption : PaymentOptionBase
    {
        public PayWithNewGiftCardOption(BillingScheme scheme, IMvxLanguageBinder language)
            : base(language.GetText("PaymentOption_PayWithNewGiftCard", scheme.Name))
        {
            Scheme = scheme;
        }

        public BillingScheme Scheme { get; }
    }
}
