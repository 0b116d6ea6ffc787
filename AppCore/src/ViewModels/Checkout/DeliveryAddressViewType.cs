/*
 * Choice between entering a new address and picking a saved one.
 */
namespace AppCore.ViewModels.Checkout
{
    public enum DeliveryAddressViewType
    {
        NewAddress,
        SavedAddresses
    }
}
