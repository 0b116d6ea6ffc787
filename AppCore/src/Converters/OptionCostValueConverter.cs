/*
 * Formats a menu option's cost for display, and gives an empty string when there is no option or
 * its cost is hidden.
 */
using System;
using System.Globalization;
using AppCore.ViewModels.Adapters;
using MvvmCross.Platform.Converters;

namespace AppCore.Converters
{
    public class OptionCostValueConverter : MvxValueConverter<IMenuOption, string>
    {
        protected override string Convert(IMenuOption value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value.HideCost)
                return string.Empty;
            // Options that adjust the parent price get a "+ " prefix; in a culture with a period
            // decimal separator, cost 1.5 becomes "+ $1.50".
            var prefix = value.AdjustsParentPrice ? "+ " : string.Empty;
            return prefix + value.Cost.ToString("$0.00");
        }
    }
}
