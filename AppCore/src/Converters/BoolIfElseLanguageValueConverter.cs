/*
 * Picks between two localized strings by a bool, with both language keys given as one
 * space-separated parameter such as "Yes_Key No_Key".
 */
using MvvmCross.Localization;
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;
using System.Linq;

namespace AppCore.Converters
{
    public class BoolIfElseLanguageValueConverter : MvxValueConverter<bool, string>
    {
        /// <summary>
        /// Language binder
        /// </summary>
        public IMvxLanguageBinder Language { get; }

        /// <summary>
        /// DI injected language binding dependency.
        /// </summary>
        /// <param name="languageBinder">DI injected language binder</param>
        public BoolIfElseLanguageValueConverter(IMvxLanguageBinder languageBinder)
        {
            Language = languageBinder;
        }

        protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            string spaceSeparaterLanguageIDTuple;
            // A missing or non-string parameter gives an empty string.
            if ((spaceSeparaterLanguageIDTuple = parameter as string) == null) return string.Empty;

            string[] IDs = spaceSeparaterLanguageIDTuple.Split(' ');
            // True uses the first key and false uses the last; a single key serves both cases, and
            // any keys in between are ignored.
            return value ? Language.GetText(IDs.First()) : Language.GetText(IDs.Last());
        }
    }
}
