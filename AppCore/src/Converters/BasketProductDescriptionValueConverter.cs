/*
 * Builds a multi-line product summary: the total cost, then a comma-joined line of the recipient
 * and choice details, then any special instructions flattened onto one line.
 */
using MvvmCross.Platform.Converters;
using MibeRex.Entities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AppCore.Converters
{
    public class BasketProductDescriptionValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-BasketProduct value gives null, not an empty string.
            if (value == null || !(value is BasketProduct))
                return null;

            var product = (BasketProduct)value;

            //Build the list of the product details, these correspond to product and option information
            var descriptors = new List<string>();
            if (!string.IsNullOrWhiteSpace(product.Recipient))
                descriptors.Add(product.Recipient);
            // Choices are listed in ascending Metric order, and a choice with custom fields adds
            // every field value instead of its name.
            foreach (BasketChoice choice in product.Choices.OrderBy(c => c.Metric))
            {
                if (choice.CustomFields != null)
                {
                    descriptors.AddRange(choice.CustomFields.Select(field => field.Value));
                }
                else
                {
                    // The quantity prefix appears only above one, e.g. Quantity 2 and Name "Bacon"
                    // give "2x Bacon", while Quantity 1 gives "Bacon".
                    descriptors.Add(string.Format("{1}{0}", choice.Name, choice.Quantity > 1 ? choice.Quantity + "x " : string.Empty));
                }   
            }

            var lines = new List<string>();
            // In "$0.00" the dollar sign is a literal and two decimals are always printed, e.g.
            // 4.5 becomes "$4.50".
            lines.Add(product.TotalCost.ToString("$0.00"));
            // With no descriptors this line is empty, and the filter on the return removes it.
            lines.Add(string.Join(", ", descriptors));

            if (!string.IsNullOrWhiteSpace(product.SpecialInstructions))
                lines.Add(product.SpecialInstructions.Replace(Environment.NewLine, " "));

            //Filter out any generated empty lines (usually this only happens if special instructions were empty)
            return string.Join(Environment.NewLine, lines.Where(line => !string.IsNullOrWhiteSpace(line)));
        }
    }
}
