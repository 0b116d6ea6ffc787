using MvvmCross.Localization;
using System;
using System.Globalization;

namespace AppCore.Converters
{
    /// <summary>
    /// An additoinal converter which accepts a language key as the parameter and
    /// appends it to the end of the provided string.
    /// </summary>
    public class AppendLanguageValueConverter : LanguageValueConverterBase<string, string>
    {
        public AppendLanguageValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            var languageKey = parameter as string;

            // A null or empty key leaves the value unchanged. Otherwise a space and the localized
            // text are added, e.g. "12" and text "items" give "12 items".
            var appendedText = !string.IsNullOrEmpty(languageKey) ? $" {Language.GetText(languageKey)}" : string.Empty;

            return value + appendedText;
        }
    }
}
