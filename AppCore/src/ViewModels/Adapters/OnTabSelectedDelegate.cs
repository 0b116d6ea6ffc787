/*
 * Callback type that receives the index of a selected tab.
 */
namespace AppCore.ViewModels.Adapters
{
    public delegate void OnTabSelectedDelegate(int tabIndex);
}
