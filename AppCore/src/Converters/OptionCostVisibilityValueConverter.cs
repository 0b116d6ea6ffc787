/*
 * Declares OptionCostVisibilityValueConverter with no base type and no members.
 */
namespace AppCore.Converters
{
    public class OptionCostVisibilityValueConverter
    {
    }
}
