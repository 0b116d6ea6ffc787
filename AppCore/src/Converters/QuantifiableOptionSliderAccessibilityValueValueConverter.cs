/*
 * Exposes a slider value to accessibility as its string form, so 3 becomes "3" and null stays
 * null.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;

namespace AppCore.Converters
{
    public class QuantifiableOptionSliderAccessibilityValueValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString();
        }
    }
}
