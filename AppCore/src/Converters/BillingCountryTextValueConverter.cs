using MvvmCross.Platform.Converters;
using System;
using System.Globalization;
using AppCore.Extensions;

namespace AppCore.Converters
{
    /// <summary>
    /// Will return an empty string if <paramref name="value"/> is null or empty; otherwise, will return the full country string from <see cref="DisplayExtensions.GetFullCountryName(string)"/>.
    /// </summary>
    public class BillingCountryTextValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var country = value as string;
            
            // Values that are not strings are treated like null, so the country lookup never
            // receives empty input.
            return string.IsNullOrEmpty(country) ? string.Empty : country.GetFullCountryName();
        }
    }
}
