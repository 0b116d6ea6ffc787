/*
 * Lists layout styles: none, list, grid, or grid showing text only.
 */
namespace AppCore.Configuration
{
    public enum DisplayStyle
    {
        None,
        List,
        Grid,
        GridTextOnly
    }
}
