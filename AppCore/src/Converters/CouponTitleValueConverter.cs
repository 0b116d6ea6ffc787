/*
 * Titles the basket's coupon area: the localized Basket_Redeem prompt when there is no coupon
 * code, or else the code.
 */
using MvvmCross.Localization;
using MibeRex.Entities;
using System;
using System.Globalization;

namespace AppCore.Converters
{
    public class CouponTitleValueConverter : LanguageValueConverterBase<Basket, string>
    {
        public CouponTitleValueConverter(IMvxLanguageBinder language) : base(language)
        {
        }

        protected override string Convert(Basket value, Type targetType, object parameter, CultureInfo culture)
        {
            var couponCode = value?.Coupon?.CouponCode;
            // When the discount is positive, the code is followed by the discount, e.g. code SAVE5
            // and discount 5 give "SAVE5: " plus 5 in currency format.
            if (string.IsNullOrEmpty(couponCode)) return Language.GetText("Basket_Redeem");
            else if (value.CouponDiscount > 0) return $"{couponCode}: {value.CouponDiscount:C}";
            else return couponCode;
        }
    }
}
