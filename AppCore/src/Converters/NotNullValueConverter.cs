/*
 * Returns true for any non-null value and false for null, as a boxed bool.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;

namespace AppCore.Converters
{
    public class NotNullValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }
    }
}
