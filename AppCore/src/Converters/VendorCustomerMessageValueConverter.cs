/*
 * Shows a restaurant's customer message through the GetCustomerMessage extension; a null
 * restaurant gives an empty string instead of calling it.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;
using MibeRex.Entities;
using AppCore.Extensions;

namespace AppCore.Converters
{
    public class VendorCustomerMessageValueConverter : MvxValueConverter<Restaurant, string>
    {
        protected override string Convert(Restaurant value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            return value.GetCustomerMessage();
        }
    }
}
