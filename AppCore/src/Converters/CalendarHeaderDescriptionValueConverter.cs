/*
 * Builds the hours section header from the localized VendorInfo_Hours title.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AppCore.Data.Entities;
using AppCore.Extensions;
using MvvmCross.Localization;

namespace AppCore.Converters
{
    public class CalendarHeaderDescriptionValueConverter : LanguageValueConverterBase<IList<RestaurantHoursSummary>, string>
    {
        public CalendarHeaderDescriptionValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        protected override string Convert(IList<RestaurantHoursSummary> hours, Type targetType, object parameter, CultureInfo culture)
        {
            var title = Language.GetText("VendorInfo_Hours");

            // With exactly one summary, its label comes first, e.g. label "Lobby" gives "Lobby"
            // plus a space and the title; a null, empty or longer list gives only the title.
            return !hours.IsNullOrEmpty() && hours.Count() <= 1 ? hours.First().Label + " " + title : title;
        }
    }
}
