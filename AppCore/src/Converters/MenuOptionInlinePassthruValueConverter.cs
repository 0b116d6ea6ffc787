/*
 * Ignores the bound selection and returns the parameter as an inline menu option, or null if it is
 * not one.
 */
using System;
using System.Globalization;
using AppCore.Configuration;
using AppCore.ViewModels.Adapters;
using MvvmCross.Platform.Converters;

namespace AppCore.Converters
{
    public class MenuOptionInlinePassthruValueConverter : MvxValueConverter<InlineOptionSelection, IMenuOptionInline>
    {
        protected override IMenuOptionInline Convert(InlineOptionSelection value, Type targetType, object parameter, CultureInfo culture)
        {
            return parameter as IMenuOptionInline;
        }
    }
}
