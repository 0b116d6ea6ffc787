using MvvmCross.Localization;

namespace AppCore.ViewModels.Adapters.Checkout
{
    /// <summary>
    /// Paying through the external payment provider, under the name of its billing scheme.
    /// </summary>
    public class PayWithExternalOption : PaymentOptionBase
    {
        public PayWithExternalOption(string schemeName, IMvxLanguageBinder language)
            : base(language.GetText("PaymentOption_PayWithExternal", schemeName))
        {
        }
    }
}
