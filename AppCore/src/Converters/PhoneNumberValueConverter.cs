/*
 * Two-way phone binding: Convert formats the value's string form with FormatPhoneNumber, and
 * ConvertBack strips every non-digit character. For example, "(555) 123-4567" becomes
 * "5551234567", and null stays null in both directions.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using AppCore.Extensions;
using MvvmCross.Platform.Converters;

namespace AppCore.Converters
{
    public class PhoneNumberValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString().FormatPhoneNumber();
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : Regex.Replace(value.ToString(), @"\D", "");
        }
    }
}
