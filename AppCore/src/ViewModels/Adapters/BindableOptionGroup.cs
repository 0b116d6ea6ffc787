using System.Collections.Generic;
using System.Linq;
using AppCore.Configuration;
using AppCore.Extensions;
using MvvmCross.Core.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    /// <summary>
    /// An option group as shown on the option screens, with its options. An option with nested
    /// options whose navigation style is Inline is shown as one inline choice of up to three of
    /// its nested options (its modifiers must be loaded); every other option is shown on its own.
    /// Inline choices need the screen's option group manager, so without a view model every option
    /// is shown on its own.
    /// </summary>
    public class BindableOptionGroup : MvxNotifyPropertyChanged, IMenuOptionGroup
    {
        private const int MaxInlineOptions = 3;

        private readonly OptionGroup _optionGroup;

        /// <summary>
        /// Selected basket choices are applied by the option group manager, not here.
        /// </summary>
        public BindableOptionGroup(OptionGroup optionGroup, bool allowOptionSelection, IList<BasketChoice> selectedChoices, OptionGroupViewModelBase viewModel)
        {
            _optionGroup = optionGroup;
            Metadata = new MetadataCollection(optionGroup.Metadata);
            Options = optionGroup.Options?.Select(option => CreateOption(option, allowOptionSelection, viewModel)).ToList();
        }

        private IMenuOption CreateOption(Option option, bool allowOptionSelection, OptionGroupViewModelBase viewModel)
        {
            var menuOption = new BindableOption(option, _optionGroup, allowOptionSelection, option.Name, null);
            if (viewModel == null || !menuOption.Children || menuOption.NavigationStyle != NavigationStyle.Inline || option.Modifiers == null)
                return menuOption;

            var inlineOption = new BindableOptionFlatInline(option.Name, _optionGroup.IsSingleSelection(), viewModel.OptionGroupManager, viewModel);
            var nestedOptions = option.Modifiers
                .SelectMany(modifier => modifier.Options.Select(nestedOption => new BindableOption(nestedOption, modifier, allowOptionSelection, option.Name, nestedOption.Name)))
                .Take(MaxInlineOptions);
            foreach (var nestedOption in nestedOptions)
                inlineOption.AddOption(nestedOption);

            return inlineOption;
        }

        public long Id => _optionGroup.Id;

        public string Description => _optionGroup.Description;

        public string ExplanationText => _optionGroup.ExplanationText;

        public bool HasExplanationText => !string.IsNullOrWhiteSpace(ExplanationText);

        public bool Mandatory => _optionGroup.Mandatory;

        public int? MinSelects => _optionGroup.MinSelects;

        public int? MaxSelects => _optionGroup.MaxSelects;

        public bool SupportsChoiceQuantities => _optionGroup.SupportsChoiceQuantities;

        public int? MinAggregateQuantity => _optionGroup.MinAggregateQuantity;

        public int? MaxAggregateQuantity => _optionGroup.MaxAggregateQuantity;

        public int? MinChoiceQuantity => _optionGroup.MinChoiceQuantity;

        public int? MaxChoiceQuantity => _optionGroup.MaxChoiceQuantity;

        public bool HideChoiceCost => _optionGroup.HideChoiceCost;

        public string CostOverrideLabel => _optionGroup.CostOverrideLabel;

        public MetadataCollection Metadata { get; }

        /// <summary>
        /// Set by the group's AutoContinue metadata; a group without it, or with a value other than
        /// true, does not continue on its own.
        /// </summary>
        public bool AutoContinue => bool.TryParse(Metadata.AutoContinue, out var autoContinue) && autoContinue;

        public IList<IMenuOption> Options { get; set; }

        public IEnumerable<IMenuOption> SelectedOptions => Options.Where(option => option.IsSelected);

        /// <summary>
        /// A group must be filled in when it is mandatory or asks for at least one selection.
        /// </summary>
        public bool IsRequired()
        {
            return Mandatory || MinSelects > 0;
        }
    }
}
