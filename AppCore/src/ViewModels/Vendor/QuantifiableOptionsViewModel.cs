/*
 * Lets the user split a total quantity among menu options chosen earlier, then returns the
 * quantity picked for each option. Init parses the comma-joined ID string and loads the option
 * group and the vendor's disclaimers. It rejects groups without choice quantities or without a
 * positive aggregate maximum, then wraps each selected option in a ranged quantifiable; any
 * failure only sets _badLoadingState. InitResultSuccess then assigns starting quantities and
 * subscribes to each option's quantity so Caption refreshes. SliderDraggedCommand clamps drags,
 * Validate gates FinishCommand on total and per-choice limits, and FinishCommand returns the
 * quantities.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.WeakSubscription;
using MvvmCross.Plugins.Messenger;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MibeRex.Entities;

namespace AppCore.ViewModels.Vendor
{
	public class QuantifiableOptionsViewModel : ViewModelBase, IReturn<OptionSelection>
	{
		public class NavigationParameters : SubViewModelParametersBase
		{
			public long OptionGroupId { get; set; }
			public long VendorId { get; set; }
			public string SelectedIds { get; set; }
			public NavigationParameters() { }
			/// <summary>
			/// The IDs travel as one comma-joined string, so 4, 9 and 12 become "4,9,12"; Init
			/// splits and parses them back.
			/// </summary>
			public NavigationParameters(long optionGroupId, long vendorId, IEnumerable<long> selectedOptionIds)
			{
				OptionGroupId = optionGroupId;
				VendorId = vendorId;
				SelectedIds = string.Join(",", selectedOptionIds);
			}
		}

		/// <summary>
		/// Error codes passed to CommandValidationLocalizedFailure by Validate, one for each kind
		/// of limit broken.
		/// </summary>
		public const int TotalQuantityError = 101;
		public const int MinimumQuantityError = 102;
		public const int MaximumQuantityError = 103;

		private const int Zero = 0;
		private const int One = 1;
		/// <summary>
		/// Total of all option quantities, read by Caption, the slider clamp and Validate.
		/// </summary>
		private int Sum
		{
			get
			{
				return _options.Sum(option => option.Quantifiable.Quantity);
			}
		}

		private readonly ISearchService _searchService;
		private readonly IOptionGroupManager _optionGroupManager;
		private int _choiceQuantityIncrement;
		private int _minimumQuantity;
		private int _maximumQuantity;
		private int _minimumChoiceQuantity;
		private int _maximumChoiceQuantity;
		private IReadOnlyList<RangedQuantifiable<IMenuOption>> _options;
		private IReadOnlyList<MenuItemLabelDisclaimer> _disclaimers;
		/// <summary>
		/// Set by Init on any bad input, so InitResultSuccess reports a failed load instead of
		/// distributing quantities.
		/// </summary>
		private bool _badLoadingState = false;
		/// <summary>
		/// Holds every parsed ID, including ones absent from the loaded group; FinishCommand
		/// returns those with quantity 1.
		/// </summary>
		private List<long> _selectedIds = new List<long>();
		ICommand _finishCommand;


		public QuantifiableOptionsViewModel(IMvxMessenger messenger,
			IBasketService basketService,
			ISearchService searchService,
			IAppConfiguration configuration,
			IUserService userService,
			ILogger logger,
			IAnalyticsDispatcher analyticsEngine,
			IOptionGroupManager optionGroupManager)
			: base(messenger, basketService, configuration, userService, logger, analyticsEngine, null, null, null, null, null)
		{
			_searchService = searchService;
			_optionGroupManager = optionGroupManager;
		}

		public ILookup<string, RangedQuantifiable<IMenuOption>> GroupedOptions { get; private set; }

		public IReadOnlyList<MenuItemLabelDisclaimer> Disclaimers
		{
			get { return _disclaimers; }
			private set
			{
				_disclaimers = value;
				RaisePropertyChanged(() => Disclaimers);
				RaisePropertyChanged(() => HasDisclaimers);
			}
		}

		public bool HasDisclaimers => !(Disclaimers?.IsNullOrEmpty() ?? true);

		/// <summary>
		/// Shows the current total against the aggregate maximum, for example "3/6".
		/// </summary>
		public string Caption => Sum + @"/" + _maximumQuantity;

		public async Task Init(NavigationParameters parameters)
		{
			InitSubViewModel(parameters);
			await SafeOperation(Task.Run(async () =>
			{
				if (parameters.SelectedIds.IsNullOrEmpty())
				{
					Logger.Error(new ArgumentException("No selected IDs"));

					_badLoadingState = true;
					return;
				}

				// RemoveEmptyEntries turns "4,,9" into two IDs; a string of only commas yields
				// none and is rejected just below.
				var selectedIds = parameters.SelectedIds.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
				if (selectedIds.IsNullOrEmpty())
				{
					Logger.Error(new ArgumentException("Selected IDs empty after split"));

					_badLoadingState = true;
					return;
				}

				// One unparsable entry aborts the whole load, though IDs parsed before it stay in
				// _selectedIds.
				foreach (var selectedId in selectedIds)
				{
					var result = 0L;
					var success = long.TryParse(selectedId, out result);

					if (success)
						_selectedIds.Add(result);
					else
					{
						Logger.Error(new ArgumentException($"Could not parse selected option ID: {selectedId}"));

						_badLoadingState = true;
						return;
					}
				}

				OptionGroup optionGroup = await _searchService.GetOptionGroup(parameters.OptionGroupId, CurrentBasket?.Id);

				var disclaimers = await  _searchService.GetMenuItemLabelDisclaimers(parameters.VendorId);
				// Disclaimers without text are dropped, and a null response leaves Disclaimers
				// null, so HasDisclaimers is false.
				Disclaimers = disclaimers?.Where(d => d.Disclaimer != null)?.ToList();

				if (!optionGroup.SupportsChoiceQuantities)
				{
					Logger.Error(new Exception($"{Language.GetText("QuantifiableOptions_ErrorMessage_ChoiceQuantities")}{parameters.OptionGroupId}"));

					_badLoadingState = true;
					return;
				}

				if (!optionGroup.MaxAggregateQuantity.HasValue || optionGroup.MaxAggregateQuantity <= Zero)
				{
					Logger.Error(new Exception($"{Language.GetText("QuantifiableOptions_ErrorMessage_MaxAgrigateQuantity")}{parameters.OptionGroupId}"));

					_badLoadingState = true;
					return;
				}

				// The group is handed to the manager, and its first processed group is read back;
				// only options whose IDs were selected are kept.
				_optionGroupManager.SetOptionGroups(new List<OptionGroup> { optionGroup }, null);
				var menuOptionGroup  = _optionGroupManager.OptionGroups.First();
				var options = menuOptionGroup.Options.Where(option => _selectedIds.Contains(option.Id)).ToArray();
				// The increment is at least 1, and the aggregate and per-choice minimums default
				// to it when the group leaves them unset.
				_choiceQuantityIncrement = optionGroup.ChoiceQuantityIncrement <= Zero ? One : optionGroup.ChoiceQuantityIncrement;
				_minimumQuantity = optionGroup.MinAggregateQuantity ?? _choiceQuantityIncrement;
				_minimumChoiceQuantity = optionGroup.MinChoiceQuantity ?? _choiceQuantityIncrement;
				_maximumQuantity = optionGroup.MaxAggregateQuantity.Value;
				// Every other option must keep at least one increment, which caps any single
				// option. With 3 options, increment 1 and aggregate maximum 6, the others need 2,
				// so one option may hold at most 4; a MaxChoiceQuantity of 5 is lowered to 4.
				var minimumTotalChoiceQuantityNeeded = (options.Length - One) * _choiceQuantityIncrement;
				var maximumQuantityRemaining = _maximumQuantity - minimumTotalChoiceQuantityNeeded;
				var maxChoiceQuantity = optionGroup.MaxChoiceQuantity ?? _maximumQuantity;

				_maximumChoiceQuantity = maxChoiceQuantity > maximumQuantityRemaining
					? maximumQuantityRemaining
					: maxChoiceQuantity;

				_options = options
					.Select(option => new RangedQuantifiable<IMenuOption>(option, _maximumChoiceQuantity, _choiceQuantityIncrement))
					.ToList();

				GroupedOptions = _options.GroupWithEmptyKeysFirst(o => o.Quantifiable.DisplayGroupName);
			}), onSuccess: InitResultSuccess, errorHandler: InitResultError);
		}

		protected override OperationResult InitResultSuccess()
		{
			// Errors were already logged in Init, so loading ends as failed without a user
			// message.
			if (_badLoadingState)
			{
				FinishedLoading(false);
				return OperationResult.NoMessage();
			}

			// When every option at the per-choice minimum already reaches the group minimum, each
			// starts at that minimum; otherwise the group total is spread evenly instead. With no
			// options there is nothing to spread.
			if (_options.Count == 0 || _minimumQuantity <= _options.Count * _minimumChoiceQuantity)
			{
				foreach (var option in _options)
				{
					option.Quantifiable.WeakSubscribe(() => option.Quantifiable.Quantity, OnQuantityChanged);
					option.Quantifiable.Quantity = _minimumChoiceQuantity;
				}
			}
			else
			{
				// Example: aggregate maximum 10, 3 options, increment 2. 10 / 3 is 3, rounded down
				// to a multiple of 2 gives 2, leaving a remainder of 10 - 6 = 4. The first two
				// options each gain 2, giving 4, 4 and 2, a total of 10.
				var evenlyDistributeAmount = _maximumQuantity / _options.Count;
				var initQuantity = evenlyDistributeAmount - (evenlyDistributeAmount % _choiceQuantityIncrement);
				var remainder = _maximumQuantity - (initQuantity * _options.Count);

				foreach (var option in _options)
				{
					option.Quantifiable.WeakSubscribe(() => option.Quantifiable.Quantity, OnQuantityChanged);
					option.Quantifiable.Quantity = initQuantity > _maximumChoiceQuantity ? _maximumChoiceQuantity : initQuantity;

					// An option gets an extra increment only while enough remainder is left and
					// the per-choice maximum would not be passed.
					if (remainder < _choiceQuantityIncrement
						|| option.Quantifiable.Quantity + _choiceQuantityIncrement > _maximumChoiceQuantity)
						continue;

					option.Quantifiable.Quantity += _choiceQuantityIncrement;
					remainder -= _choiceQuantityIncrement;
				}
			}

			return base.InitResultSuccess();
		}
		public ICommand FinishCommand
		{
			get
			{
				// Built once and cached; the Validate result decides whether the action runs.
				return _finishCommand ?? (_finishCommand = ValidatedCommand(
				   () =>
				   {
					   var optionSelectionItems = _options.Select(option => new OptionSelectionItem { Id = option.Quantifiable.Id, Quantity = option.Quantifiable.Quantity }).ToList();
						// Selected IDs that had no matching option in the group are added with
						// quantity 1, so the caller gets back every ID it passed.
						optionSelectionItems.AddRange(_selectedIds.Except(_options.Select(option => option.Quantifiable.Id)).Select(id => new OptionSelectionItem { Id = id, Quantity = 1 }));
						ReturnResult(new OptionSelection { Options = optionSelectionItems });
				   }, Validate));
			}
		}

		/// <summary>
		/// Cancelling returns null instead of a selection.
		/// </summary>
		public override ICommand CancelCommand => new MvxCommand(() => ReturnResult(null));

		private void OnQuantityChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			RaisePropertyChanged(() => Caption);
		}

		public ICommand SliderDraggedCommand
		{
			get
			{
				return new MvxCommand<IMenuOption>(option =>
				{
					// A drag below the per-choice minimum snaps back up to that minimum and
					// announces it for accessibility.
					if (option.Quantity < _minimumChoiceQuantity)
					{
						option.Quantity = _minimumChoiceQuantity;
						AccessibilityManager.Announcement(string.Format(Language.GetText("QuantifiableOptions_MinimumReached_Announcement"), _minimumChoiceQuantity), 100);
					}
					else if (Sum > _maximumQuantity)
					{
						// When the total passes the aggregate maximum, this option is cut to what
						// the others leave, matched by Id: maximum 6 and the others summing 4 set
						// it to 2.
						var sum = _options.Where(o => o.Quantifiable.Id != option.Id).Sum(o => o.Quantifiable.Quantity);
						option.Quantity = _maximumQuantity - sum;

						AccessibilityManager.Announcement(string.Format(Language.GetText("QuantifiableOptions_MaximumReached_Announcement"), option.Quantity), 100);
					}
				}
				);
			}
		}

		private CommandValidationResult Validate()
		{
			CurrentCommand = FinishCommand;
			var sum = Sum;
			// Checks run in order (total, per-choice minimum, per-choice maximum), and the first
			// failure is returned. The total message states one exact value when the minimum
			// equals the maximum and a range otherwise.
			if (sum < _minimumQuantity || sum > _maximumQuantity)
			{
				return _minimumQuantity == _maximumQuantity ? CommandValidationLocalizedFailure("QuantifiableOptions_Validation_ErrorMessage_TotalQuantity", TotalQuantityError, _minimumQuantity, _maximumQuantity) : CommandValidationLocalizedFailure("QuantifiableOptions_Validation_ErrorMessage_TotalQuantity_Range", TotalQuantityError, _minimumQuantity, _maximumQuantity);
			}

			if (_options.Any(o => o.Quantifiable.Quantity < _minimumChoiceQuantity))
				return CommandValidationLocalizedFailure("QuantifiableOptions_Validation_ErrorMessage_Minimum", MinimumQuantityError, _minimumChoiceQuantity);

			if (_options.Any(o => o.Quantifiable.Quantity > _maximumChoiceQuantity))
				return CommandValidationLocalizedFailure("QuantifiableOptions_Validation_ErrorMessage_Maximum", MaximumQuantityError, _maximumChoiceQuantity);

			return CommandValidationResult.Success();
		}
	}
}
