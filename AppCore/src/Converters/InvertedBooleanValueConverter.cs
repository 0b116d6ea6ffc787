/*
 * Negates a bound boolean so a view can bind to the opposite of a flag.
 */
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;

namespace AppCore.Converters
{
    public class InvertedBooleanValueConverter : MvxValueConverter<bool, bool>
    {
        protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value;
        }
    }
}
