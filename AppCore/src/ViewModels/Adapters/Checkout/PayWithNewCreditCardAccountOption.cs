using AppCore.Extensions;
using MvvmCross.Localization;

namespace AppCore.ViewModels.Adapters.Checkout
{
    /// <summary>
    /// Paying with a credit card entered during this checkout. The amount starts as the one the
    /// card was entered with.
    /// </summary>
    public class PayWithNewCreditCardAccountOption : PaymentOptionBase
    {
        public PayWithNewCreditCardAccountOption(CreditCardAccount account, IMvxLanguageBinder language)
            : base(language.GetText("PaymentOption_PayWithNewCreditCardAccount", account.CardNumber.Right(4)))
        {
            Account = account;
            Amount = account.Amount;
        }

        public CreditCardAccount Account { get; }
    }
}
