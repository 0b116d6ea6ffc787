/*
 * Builds an accessibility label for a phone number by putting the localized phone-action text and
 * a space in front of the number. The text is looked up from the stored binder, _langage, on each
 * conversion.
 */
using MvvmCross.Localization;
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;

namespace AppCore.Converters
{
    public class PhoneAccessibilityValueConverter : MvxValueConverter<string, string>
    {
        private IMvxLanguageBinder _langage;

        public PhoneAccessibilityValueConverter(IMvxLanguageBinder langage)
        {
            _langage = langage;
        }

        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            return $"{_langage.GetText("Accessibility_PhoneAction")} {value}";
        }
    }
}
