/*
 * Turns a DeliveryMode into its display text through GetFriendlyDescription, using the binding
 * parameter as the restaurant context. A Restaurant parameter takes that overload; anything else
 * goes to the BindableRestaurant overload.
 */
using System;
using System.Globalization;
using AppCore.Extensions;
using AppCore.ViewModels.Adapters;
using MvvmCross.Platform.Converters;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class DeliveryModeDescriptionValueConverter : MvxValueConverter<DeliveryMode, string>
    {
        protected override string Convert(DeliveryMode value, Type targetType, object parameter, CultureInfo culture)
        {
            var restaurant = parameter as Restaurant;
            if (restaurant != null)
                return value.GetFriendlyDescription(restaurant);

            // A parameter of neither type becomes null here and is still passed on.
            var bindableRestaurant = parameter as BindableRestaurant;
            return value.GetFriendlyDescription(bindableRestaurant);
        }
    }
}
