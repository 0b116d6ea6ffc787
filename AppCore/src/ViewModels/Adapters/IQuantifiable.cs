/*
 * Gives any implementing item a settable integer quantity.
 */
namespace AppCore.ViewModels.Adapters
{
    public interface IQuantifiable
    {
        int Quantity { get; set; }
    }
}
