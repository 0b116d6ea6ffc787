/*
 * Turns a bool into localized switch-state text, looking up the ADA_Switch_On or ADA_Switch_Off
 * key through the binder passed to the base class.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;

namespace AppCore.Converters
{
    public class AdaSwitchValueConverter : LanguageValueConverterBase<bool, string>
    {
        public AdaSwitchValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return value ? Language.GetText("ADA_Switch_On") : Language.GetText("ADA_Switch_Off");
        }
    }
}
