/*
 * Chooses the submit-button text for product options. The enabled text is resolved once from the
 * key given to the constructor and is returned when every group is complete or there is nothing to
 * count. Otherwise a localized message reports how many sections are incomplete, followed by a
 * descriptor word.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AppCore.ViewModels.Adapters;
using Humanizer;
using MvvmCross.Localization;

namespace AppCore.Converters
{
    public class ProductOptionsButtonTextValueConverter : LanguageValueConverterBase
    {
        public ProductOptionsButtonTextValueConverter(IMvxLanguageBinder languageBinder, string enabledTextKey) : base(languageBinder)
        {
            ValidText = languageBinder.GetText(enabledTextKey);
        }

        protected string ValidText { get; private set; }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var completeSectionCount = value as int?;
            var groups = parameter as IList<IMenuOptionGroup>;
            // The value must be a boxed int count of complete sections and the parameter the list
            // of option groups; anything else falls back to the enabled text.
            if (completeSectionCount == null || groups == null || groups.Count == 0 || completeSectionCount == groups.Count)
                return ValidText;

            // E.g. 5 groups with 3 complete gives 2, so the descriptor is pluralized with
            // Humanizer; with exactly 1 incomplete section it stays singular.
            var incompleteSections = groups.Count - completeSectionCount;
            var descriptor = Language.GetText("ProductOptions_InvalidSections_SubmitButtonText_Parameter");
            if (incompleteSections > 1)
                descriptor = descriptor.Pluralize();

            return string.Format(Language.GetText("ProductOptions_InvalidSections_SubmitButtonText"), incompleteSections, descriptor);
        }
    }
}
