using System.Collections.Generic;
using System.Linq;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using MvvmCross.Core.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    /// <summary>
    /// One option of an option group as shown on the option screens. The option's own values read
    /// through to the wrapped Option, the selection rules come from its group, and the selection
    /// state set by the option group manager notifies the bound views.
    /// </summary>
    public class BindableOption : MvxNotifyPropertyChanged, IMenuOption
    {
        private readonly Option _option;
        private readonly OptionGroup _optionGroup;
        private readonly bool _allowOptionSelection;
        private readonly string _displayGroupOptionName;
        private readonly string _displayGroupName;

        private bool _isSelected;
        private int _quantity;
        private IList<OptionSelectionItem> _selectedSubOptions;

        /// <summary>
        /// An option shown on its own passes its name as displayGroupOptionName and no
        /// displayGroupName. An option shown inside an inline choice passes the name of the parent
        /// option and its own name, which together give "Side - Fries".
        /// </summary>
        public BindableOption(Option option, OptionGroup optionGroup, bool allowOptionSelection, string displayGroupOptionName, string displayGroupName)
        {
            _option = option;
            _optionGroup = optionGroup;
            _allowOptionSelection = allowOptionSelection;
            _displayGroupOptionName = displayGroupOptionName;
            _displayGroupName = displayGroupName;
            Metadata = new MetadataCollection(option.Metadata);
            Fields = option.Fields?.Select(field => new BindableOptionCustomField(field, option.Id)).ToList();
        }

        public long Id => _option.Id;

        public string Name => _option.Name;

        public decimal Cost => _option.Cost;

        public bool Children => _option.Children;

        public bool IsDefault => _option.IsDefault;

        public string CostOverrideLabel => _option.CostOverrideLabel;

        public IEnumerable<Image> Images => _option.Images;

        public IList<MenuItemLabel> MenuItemLabels => _option.MenuItemLabels;

        public MenuItemLabel SodiumMenuItemLabel => _option.MenuItemLabels?.FirstOrDefault(label => label.IsHighSodium);

        public int? BaseCalories => _option.BaseCalories;

        public int? MaxCalories => _option.MaxCalories;

        public string CaloriesSeparator => _option.CaloriesSeparator;

        public bool AdjustsParentCalories => _option.AdjustsParentCalories;

        public bool AdjustsParentPrice => _option.AdjustsParentPrice;

        public string DisplayGroupOptionName => _displayGroupOptionName;

        public string DisplayGroupName => _displayGroupName;

        public IList<BindableOptionCustomField> Fields { get; }

        public MetadataCollection Metadata { get; }

        /// <summary>
        /// Options without a navigation style in their metadata, or with one that does not parse,
        /// navigate normally.
        /// </summary>
        public NavigationStyle NavigationStyle => Metadata.NavigationStyle.ToEnum(NavigationStyle.Normal);

        public bool IsSingleSelection => _optionGroup.IsSingleSelection();

        public bool HideCost => _optionGroup.HideChoiceCost;

        public bool OptionGroupSupportsChoiceQuantities => _optionGroup.SupportsChoiceQuantities;

        public bool IsVisible => true;

        /// <summary>
        /// Only an option with nested options can be edited, and only where options may be
        /// selected at all.
        /// </summary>
        public bool IsEditable => _allowOptionSelection && Children;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public int Quantity
        {
            get => _quantity;
            set
            {
                _quantity = value;
                RaisePropertyChanged(() => Quantity);
            }
        }

        public IList<OptionSelectionItem> SelectedSubOptions
        {
            get => _selectedSubOptions;
            set
            {
                _selectedSubOptions = value;
                RaisePropertyChanged(() => SelectedSubOptions);
            }
        }
    }
}
