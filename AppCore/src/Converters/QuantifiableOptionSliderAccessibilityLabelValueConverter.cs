/*
 * Builds the slider's accessibility label by placing the bound string into the {0} slot of the
 * localized slider-label template. The template is fetched from the base class's Language on every
 * conversion.
 */
using MvvmCross.Localization;
using System;
using System.Globalization;

namespace AppCore.Converters
{
    public class QuantifiableOptionSliderAccessibilityLabelValueConverter : LanguageValueConverterBase<string, string>
    {
        public QuantifiableOptionSliderAccessibilityLabelValueConverter(IMvxLanguageBinder languageBinder)
            : base(languageBinder)
        {
        }

        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format(Language.GetText("QuantifiableOptions_Slider_Label"), value);
        }
    }
}
