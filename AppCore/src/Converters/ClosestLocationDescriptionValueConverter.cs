/*
 * Puts the restaurant's Distance into the localized Converter_ClosestLocationDescription text with
 * string.Format, or returns an empty string when there is no restaurant.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class ClosestLocationDescriptionValueConverter : LanguageValueConverterBase<Restaurant, string>
    {
        public ClosestLocationDescriptionValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        protected override string Convert(Restaurant value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? string.Empty : string.Format(Language.GetText("Converter_ClosestLocationDescription"), value.Distance);
        }
    }
}
