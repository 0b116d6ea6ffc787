/*
 * Picks a selection control style from the binding parameter, ignoring the value. "radiobutton" in
 * any letter case gives RadioButton, and anything else, including null or a non-string, gives
 * CheckBox.
 */
using System;
using System.Globalization;
using AppCore.ViewModels.Adapters;
using MvvmCross.Platform.Converters;

namespace AppCore.Converters
{
    public class SelectableItemStyleValueConverter : MvxValueConverter
    {
        private const string RadioStyle = "radiobutton";
   
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var parameterString = parameter as string;

            if (parameterString?.ToLower() == RadioStyle)
            {
                return SelectionStyle.RadioButton;
            }

            return SelectionStyle.CheckBox;
        }
    }
}
