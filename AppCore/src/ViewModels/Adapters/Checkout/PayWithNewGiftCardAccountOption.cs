using AppCore.Extensions;
using MibeRex.Entities;
using MvvmCross.Localization;

namespace AppCore.ViewModels.Adapters.Checkout
{
    /// <summary>
    /// Paying with a gift card entered during this checkout. The amount starts as the one the
    /// card was entered with.
    /// </summary>
    public class PayWithNewGiftCardAccountOption : PaymentOptionBase, IPaymentOptionBalance
    {
        public PayWithNewGiftCardAccountOption(GiftCardAccount account, IMvxLanguageBinder language)
            : base(language.GetText("PaymentOption_PayWithNewGiftCardAccount", account.Description, account.CardNumber.Right(4)))
        {
            Account = account;
            Amount = account.Amount;
        }

        public GiftCardAccount Account { get; }

        public BillingBalance Balance => Account.Balance;
    }
}
