/*
 * One checkout payment option: settable amount and tip, with a read-only description and total.
 */
namespace AppCore.ViewModels.Adapters.Checkout
{
    public interface IPaymentOption
    {
        string Description { get; }

        decimal Amount { get; set; }

        decimal Tip { get; set; }

        decimal Total { get; }
    }
}
