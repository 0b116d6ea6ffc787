/*
 * Produces localized descriptive text for an edit-option button by putting the option name into a
 * format string looked up through the language binder.
 */
using MvvmCross.Localization;
using System;
using System.Globalization;

namespace AppCore.Converters
{
    public class EditOptionButtonContentDescriptionValueConverter : LanguageValueConverterBase<string, string>
    {
        public EditOptionButtonContentDescriptionValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        { }


        protected override string Convert(string optionName, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound option name fills placeholder {0} of the text stored under this key.
            return string.Format(Language.GetText("ADA_SubOptions_NoSelections"), optionName);
        }
    }
}
