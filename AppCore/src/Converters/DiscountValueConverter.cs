/*
 * Formats a discount as a price with a leading minus sign, reusing PriceValueConverter for the
 * number formatting.
 */
using System.Globalization;
using MvvmCross.Localization;

namespace AppCore.Converters
{
    public class DiscountValueConverter : PriceValueConverter
    {
        public DiscountValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        public override object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var priceText = base.Convert(value, targetType, parameter, culture) as string;

            // A null or non-string base result passes through unchanged; otherwise a formatted
            // price T becomes "-T".
            return priceText == null ? priceText : "-" + priceText;
        }
    }
}
