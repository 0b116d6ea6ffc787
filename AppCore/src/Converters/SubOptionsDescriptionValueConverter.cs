/*
 * Builds the text shown under a menu option. A selected option with sub-options lists their
 * trimmed names, one per line. Otherwise an option with children shows the localized customize
 * tag, and every other option, including null, gets an empty string.
 */
using System;
using System.Linq;
using System.Globalization;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.ViewModels.Adapters;
using MvvmCross.Localization;

namespace AppCore.Converters
{
    public class SubOptionsDescriptionValueConverter : LanguageValueConverterBase<IMenuOption, string>
    {
        public SubOptionsDescriptionValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        protected override string Convert(IMenuOption option, Type targetType, object parameter, CultureInfo culture)
        {
            var text = string.Empty;

            if (option == null)
                return text;

            // Sub-options with negative ids are dropped; subOptions is null when the option has no
            // selected list.
            var subOptions = option.SelectedSubOptions?
                .Where(selected => selected.Id >= 0);

            if (!subOptions.IsNullOrEmpty() && option.IsSelected)
            {
                var subOptionsNames = subOptions.Select(subOption => subOption.Name.Trim()).ToList();

                // E.g. five names show the first three, then a line starting with "+" holding the
                // localized more label filled with 2.
                if(subOptionsNames.Count > 3)
                {
                    text = string.Join(Environment.NewLine, subOptionsNames.Take(3));
                    text += Environment.NewLine + "+" + string.Format(Language.GetText("Suboptions_MoreThanThree_Label"), subOptionsNames.Count - 3);
                }
                else
                {
                    text = string.Join(Environment.NewLine, subOptionsNames);
                }

            }
            else if (option.Children)
            { 
                // Reached also for a selected option whose sub-options were all filtered out, as
                // long as it has children.
                text = Language.GetText("SubOptions_CustomizeTag");
            }

            return text;
        }
    }
}
