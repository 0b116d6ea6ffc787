/*
 * Chooses the call-to-action label for the closest restaurant: order if it supports online
 * ordering, else menu if it supports the national menu, else details, which is also used for a
 * null restaurant.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class ClosestLocationCallToActionValueConverter : LanguageValueConverterBase<Restaurant, string>
    {
        /// <summary>
        /// These indexes must match the key positions in AvailableKeys.
        /// </summary>
        private readonly int DETAILS_INDEX = 0;
        private readonly int ORDER_INDEX = 1;
        private readonly int MENU_INDEX = 2;

        public ClosestLocationCallToActionValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        protected override string Convert(Restaurant value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return Language.GetText(AvailableKeys[DETAILS_INDEX]);
            
            if (value.SupportsOnlineOrdering) return Language.GetText(AvailableKeys[ORDER_INDEX]);
            else if (value.SupportsNationalMenu) return Language.GetText(AvailableKeys[MENU_INDEX]);
            else return Language.GetText(AvailableKeys[DETAILS_INDEX]);
        }

        /// <summary>
        /// A new array is built on every access, and each key needs an index constant that matches
        /// its position.
        /// </summary>
        protected string[] AvailableKeys => new string[3]
        {
            "Converter_ClosestLocationCallToAction_Details",
            "Converter_ClosestLocationCallToAction_Order",
            "Converter_ClosestLocationCallToAction_Menu",
        };
    }
}
