/*
 * Keeps only the digits of a card number and groups them with spaces for display; ConvertBack
 * strips every non-digit again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MvvmCross.Platform.Converters;
using System.Text.RegularExpressions;

namespace AppCore.Converters
{
    public class CreditCardNumberValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // strip all non-digits
            string stripped = Regex.Replace(value?.ToString() ?? string.Empty, @"\D", "").Trim();
            IEnumerable<int> amexIndices = new List<int> { 4, 10 };
            IEnumerable<int> otherIndices = new List<int> { 4, 8, 12 };
            // Numbers that start with 34 or 37 are grouped 4-6-5, and all others are grouped
            // 4-4-4-4.
            var indices = !String.IsNullOrEmpty(stripped) && (stripped.StartsWith("37") || stripped.StartsWith("34")) ? amexIndices : otherIndices;

            // apply a space at certain index
            var builder = new StringBuilder(stripped);
            // Inserting from the highest index down keeps the lower indexes valid, and indexes
            // past the current length are skipped, e.g. "123456" becomes "1234 56".
            foreach (var index in indices.Reverse().Where(index => index < builder.Length))
            {
                builder.Insert(index, " ");
            }

            return builder.ToString().Trim();
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Regex.Replace(value.ToString(), @"\D", "");
        }
    }
}
