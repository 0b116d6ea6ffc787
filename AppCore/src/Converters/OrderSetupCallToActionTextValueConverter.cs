/*
 * Picks the call-to-action label for order setup: the localized search-location text while no
 * restaurant is chosen (null), otherwise the begin-order text. The text is looked up through the
 * stored language binder on every conversion.
 */
using MvvmCross.Localization;
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class OrderSetupCallToActionTextValueConverter : MvxValueConverter<Restaurant, string>
    {
        private IMvxLanguageBinder _languageBinder;

        public OrderSetupCallToActionTextValueConverter(IMvxLanguageBinder languageBinder)
        {
            _languageBinder = languageBinder;
        }

        protected override string Convert(Restaurant value, Type targetType, object parameter, CultureInfo culture)
        {
            var languageKey = value == null ? "OrderSetup_SearchLocation" : "OrderSetup_BeginOrder";
            return _languageBinder.GetText(languageKey);
        }
    }
}
