/*
 * Lists the two header appearances: normal or highlighted.
 */
namespace AppCore.Configuration
{
    public enum HeaderStyle
    {
        Normal,
        Highlighted
    }
}
