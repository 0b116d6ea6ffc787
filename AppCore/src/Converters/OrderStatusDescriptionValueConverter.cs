/*
 * Turns an order state into localized, readable status text through the GetFriendlyDescription
 * extension, using the base class's Language binder.
 */
using System;
using System.Globalization;
using AppCore.Extensions;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class OrderStatusDescriptionValueConverter : LanguageValueConverterBase<OrderState, string>
    {
        public OrderStatusDescriptionValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        protected override string Convert(OrderState value, Type targetType, object parameter, CultureInfo culture)
        {
            // An optional request parameter is sent in for if more details are required
            var restaurant = parameter as Restaurant;
            // The parameter may carry a Restaurant for extra detail; any other parameter,
            // including null, passes a null restaurant.
            return value.GetFriendlyDescription(Language, restaurant);
        }
    }
}
