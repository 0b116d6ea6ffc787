/*
 * Builds an option label from the group display name, or the option name when that is null,
 * followed on a new line by the base converter's cost text. For example, Bacon with a cost of
 * $1.00 gives "Bacon" and "$1.00" on two lines.
 */
using AppCore.ViewModels.Adapters;
using System;
using System.Globalization;

namespace AppCore.Converters
{
    public class OptionCostWithNameValueConverter : OptionCostValueConverter
    {
        protected override string Convert(IMenuOption value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return string.Empty;

            var formattedText = value.DisplayGroupName ?? value.Name;
            var formattedCost = base.Convert(value, targetType, parameter, culture);

            // A free option whose base cost text is empty or null gets no second line.
            if (!string.IsNullOrEmpty(formattedCost))
                formattedText += Environment.NewLine + formattedCost;

            return formattedText;
        }
    }
}
