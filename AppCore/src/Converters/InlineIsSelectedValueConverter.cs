/*
 * Reports whether the bound InlineOptionSelection equals the one named by the string parameter.
 */
using System;
using System.Globalization;
using AppCore.Configuration;
using AppCore.Extensions;
using MvvmCross.Platform.Converters;

namespace AppCore.Converters
{
    public class InlineIsSelectedValueConverter : MvxValueConverter<InlineOptionSelection, bool>
    {
        protected override bool Convert(InlineOptionSelection value, Type targetType, object parameter, CultureInfo culture)
        {
            var targetStringValue = parameter as string;
            // A non-string parameter arrives here as null; First is the default handed to ToEnum.
            var convertParameter = targetStringValue.ToEnum(InlineOptionSelection.First);
            return value == convertParameter;
        }
    }
}
