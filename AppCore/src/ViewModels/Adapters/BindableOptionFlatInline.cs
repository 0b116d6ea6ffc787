/*
 * Wraps up to three menu options into one inline choice for data binding. Display properties read
 * the first option while the wrapper is unselected, and the option picked by InlineSelection once
 * it is selected. Options are added through AddOption before use, and the first one added fixes
 * the composite Id. Selecting the wrapper preselects a default option through the option group
 * manager, while deselecting it toggles off the current one. Each change raises property change
 * for the pass-through properties so that bindings refresh.
 */
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Services;
using MvvmCross.Core.ViewModels;
using MibeRex;
using System.Collections.Generic;
using System.Linq;

namespace AppCore.ViewModels.Adapters
{
	public class BindableOptionFlatInline : MvxNotifyPropertyChanged, IMenuOptionInline, ICalorieItem
	{
		#region member vars
		private readonly IOptionGroupManager _optionGroupManager;
		private readonly OptionGroupViewModelBase _viewModel;

		/// <summary>
		/// HasThirdOption is true only when exactly this many options have been added.
		/// </summary>
		private const int MaxInlineOptions = 3;

		private long _id;
		private string _displayGroupOptionName;
		private int _quantity;
		private bool _isSingleSelection;
		private bool _isSelected;
		private IList<OptionSelectionItem> _selectedSubOptions;
		private InlineOptionSelection _inlineSelection;
		#endregion member vars

		//NOTE we set the id to min value erroniously on pure base options, so we need to start at that value and add the first option id
		public BindableOptionFlatInline(string displayGroupOptionName, bool isSingleSelection, IOptionGroupManager optionGroupManager, OptionGroupViewModelBase viewModel)
		{
			_optionGroupManager = optionGroupManager;
			_viewModel = viewModel;
			Options = new List<IMenuOption>();
			_id = long.MinValue;
			_displayGroupOptionName = displayGroupOptionName;
			_isSingleSelection = isSingleSelection;
		}

		public void AddOption(IMenuOption option)
		{
			// Only the first added option affects the Id. With a first option Id of 42, Id becomes
			// long.MinValue + 42, and later options leave it unchanged.
			if (Options.IsNullOrEmpty())
				_id += option.Id;

			Options.Add(option);
			// HasThirdOption is computed from the option count, so it is re-raised on every add.
			RaisePropertyChanged(() => HasThirdOption);
		}

		#region IMenuOption - Core Properties

		public IList<IMenuOption> Options { get; set; }

		public long Id => _id;

		public decimal Cost => IsSelected ? _selectedInline.Cost : InlineFirstOption.Cost;

		public bool Children => true;

		public bool IsDefault => false;

		public string Name => string.Empty;

		public NavigationStyle NavigationStyle => NavigationStyle.Inline;

		public string DisplayGroupOptionName => _displayGroupOptionName;

		public string DisplayGroupName => string.Empty;
		#endregion IMenuOption - Core Properties

