/*
 * Choice between showing locations on a map or in a list.
 */
namespace AppCore.ViewModels.Vendor
{
    public enum LocationViewType
    {
        Map,
        List
    }
}
