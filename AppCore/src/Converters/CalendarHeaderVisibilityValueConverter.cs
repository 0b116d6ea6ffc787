using AppCore.Data.Entities;
using AppCore.Extensions;
using MvvmCross.Platform.UI;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace AppCore.Converters
{
    /// <summary>
    /// Converts a list of restaurant hours summaries into a <see cref="MvxVisibility"/> state.
    /// </summary>
    public class CalendarHeaderVisibilityValueConverter : VisibilityValueConverterBase
    {
        public CalendarHeaderVisibilityValueConverter() : base()
        {
        }

        /// <summary>
        /// Any value that is not an IList&lt;RestaurantHoursSummary&gt;, including null, collapses
        /// the header. A single section also collapses it.
        /// </summary>
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            // Only show the calendar header if this store has more than 1 section (eg: Staff Hours | Front Lobby Hours | Drive Through)
            if (!(value is IList<RestaurantHoursSummary> hours))
                return MvxVisibility.Collapsed;

            return hours.Count > 1 ? MvxVisibility.Visible : MvxVisibility.Collapsed;
        }
    }
}
