/*
 * Builds the localized "about dispatch" title for a restaurant by inserting the restaurant's
 * friendly description of the Dispatch delivery mode into the PlaceOrder_AboutDispatch text.
 */
using System;
using System.Globalization;
using AppCore.Extensions;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class DispatchInfoTitleValueConverter : LanguageValueConverterBase<Restaurant, string>
    {
        public DispatchInfoTitleValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        protected override string Convert(Restaurant value, Type targetType, object parameter, CultureInfo culture)
        {
            return Language.GetText("PlaceOrder_AboutDispatch", DeliveryMode.Dispatch.GetFriendlyDescription(value));
        }
    }
}
