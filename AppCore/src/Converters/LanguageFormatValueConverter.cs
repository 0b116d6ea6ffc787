/*
 * Formats the bound value into localized text, with the binding parameter as the resource key and
 * the value as the format argument.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;

namespace AppCore.Converters
{
    public class LanguageFormatValueConverter : LanguageValueConverterBase
    {
        public LanguageFormatValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string parameter becomes a null key.
            var key = parameter as string;

            return Language.GetText(key, value);
        }
    }
}
