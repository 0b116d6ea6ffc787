/*
 * Shows the element only when the value is a string that the base visibility check treats as true,
 * with true as the default; non-strings and null collapse.
 */
using System;
using System.Globalization;
using MvvmCross.Plugins.Visibility;
using MvvmCross.Platform.UI;

namespace AppCore.Converters
{
    public class StringVisibilityValueConverter : MvxBaseVisibilityValueConverter
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            return value is string && IsATrueValue(value, parameter, true) ? MvxVisibility.Visible : MvxVisibility.Collapsed;
        }
    }
}
