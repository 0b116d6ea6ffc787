/*
 * Read-only decimal amounts: RemainingBalance and TiplessTotal.
 */
namespace AppCore.ViewModels.Checkout
{
    public interface IPaymentSummary
    {
        decimal RemainingBalance { get; }

        decimal TiplessTotal { get; }
    }
}
