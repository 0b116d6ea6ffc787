/*
 * Labels a courier by index by joining the localized Converter_DispatchStatus_CourierPrefix text
 * and the number with no separator, e.g. index 2 gives the prefix followed by "2".
 */
using System;
using System.Globalization;
using MvvmCross.Localization;
using MvvmCross.Platform.Converters;

namespace AppCore.Converters
{
    public class DeliveryIndexToTextValueConverter : LanguageValueConverterBase<int, string>
    {
        public DeliveryIndexToTextValueConverter(IMvxLanguageBinder language) : base(language)
        {
        }

        protected override string Convert(int value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Concat(Language.GetText("Converter_DispatchStatus_CourierPrefix"), value.ToString());
        }
    }
}
