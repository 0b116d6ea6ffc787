/*
 * Maps the shared truth test to visibility, Visible when true and Collapsed otherwise, passing
 * true as the default for values the base check cannot judge.
 */
using System;
using System.Globalization;
using MvvmCross.Plugins.Visibility;
using MvvmCross.Platform.UI;

namespace AppCore.Converters
{
    public class VisibilityValueConverter : VisibilityValueConverterBase
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            return IsATrueValue(value, parameter, true) ? MvxVisibility.Visible : MvxVisibility.Collapsed;
        }   
    }
}
