/*
 * Lists the enabled, disabled, favorite and not-favorite accessibility states.
 */
namespace AppCore.Accessibility
{
    public enum AccessibilityState
    {
        Enabled,
        Disabled,
        Favorite,
        NotFavorite
    }
}
