/*
 * Names the first, second or third position of an inline option.
 */
namespace AppCore.Configuration
{
    public enum InlineOptionSelection
    {
        First,
        Second,
        Third
    }
}
