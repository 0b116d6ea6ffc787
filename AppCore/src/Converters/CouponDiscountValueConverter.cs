/*
 * Puts a decimal discount into the localized Basket_CouponDiscount text with string.Format, which
 * uses the current culture instead of the culture argument.
 */
using MvvmCross.Localization;
using System;
using System.Globalization;

namespace AppCore.Converters
{
    public class CouponDiscountValueConverter : LanguageValueConverterBase<decimal, string>
    {
        public CouponDiscountValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        protected override string Convert(decimal value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format(Language.GetText("Basket_CouponDiscount"), value);
        }
    }
}
