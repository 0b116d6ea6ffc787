/*
 * Exposes a read-only BillingBalance for types that carry one.
 */
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters.Checkout
{
    public interface IPaymentOptionBalance
    {
        BillingBalance Balance { get; }
    }
}
