/*
 * Renders an order line as quantity, "x", a space and the name; quantity 2 and name Taco give "2x
 * Taco", and null gives an empty string.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class OrderStatusProductNameValueConverter : MvxValueConverter<OrderStatusProduct, string>
    {
        protected override string Convert(OrderStatusProduct value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? string.Empty : $"{value.Quantity}x {value.Name}";
        }
    }
}
