/*
 * Builds the manual-fire title for a basket by putting its friendly time description into the
 * localized ManualFire_About text.
 */
using System;
using System.Globalization;
using AppCore.Extensions;
using MvvmCross.Localization;
using MibeRex.Entities;


namespace AppCore.Converters
{
    public class BasketManualFireInfoTitleValueConverter : LanguageValueConverterBase<Basket, string>
    {
        public BasketManualFireInfoTitleValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        protected override string Convert(Basket value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            // A parameter that is not a Restaurant is passed on as null.
            var orderTime = value.GetFriendlyTimeDescription(Language, parameter as Restaurant);

            // The time description is the single format argument given to the ManualFire_About
            // text.
            return Language.GetText("ManualFire_About", orderTime);
        }
    }
}
