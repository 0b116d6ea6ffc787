/*
 * Overrides the truth test so the sub-options area shows when a selected option has selected
 * sub-options, or the option has children; parameter and default are ignored, and non-options give
 * false.
 */
using AppCore.Extensions;
using AppCore.ViewModels.Adapters;
using MvvmCross.Platform.UI;

namespace AppCore.Converters
{
    public class SubOptionsVisibilityValueConverter : VisibilityValueConverter
    {
        protected override bool IsATrueValue(object value, object parameter, bool defaultValue)
        {
            var option = value as IMenuOption;
            return option != null && (!option.SelectedSubOptions.IsNullOrEmpty() && option.IsSelected || option.Children);
        }
    }
}
