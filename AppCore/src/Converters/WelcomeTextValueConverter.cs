/*
 * Fills the localized welcome title's placeholder with the user's first name, or with the
 * localized guest name when there is no user or the first name is null.
 */
using System;
using System.Globalization;
using AppCore.Data.Entities;
using MvvmCross.Localization;

namespace AppCore.Converters
{
    public class WelcomeTextValueConverter : LanguageValueConverterBase<User, string>
    {
        public WelcomeTextValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        protected override string Convert(User value, Type targetType, object parameter, CultureInfo culture)
        {
            var firstName = value?.FirstName ?? Language.GetText("Converter_WelcomeText_GuestUser");

            return string.Format(Language.GetText("Converter_WelcomeText_Title"), firstName);
        }
    }
}
