/*
 * Treats only a menu option that is selected and has its Children flag set as true; any other
 * value, including null, counts as false.
 */
using AppCore.ViewModels.Adapters;

namespace AppCore.Converters
{
    public class EditOptionButtonVisibilityValueConverter : VisibilityValueConverter
    {
        protected override bool IsATrueValue(object value, object parameter, bool defaultValue)
        {
            var menuOption = value as IMenuOption;
            return menuOption != null && menuOption.IsSelected && menuOption.Children;
        }
    }
}
