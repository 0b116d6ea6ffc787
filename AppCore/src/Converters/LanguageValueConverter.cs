/*
 * Looks up localized text for a binding, taking the key from the converter parameter when given
 * and otherwise from the bound value.
 */
using MvvmCross.Localization;
using System;
using System.Globalization;

namespace AppCore.Converters
{
    public class LanguageValueConverter : LanguageValueConverterBase<string, string>
    {
        public LanguageValueConverter(IMvxLanguageBinder languageBinder)
            : base(languageBinder)
        { }


        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-empty string parameter wins; with no usable parameter a null value leaves key
            // null, giving an empty string.
            var key = (!string.IsNullOrEmpty(parameter as string) ? parameter : value) as string;

            return key != null ? Language.GetText(key) : string.Empty;
        }
    }
}
