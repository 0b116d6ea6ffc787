/*
 * Shows the view when the value counts as false and collapses it when the value counts as true,
 * the reverse of a plain visibility converter.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.UI;

namespace AppCore.Converters
{
    public class InvertedVisibilityValueConverter : VisibilityValueConverterBase
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            return IsATrueValue(value, parameter, defaultValue: true) ? MvxVisibility.Collapsed : MvxVisibility.Visible;
        }
    }
}
