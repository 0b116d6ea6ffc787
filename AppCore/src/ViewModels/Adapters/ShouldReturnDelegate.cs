/*
 * Callback type that takes an optional id and returns a bool.
 */
namespace AppCore.ViewModels.Adapters
{
    public delegate bool ShouldReturnDelegate(int? id);
}
