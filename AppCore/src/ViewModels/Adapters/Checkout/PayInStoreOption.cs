using MvvmCross.Localization;

namespace AppCore.ViewModels.Adapters.Checkout
{
    /// <summary>
    /// Paying at the store, under the name of the restaurant's in-store billing scheme.
    /// </summary>
    public class PayInStoreOption : PaymentOptionBase
    {
        public PayInStoreOption(string schemeName, IMvxLanguageBinder language)
            : base(language.GetText("PaymentOption_PayInStore", schemeName))
        {
        }
    }
}
