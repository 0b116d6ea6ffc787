using MibeRex.Entities;
using MvvmCross.Localization;

namespace AppCore.ViewModels.Adapters.Checkout
{
    /// <summary>
    /// Paying with an account the user has saved on file.
    /// </summary>
    public class PayWithBillingAccountOption : PaymentOptionBase, IPaymentOptionBalance
    {
        public PayWithBillingAccountOption(BillingAccount account, IMvxLanguageBinder language)
            : base(language.GetText("PaymentOption_PayWithBillingAccount", account.Description))
        {
            Account = account;
        }

        public BillingAccount Account { get; }

        public BillingBalance Balance => Account.Balance;
    }
}
