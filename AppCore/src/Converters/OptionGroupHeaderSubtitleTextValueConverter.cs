/*
 * Produces the subtitle under an option group header: the localized required or optional word,
 * followed by a bullet divider and a selection instruction when the item asks for instructions and
 * one applies. All six templates are fetched once in the constructor. GetInstructionText treats
 * missing min, max and count values as 0, caps min and max to the option count, then tries the
 * radio-button, exactly, at-least, up-to and range tests in that order, and the first match fills
 * its template.
 */
using AppCore.ViewModels.Adapters;
using MvvmCross.Localization;
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;

namespace AppCore.Converters
{
    public class OptionGroupHeaderSubtitleTextValueConverter : MvxValueConverter<IHeaderItem, string>
    {
        /// <summary>
        /// Spaces around the bullet separate the required or optional word from the instruction,
        /// e.g. "Required • " followed by the instruction.
        /// </summary>
        private const string DIVIDER = " • ";
        private const int CHOOSE_ONE = 1;
        private const int CHOOSE_ZERO = 0;

        /// <summary>
        /// Templates with {0} (and {1} for the range) placeholders, resolved once so each
        /// conversion only formats them.
        /// </summary>
        private readonly string _required;
        private readonly string _optional;
        private readonly string _chooseExactly;
        private readonly string _chooseUpTo;
        private readonly string _chooseAtLeast;
        private readonly string _chooseRange;

        public OptionGroupHeaderSubtitleTextValueConverter(IMvxLanguageBinder languageBinder)
        {
            _required = languageBinder.GetText("OptionGroupHeaderSubtitle_Required");
            _optional = languageBinder.GetText("OptionGroupHeaderSubtitle_Optional");
            _chooseExactly = languageBinder.GetText("OptionGroupHeaderSubtitle_ChooseExactlyX");
            _chooseUpTo = languageBinder.GetText("OptionGroupHeaderSubtitle_ChooseUpToX");
            _chooseAtLeast = languageBinder.GetText("OptionGroupHeaderSubtitle_ChooseAtLeastX");
            _chooseRange = languageBinder.GetText("OptionGroupHeaderSubtitle_ChooseRange");
        }

        protected override string Convert(IHeaderItem item, Type targetType, object parameter, CultureInfo culture)
        {
            var requiredOrOptional = item.Required ? _required : _optional;
            var instructionsText = item.DisplayInstructions ? GetInstructionText(item) : string.Empty;

            // Instructions that come back empty or whitespace leave just the required or optional
            // word.
            return string.IsNullOrWhiteSpace(instructionsText) ? requiredOrOptional : $"{requiredOrOptional}{DIVIDER}{instructionsText}";
        }

        private string GetInstructionText(IHeaderItem item)
        {
            // Null min, max or count become 0, which the checks below read as "no limit" or
            // "unknown size".
            var minSelects = item.MinSelects.GetValueOrDefault();
            var maxSelects = item.MaxSelects.GetValueOrDefault();
            var categorySize = item.OptionCount.GetValueOrDefault();

            // Only one item in this option group, should never display text like "choose up to x".
            if (categorySize == CHOOSE_ONE)
                return string.Empty;

            // Since the user can only select up to the category size, let's go ahead and cap the
            // min/max selects to something reasonable, so we don't end up displaying complex
            // text when it can be simpler.

            if (categorySize > CHOOSE_ZERO && minSelects > categorySize)
                minSelects = categorySize;

            // With 4 options and a max of 10, max becomes 4, which equals the count, so "at least"
            // can match below instead of a range; a count of 0 skips capping.
            if (categorySize > CHOOSE_ZERO && maxSelects > categorySize)
                maxSelects = categorySize;

            // Required with min and max both 0 is shown as choose exactly 1.
            if (IsRadioButton(item.Required, minSelects, maxSelects))
                return string.Format(_chooseExactly, CHOOSE_ONE);

            // E.g. min 2 and max 2 gives choose exactly 2; min and max both 0 never match here.
            if (ChooseExactly(minSelects, maxSelects))
                return string.Format(_chooseExactly, minSelects);

            // E.g. 5 options with min 2 and max 5 (or max 0) gives choose at least 2.
            if (ChooseAtLeast(minSelects, maxSelects, categorySize))
                return string.Format(_chooseAtLeast, minSelects);

            // E.g. 5 options with min 0 and max 3 gives choose up to 3.
            if (ChooseUpTo(minSelects, maxSelects, categorySize))
                return string.Format(_chooseUpTo, maxSelects);

            // E.g. 5 options with min 1 and max 3 gives a range from 1 to 3.
            if (ChooseRange(minSelects, maxSelects, categorySize))
                return string.Format(_chooseRange, minSelects, maxSelects);

            // An optional group with min and max both 0 reaches here, so its subtitle is only the
            // optional word.
            return string.Empty;
        }

        private bool IsRadioButton(bool required, int minSelects, int maxSelects)
        {
            return required && minSelects == CHOOSE_ZERO && maxSelects == CHOOSE_ZERO;
        }

        private bool ChooseExactly(int minSelects, int maxSelects)
        {
            return minSelects == maxSelects && minSelects != CHOOSE_ZERO;
        }

        private bool ChooseAtLeast(int minSelects, int maxSelects, int optionCount)
        {
            return minSelects != CHOOSE_ZERO && (maxSelects == CHOOSE_ZERO || maxSelects == optionCount);
        }

        private bool ChooseUpTo(int minSelects, int maxSelects, int optionCount)
        {
            return minSelects == CHOOSE_ZERO && maxSelects != CHOOSE_ZERO && maxSelects != optionCount;
        }

        private bool ChooseRange(int minSelects, int maxSelects, int optionCount)
        {
            return minSelects > CHOOSE_ZERO && maxSelects > CHOOSE_ZERO && maxSelects != optionCount;
        }
    }
}
