/*
 * Formats a basket product as quantity and name, e.g. quantity 3 and name "Fries" give "3x Fries";
 * null or a non-BasketProduct value gives null.
 */
using MvvmCross.Platform.Converters;
using MibeRex.Entities;
using System;
using System.Globalization;

namespace AppCore.Converters
{
    public class BasketProductNameValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(value is BasketProduct))
                return null;

            var product = (BasketProduct)value;
            return string.Format("{0}x {1}", product.Quantity, product.Name);
        }
    }
}