		#region IMenuOption - Dependent
		//IMenuOptions pass through if not selected, selected itens pass
		public IEnumerable<MibeRex.Entities.Image> Images => IsSelected ? _selectedInline.Images : InlineFirstOption.Images;
		public IList<MibeRex.Entities.MenuItemLabel> MenuItemLabels => IsSelected ? _selectedInline.MenuItemLabels : InlineFirstOption.MenuItemLabels;
		public MibeRex.Entities.MenuItemLabel SodiumMenuItemLabel => IsSelected ? _selectedInline.SodiumMenuItemLabel : InlineFirstOption.SodiumMenuItemLabel;
		public int? BaseCalories => IsSelected ? _selectedInline.BaseCalories : InlineFirstOption.BaseCalories;
		public int? MaxCalories => IsSelected ? _selectedInline.MaxCalories : InlineFirstOption.MaxCalories;
		public string CaloriesSeparator => IsSelected ? _selectedInline.CaloriesSeparator : InlineFirstOption.CaloriesSeparator;
		public bool AdjustsParentCalories => IsSelected ? _selectedInline.AdjustsParentCalories : InlineFirstOption.AdjustsParentCalories;
		public bool AdjustsParentPrice => IsSelected ? _selectedInline.AdjustsParentPrice : InlineFirstOption.AdjustsParentPrice;
		public int Quantity
		{
			get { return _quantity; }
			set
			{
				_quantity = value;
				RaisePropertyChanged(() => Quantity);
			}
		}
		public bool IsSingleSelection => _isSingleSelection;
		public bool HideCost => IsSelected ? _selectedInline.HideCost : InlineFirstOption.HideCost;
		/// <summary>
		/// Setting true runs PreSelectDefault, which toggles options through the manager; setting
		/// false toggles off the current inline option. Both happen before the change notifications
		/// are raised. Setting true again re-runs the selection, but only options whose state
		/// differs get toggled.
		/// </summary>
		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
				if (_isSelected)
					PreSelectDefault();
				else
					DeselectInlineOption();
				RaisePropertyChanged(() => IsSelected);
				RaiseSelectionChangedEvents();
			}
		}
		public bool IsEditable => false;
		public bool IsVisible => true;
		/// <summary>
		/// True when any wrapped option supports choice quantities.
		/// </summary>
		public bool OptionGroupSupportsChoiceQuantities => Options.Any(o => o.OptionGroupSupportsChoiceQuantities);

		/// <summary>
		/// If these values are ever needed for customization, they should be handled like images
		/// </summary>
		public string CostOverrideLabel => IsSelected ? _selectedInline.CostOverrideLabel : InlineFirstOption.CostOverrideLabel;

		/// <summary>
		/// If these values are ever needed for customization, they should be handled like images
		/// </summary>
		public MetadataCollection Metadata => IsSelected ? _selectedInline.Metadata : InlineFirstOption.Metadata;

		/// <summary>
		/// If these values are ever needed for customization, they should be handled like images
		/// </summary>
		public IList<BindableOptionCustomField> Fields => IsSelected ? _selectedInline.Fields : InlineFirstOption.Fields;
		#endregion IMenuOption - Dependent

		public IList<OptionSelectionItem> SelectedSubOptions
		{
			get { return _selectedSubOptions; }
			set
			{
				_selectedSubOptions = value;
				RaisePropertyChanged(() => SelectedSubOptions);
			}
		}

		#region Inline Option stuff

		/// <summary>
		/// Maps InlineSelection to the wrapped option at that position. Any value outside the three
		/// cases falls back to the first option.
		/// </summary>
		private IMenuOption _selectedInline
		{
			get
			{
				switch (InlineSelection)
				{
					case InlineOptionSelection.First:
						return InlineFirstOption;

					case InlineOptionSelection.Second:
						return InlineSecondOption;

					case InlineOptionSelection.Third:
						return InlineThirdOption;
				}
				return InlineFirstOption;
			}
		}

		public IMenuOption InlineFirstOption => Options?.ElementAtOrDefault(0);
		public IMenuOption InlineSecondOption => Options?.ElementAtOrDefault(1);
		public IMenuOption InlineThirdOption => Options?.ElementAtOrDefault(2);

		/// <summary>
		/// With a null Options list, the comparison is null == 3, which yields false.
		/// </summary>
		public bool HasThirdOption => Options?.Count == MaxInlineOptions;

		public InlineOptionSelection InlineSelection
		{
			get { return _inlineSelection; }
			set
			{
				_inlineSelection = value;
				RaisePropertyChanged(() => InlineSelection);
			}
		}

		/// <summary>
		/// A new command is built on each read of this property.
		/// </summary>
		public System.Windows.Input.ICommand InlineSelectionCommand => new MvxCommand<object>(HandleInlineSelection);

		/// <summary>
		/// Builds a one-item selection from the option InlineSelection points to, whether or not
		/// the wrapper is selected, and tags it with the composite Id as parent.
		/// </summary>
		public OptionSelection SelectedOptions => new OptionSelection
		{
			Options = new List<OptionSelectionItem>()
			{
				new OptionSelectionItem(){
					Id = _selectedInline.Id, Name = GetOptionSelectionItemName(), Quantity = _selectedInline.Quantity
				}
			},
			ParentOptionId = _id
		};

		/// <summary>
		/// Uses the combined name only when both parts are non-empty. For example, "Large" and
		/// "Drinks" give "Large - Drinks"; otherwise the option's own Name is used.
		/// </summary>
		private string GetOptionSelectionItemName()
		{
			if (string.IsNullOrEmpty(_selectedInline.DisplayGroupOptionName) || string.IsNullOrEmpty(_selectedInline.DisplayGroupName))
				return _selectedInline.Name;

			return $"{_selectedInline.DisplayGroupOptionName} - {_selectedInline.DisplayGroupName}";
		}

		public IList<IMenuOption> InlineOptions => Options;

		private void HandleInlineSelection(object selection)
		{
			// Accepts either the enum itself or any object whose string form ToEnum parses, with
			// First passed as the default.
			var option = selection is InlineOptionSelection ? (InlineOptionSelection)selection : selection.ToString().ToEnum<InlineOptionSelection>(InlineOptionSelection.First);

			switch (option)
			{
				case InlineOptionSelection.First:
					// Each case turns on the chosen option only if it is off, then toggles off
					// every other option that reports itself selected. If the chosen option was
					// already selected, InlineSelection is left unchanged. The third option is
					// checked here only when three options exist.
					if (!InlineFirstOption.IsSelected)
						ToggleOption(InlineFirstOption, InlineOptionSelection.First);
					if (InlineSecondOption.IsSelected)
						_optionGroupManager.ToggleOption(InlineSecondOption, _viewModel);
					if (HasThirdOption && InlineThirdOption.IsSelected)
						_optionGroupManager.ToggleOption(InlineThirdOption, _viewModel);
					break;
				case InlineOptionSelection.Second:
					if (!InlineSecondOption.IsSelected)
						ToggleOption(InlineSecondOption, InlineOptionSelection.Second);
					if (InlineFirstOption.IsSelected)
						_optionGroupManager.ToggleOption(InlineFirstOption, _viewModel);
					if (HasThirdOption && InlineThirdOption.IsSelected)
						_optionGroupManager.ToggleOption(InlineThirdOption, _viewModel);
					break;
				case InlineOptionSelection.Third:
					if (!InlineThirdOption.IsSelected)
						ToggleOption(InlineThirdOption, InlineOptionSelection.Third);
					if (InlineFirstOption.IsSelected)
						_optionGroupManager.ToggleOption(InlineFirstOption, _viewModel);
					if (InlineSecondOption.IsSelected)
						_optionGroupManager.ToggleOption(InlineSecondOption, _viewModel);
					break;
			}

			// Runs after every case so that bound views pick up the newly chosen option's values.
			RaiseSelectionChangedEvents();
		}

		/// <summary>
		/// Covers the properties that read from the chosen or first option; a new pass-through
		/// property needs a line here to refresh in bindings.
		/// </summary>
		private void RaiseSelectionChangedEvents()
		{
			RaisePropertyChanged(() => Images);
			RaisePropertyChanged(() => MenuItemLabels);
			RaisePropertyChanged(() => SodiumMenuItemLabel);
			RaisePropertyChanged(() => BaseCalories);
			RaisePropertyChanged(() => MaxCalories);
			RaisePropertyChanged(() => CaloriesSeparator);
			RaisePropertyChanged(() => AdjustsParentCalories);
			RaisePropertyChanged(() => AdjustsParentPrice);
			RaisePropertyChanged(() => Cost);
			RaisePropertyChanged(() => Images);
			RaisePropertyChanged(() => MenuItemLabels);
			RaisePropertyChanged(() => SodiumMenuItemLabel);
			RaisePropertyChanged(() => HideCost);
			RaisePropertyChanged(() => CostOverrideLabel);
			RaisePropertyChanged(() => Metadata);
			RaisePropertyChanged(() => Fields);
		}

		private void ToggleOption(IMenuOption option, InlineOptionSelection selection)
		{
			// The manager toggles the option first, and only then is InlineSelection updated.
			_optionGroupManager.ToggleOption(option, _viewModel);
			InlineSelection = selection;
		}
		#endregion Inline Option stuff

		#region select stuff
		/// <summary>
		/// A default second option takes priority over a default third one, and the first option is
		/// the fallback. For example, with three options where only the third is default, the third
		/// is selected.
		/// </summary>
		private void PreSelectDefault()
		{
			if (InlineSecondOption != null && InlineSecondOption.IsDefault)
			{
				HandleInlineSelection(InlineOptionSelection.Second);
			}
			else if (HasThirdOption && InlineThirdOption != null && InlineThirdOption.IsDefault)
			{
				HandleInlineSelection(InlineOptionSelection.Third);
			}
			else
			{
				HandleInlineSelection(InlineOptionSelection.First);
			}
		}

		private void DeselectInlineOption()
		{
			// Toggles only when the current option reports itself selected, so an unselected
			// option is never switched on here.
			if (_selectedInline.IsSelected)
				_optionGroupManager.ToggleOption(_selectedInline, _viewModel);
		}

		/// <summary>
		/// Uses the same priority as PreSelectDefault. It only sets InlineSelection, without
		/// toggling options through the manager or raising the pass-through notifications.
		/// </summary>
		public void SelectDefault()
		{
			if (InlineSecondOption != null && InlineSecondOption.IsDefault)
			{
				InlineSelection = InlineOptionSelection.Second;
			}
			else if (HasThirdOption && InlineThirdOption != null && InlineThirdOption.IsDefault)
			{
				InlineSelection = InlineOptionSelection.Third;
			}
			else
			{
				InlineSelection = InlineOptionSelection.First;
			}
		}
		#endregion
	}
}
