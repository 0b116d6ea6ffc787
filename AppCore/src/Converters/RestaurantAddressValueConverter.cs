/*
 * Formats a restaurant address as newline-separated lines: the street, then "City, State Zip",
 * then the cross street when it has text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MvvmCross.Platform.Converters;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class RestaurantAddressValueConverter : MvxValueConverter<Restaurant, string>
    {
        protected override string Convert(Restaurant value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be non-null, since every field is read directly; the second line puts
            // one comma after the city and a space before the zip.
            var lines = new List<string>
            {
                value.StreetAddress,
                string.Format("{0}, {1} {2}", value.City, value.State, value.Zip)
            };

            if (!string.IsNullOrWhiteSpace(value.CrossStreet))
                lines.Add(value.CrossStreet);

            return string.Join(Environment.NewLine, lines);
        }
    }
}
