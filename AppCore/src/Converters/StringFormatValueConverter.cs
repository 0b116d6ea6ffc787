/*
 * Applies the parameter as a .NET format string to the value, so "N2" becomes {0:N2}. A null value
 * gives null, and with no parameter the value is returned unchanged.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;

namespace AppCore.Converters
{
    public class StringFormatValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            if (parameter == null)
                return value;

            return string.Format($"{{0:{parameter.ToString()}}}", value);
        }
    }
}
