using AppCore.ViewModels.Adapters;
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;

namespace AppCore.Converters
{
    public class BindableOptionSelectionStyleValueConverter : MvxValueConverter<IMenuOption, SelectionStyle>
    {
        protected override SelectionStyle Convert(IMenuOption value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null option falls back to CheckBox; only options flagged as single-selection get
            // RadioButton.
            return value == null || !value.IsSingleSelection ? SelectionStyle.CheckBox : SelectionStyle.RadioButton;
        }
    }
}
