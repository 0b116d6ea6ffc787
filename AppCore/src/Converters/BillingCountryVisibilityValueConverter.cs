/*
 * Shows the billing country view only when the bound list of country strings has more than one
 * entry; a null, empty, one-item or non-list value collapses it.
 */
using MvvmCross.Platform.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using AppCore.Extensions;

namespace AppCore.Converters
{
    public class BillingCountryVisibilityValueConverter : VisibilityValueConverterBase
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            var countries = value as IList<string>;
            return !countries.IsNullOrEmpty() && countries.Count > 1 ? MvxVisibility.Visible : MvxVisibility.Collapsed;
        }
    }
}
