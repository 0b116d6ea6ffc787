/*
 * Joins the labels of a list of tax results after the word "Estimated", so the labels State and
 * City give "Estimated State, City". The value must be an IList<TaxResult>.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MvvmCross.Platform.Converters;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class TaxLabelValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var taxes = (IList<TaxResult>) value;
            var labels = taxes.Select(tax => tax.Label);

            return $"Estimated {string.Join(", ", labels.ToArray())}";
        }
    }
}
