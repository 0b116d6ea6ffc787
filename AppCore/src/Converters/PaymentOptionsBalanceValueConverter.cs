/*
 * Formats a remaining balance as a label, a space and a price that always prints, even at zero. A
 * string parameter supplies the label, and a null or empty one falls back to the localized
 * remaining text; for example, label "Left" and 12.5 give "Left $12.50".
 */
using System;
using System.Globalization;
using MvvmCross.Localization;

namespace AppCore.Converters
{
    public class PaymentOptionsBalanceValueConverter : PriceValueConverter
    {
        public PaymentOptionsBalanceValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var label = parameter as string;
            if (string.IsNullOrEmpty(label))
                label = Language.GetText("PaymentOptions_Remaining");
            return $"{label} {ConvertToPriceString(value, true)}";
        }
    }
}
