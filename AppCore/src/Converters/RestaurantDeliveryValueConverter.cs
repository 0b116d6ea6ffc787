/*
 * Describes a restaurant's delivery terms as two lines: a localized minimum-order line and then
 * the delivery area text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class RestaurantDeliveryValueConverter : LanguageValueConverterBase<Restaurant, string>
    {
        public RestaurantDeliveryValueConverter(IMvxLanguageBinder language): base(language) { }

        protected override string Convert(Restaurant value, Type targetType, object parameter, CultureInfo culture)
        {
            // A zero minimum shows the localized none text; otherwise the format "$0.##" drops
            // trailing zeros, so 10 gives "$10" and 7.5 gives "$7.5". The value must be non-null.
            var minimum = value.MinimumDeliveryOrder == decimal.Zero
                ? Language.GetText("RestaurantDeliveryConverter_None")
                : value.MinimumDeliveryOrder.ToString("$0.##");

            var lines = new List<string>
            {
                string.Format(Language.GetText("RestaurantDeliveryConverter_Minimum"), minimum), 
                value.DeliveryArea
            };

            return string.Join(Environment.NewLine, lines);
        }
    }
}
