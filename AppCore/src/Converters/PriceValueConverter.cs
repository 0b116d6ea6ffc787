/*
 * Formats decimal amounts as dollar strings with two decimals, so 3.5 gives "$3.50", while zero
 * gives null unless the caller asks for it to be written.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;

namespace AppCore.Converters
{
    public class PriceValueConverter : LanguageValueConverterBase
    {
        public PriceValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // When present, the parameter must be a boxed bool; true makes zero print as "$0.00".
            var writeZeroPrice = parameter != null && (bool)parameter;
            return ConvertToPriceString(value, writeZeroPrice);
        }

        protected string ConvertToPriceString(object value, bool formatZeroPrice)
        {
            // Unboxing requires the value to be a boxed decimal exactly; an int or null will not
            // cast.
            var price = (decimal)value;
            if (price == decimal.Zero && !formatZeroPrice)
                return null;

            return price.ToString("$0.00");
        }
    }
}
