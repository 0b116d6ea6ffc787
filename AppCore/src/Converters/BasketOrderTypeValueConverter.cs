/*
 * Shows a basket's delivery mode as friendly text through GetFriendlyDescription, with the
 * parameter cast to Restaurant, or null if it is not one; a null basket gives an empty string.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;
using MibeRex.Entities;
using AppCore.Extensions;

namespace AppCore.Converters
{
    public class BasketOrderTypeValueConverter : MvxValueConverter<Basket, string>
    {
        protected override string Convert(Basket value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            return value.DeliveryMode.GetFriendlyDescription(parameter as Restaurant);
        }
    }
}
