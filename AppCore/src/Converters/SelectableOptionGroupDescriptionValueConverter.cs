/*
 * Summarizes the selected options of a group as a comma-separated list, putting a quantity above
 * one in front, as in "2x Bacon, Cheese". A value that is not an option sequence gives null, and
 * an empty selection gives the fixed word "Customize".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AppCore.ViewModels.Adapters;
using MvvmCross.Platform.Converters;

namespace AppCore.Converters
{
    public class SelectableOptionGroupDescriptionValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(value is IEnumerable<IMenuOption>))
                return null;

            var selectedOptions = (IEnumerable<IMenuOption>)value;

            if (!selectedOptions.Any())
                return "Customize";

            // Each option is cast to IQuantifiable, so every selected option must implement it.
            return string.Join(", ", selectedOptions.Select(o =>  String.Format("{1}{0}", o.Name, ((IQuantifiable)o).Quantity > 1 ? ((IQuantifiable)o).Quantity + "x " : string.Empty)));
        }
    }
}
