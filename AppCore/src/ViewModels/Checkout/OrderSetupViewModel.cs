/*
 * Drives the order setup screen, where the user picks a delivery mode, a time mode with an
 * optional advance date and time, and, for delivery, a new or saved address, before moving on to a
 * vendor menu or a location search. Init loads the brand and, when a vendor id is given, the
 * vendor. From these it fills the supported modes and the advance-order window, loads saved
 * addresses for logged-in users, and seeds the shared handoff selection in StateManager. Delivery
 * mode, time mode and wanted time are not stored here; they are read from and written to that
 * shared selection, so the values outlive this view model. Commands open dialogs through
 * InputService and end by publishing a command-finished message. Continue validates the time and
 * address, checks vendor availability or delivery coverage where a vendor is known, then stores
 * the address and navigates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;

using MvvmCross.Core.ViewModels;
using MvvmCross.Localization;
using MvvmCross.Plugins.Messenger;

using MibeRex.Entities;

using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Data.Logic;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Vendor;

namespace AppCore.ViewModels.Checkout
{
	public class OrderSetupViewModel : ViewModelBase
	{
		/// <summary>
		/// Carries the order mode and an optional vendor id into Init. A VendorId of 0, the default
		/// of CreateOrderSetup, makes Init load brand-wide modes instead of a vendor.
		/// </summary>
		public class NavigationParameters
		{
			public OrderMode OrderMode { get; set; }
			public long VendorId { get; set; }

			public static NavigationParameters CreateOrderSetup(OrderMode mode, long vendorId = 0)
				=> new NavigationParameters { OrderMode = mode, VendorId = vendorId };
		}

		private readonly ISearchService _searchService;

		/// <summary>
		/// Step used both to compute the earliest advance time and to trim the latest same-day time
		/// in LocalAdvanceOrderTimeMaximum.
		/// </summary>
		private const int WantedTimeIntervalMinutes = 15;
		/// <summary>
		/// An AdvancedOrderDays value equal to this limits advance orders to the current day rather
		/// than adding whole days.
		/// </summary>
		private const int ForceCurrentDay = 0;

		private MibeRex.Entities.Brand Brand { get; set; }

		public bool HasVendor => Vendor != null;
		public bool SupportsCheckinTutorial => CurrentTimeMode == TimeMode.ManualFire;
		/// <summary>
		/// False for guests even if DeliveryAddresses were set, and false when the list is null or
		/// empty.
		/// </summary>
		public bool HasSavedAddresses => StateManager.IsUserLoggedIn && !DeliveryAddresses.IsNullOrEmpty();
		public bool NewAddressVisible => DeliveryIsSelected && AddressViewType == DeliveryAddressViewType.NewAddress;
		public bool SavedAddressesVisible => DeliveryIsSelected && AddressViewType == DeliveryAddressViewType.SavedAddresses;
		public bool AddressSelectorVisible => DeliveryIsSelected && HasSavedAddresses;
		public OrderMode OrderMode { get; set; }
		public int AdvancedOrderDays { get; private set; }

		public IList<DeliveryMode> SupportedDeliveryModes { get; private set; }

		/// <summary>
		/// Drives every delivery-only visibility flag below, so a change of CurrentDeliveryMode
		/// must re-raise all of them, which its setter does.
		/// </summary>
		public bool DeliveryIsSelected => CurrentDeliveryMode.InMultiDelivery();

		public string TimeModeDescription
			=> CurrentTimeMode.GetFriendlyTimeDescription(CurrentTimeWanted, Language, Vendor);

		public string DeliveryModeDescription
			=> Vendor == null ? CurrentDeliveryMode.GetFriendlyDescription(Brand, Language) : CurrentDeliveryMode.GetFriendlyDescription(Vendor);

		/// <summary>
		/// Computed from DateTime.Now on each read, so the minimum moves forward while the screen
		/// stays open.
		/// </summary>
		public DateTime LocalAdvanceOrderTimeMinimum
			=> DateTime.Now.ToNearestMinuteInterval(WantedTimeIntervalMinutes, RoundingMode.Up);

		/// <summary>
		/// Changing the time is allowed when there is a choice, or when the only mode is Advance,
		/// because a date still has to be picked. Zero supported modes also counts as changeable.
		/// </summary>
		public bool SupportsTimeModeChange => SupportedTimeModes.Count != 1 || SupportedTimeModes.SingleOrDefault() == TimeMode.Advance;

		public bool SupportsAdvancedOrdersOnly => SupportedTimeModes.Count == 1 && SupportedTimeModes.Single() == TimeMode.Advance;

		bool _contactlessDelivery = false;
		public bool ContactlessDelivery
		{
			get => _contactlessDelivery;
			set => SetProperty(ref _contactlessDelivery, value);
		}
		readonly IContactlessDeliveryRules _contactlessDeliveryRules;
		public int DeliveryInstructionsMaxLength => _contactlessDeliveryRules.DeliveryInstructionsMaxUserLength;
		public bool ShowDeliveryInstructions => _contactlessDeliveryRules.ShowDeliveryInstructionsInput;
		public bool ShowContactlessDeliveryCheckbox => _contactlessDeliveryRules.ShowCheckbox;
		public bool ShowContactlessDeliveryBanner => _contactlessDeliveryRules.ShowBanner;
		public string ContactlessDeliveryBannerMessage => _contactlessDeliveryRules.BannerMessage;
		public string ContactlessDeliveryRequest => _contactlessDeliveryRules.ContactlessDeliveryInstructions;

		/// <summary>
		/// Upper bound of the advance-order date picker. With AdvancedOrderDays of 0 and a minimum
		/// of 10:15 on some day, the result is midnight after that day minus 15 minutes, 23:45 the
		/// same day. With AdvancedOrderDays of 3, it is the minimum plus three days, 10:15 three
		/// days later.
		/// </summary>
		public DateTime LocalAdvanceOrderTimeMaximum
		{
			get 
			{
				if (AdvancedOrderDays == ForceCurrentDay)
					return LocalAdvanceOrderTimeMinimum.Date.AddDays(1).AddMinutes(-WantedTimeIntervalMinutes);
				else
					return LocalAdvanceOrderTimeMinimum.AddDays(AdvancedOrderDays);
			}
		}
 
		private IList<TimeMode> _supportedTimeModes = new List<TimeMode>();

		/// <summary>
		/// With a delivery mode selected, the getter builds a new filtered list without ManualFire
		/// on each read. Writes to the returned list are therefore not kept, and lookups such as
		/// IndexOf must go through this getter so that indexes match the dialog choices.
		/// </summary>
		public IList<TimeMode> SupportedTimeModes
		{
			get
			{
				if (CurrentDeliveryMode.InMultiDelivery())
					return _supportedTimeModes.Where(mode => mode != TimeMode.ManualFire).ToList();

				return _supportedTimeModes;
			}
			private set
			{
				_supportedTimeModes = value;
				RaisePropertyChanged(() => SupportedTimeModes);
			}
		}

		/// <summary>
		/// Backed by the shared handoff selection rather than a field. The setter re-raises every
		/// property that depends on the mode, because the view only learns of changes through these
		/// notifications.
		/// </summary>
		public DeliveryMode CurrentDeliveryMode
		{
			get
			{
				return StateManager.CurrentHandoffSelection.DeliveryMode;
			}
			protected set
			{
				StateManager.CurrentHandoffSelection.DeliveryMode = value;

				RaisePropertyChanged(() => CurrentDeliveryMode);
				RaisePropertyChanged(() => DeliveryIsSelected);
				RaisePropertyChanged(() => SavedAddressesVisible);
				RaisePropertyChanged(() => NewAddressVisible);
				RaisePropertyChanged(() => DeliveryModeDescription);
				RaisePropertyChanged(() => AddressSelectorVisible);
				RaisePropertyChanged(() => EditModeText);
				// Switching into a delivery mode counts as the user seeing the contactless banner,
				// so the rules object is told each time.
				if (DeliveryIsSelected
				) _contactlessDeliveryRules.RegisterBannerViewed();
				// After a delivery mode change, the current time mode may no longer be offered,
				// for example ManualFire after switching to delivery. In that case ASAP
				// is preferred, then the first supported mode. This throws if the filtered list is
				// empty.
				if (!SupportedTimeModes.Contains(CurrentTimeMode))
					CurrentTimeMode = SupportedTimeModes.Any(mode => mode == TimeMode.ASAP) ? TimeMode.ASAP : SupportedTimeModes.First();
			}
		}

		/// <summary>
		/// Also backed by the shared handoff selection. Its setter is used by the delivery-mode
		/// fallback and by the time dialog, while Init writes the selection directly and raises no
		/// notifications.
		/// </summary>
		public TimeMode CurrentTimeMode
		{
			get
			{
				return StateManager.CurrentHandoffSelection.TimeMode;
			}
			protected set
			{
				StateManager.CurrentHandoffSelection.TimeMode = value;

				RaisePropertyChanged(() => CurrentTimeMode);
				RaisePropertyChanged(() => TimeModeDescription);
				RaisePropertyChanged(() => SupportsCheckinTutorial);
			}
		}

		public DateTime? CurrentTimeWanted
		{
			get
			{
				return StateManager.CurrentHandoffSelection.TimeWanted;
			}
			protected set
			{
				StateManager.CurrentHandoffSelection.TimeWanted = value;

				RaisePropertyChanged(() => CurrentTimeWanted);
				RaisePropertyChanged(() => TimeModeDescription);
			}
		}

		/// <summary>
		/// Empty whenever the saved address list is hidden, so the edit toggle label disappears in
		/// the new-address view and when delivery is not selected.
		/// </summary>
		public string EditModeText => !SavedAddressesVisible ? string.Empty : _isEditing ? Language.GetText("EditMode_IsEditing") : Language.GetText("EditMode_NotEditing");
		public string EditModeAdaText => _isEditing ? Language.GetText("Ada_EditMode_StateChange_DefaultOn") : Language.GetText("Ada_EditMode_StateChange_DefaultOff");

		bool _isEditing = false;
		public bool IsEditing
		{
			get => _isEditing;
			set
			{
				SetProperty(ref _isEditing, value);
				RaisePropertyChanged(() => EditModeText);
			}
		}

		/// <summary>
		/// Built in Init only for logged-in users and stays null for guests, which
		/// HasSavedAddresses and IsNullOrEmpty tolerate. The collection keeps one selected item,
		/// which Continue reads as the saved address.
		/// </summary>
		ObservableSingleSelectCollection<DeliveryAddress> _deliveryAddresses;
		public ObservableSingleSelectCollection<DeliveryAddress> DeliveryAddresses
		{
			get { return _deliveryAddresses; }
			set
			{
				_deliveryAddresses = value;
				RaisePropertyChanged(() => DeliveryAddresses);
				RaisePropertyChanged(() => HasSavedAddresses);
				RaisePropertyChanged(() => AddressSelectorVisible);
			}
		}

		private Restaurant _vendor;

		public Restaurant Vendor
		{
			get => _vendor;
			protected set
			{
				_vendor = value;

				RaisePropertyChanged(() => Vendor);
				RaisePropertyChanged(() => HasVendor);
			}
		}

		/// <summary>
		/// The messenger, services, language binder and state manager go to the base class. Only
		/// the search service and contactless rules are kept here.
		/// </summary>
		public OrderSetupViewModel(
			IMvxMessenger messenger,
			IBasketService basketService,
			ISearchService searchService,
			IAppConfiguration configuration,
			IUserService userService,
			ILogger logger,
			IContactlessDeliveryRules contactlessDeliveryRules,
			IAnalyticsDispatcher analyticsEngine,
			IMvxLanguageBinder languageBinder = null,
			IAccessibilityManager accessibilityManager = null,
			IStateManager stateManager = null) 
			: base(messenger, basketService, configuration, userService, logger, analyticsEngine, languageBinder, accessibilityManager, stateManager)
		{
			_searchService = searchService;
			// Default before Init decides between saved and new addresses. This keeps the
			// new-address form as the starting view for guests and for users with no addresses.
			AddressViewType = DeliveryAddressViewType.NewAddress;
			_contactlessDeliveryRules = contactlessDeliveryRules;
			//Apply contactless delivery texts that need localization
			_contactlessDeliveryRules.CheckboxBannerMessage = Language.GetText("OrderSetup_ContactlessDeliveryBanner_CheckboxMessage");
			_contactlessDeliveryRules.ManualBannerMessage = Language.GetText("OrderSetup_ContactlessDeliveryBanner_ManualMessage");
		}

		/// <summary>
		/// Setup order matters. The brand is loaded first so that its instructions length limit
		/// reaches the contactless rules, then vendor or brand modes, then addresses, and only then
		/// the handoff defaults, which need the supported mode lists to be filled.
		/// </summary>
		public async Task Init(NavigationParameters parameters)
		{
			OrderMode = parameters.OrderMode;

			await SafeOperation(
				Task.Run(async () =>
				{
					Brand brand = null;
					try
					{
						// The brand fetched here is reused in the no-vendor branch, so a
						// successful call is not repeated.
						brand = await _searchService.GetBrand();
						_contactlessDeliveryRules.DeliveryInstructionsMaxApiLength = brand.DeliveryInstructionsMaxLength;
					}
					catch
					{
						//If this fails, the SDK will throw an exception if the string is too long, so the server
						//would actually be the rule determining what the max length is
						_contactlessDeliveryRules.DeliveryInstructionsMaxApiLength = 0;
					}
					// Subscribed inside Init and removed in OnDispose, so banner visibility
					// changes made by the rules object reach the view.
					_contactlessDeliveryRules.PropertyChanged += OnContactlessDeliveryRulesPropertyChanged;

					// A vendor id makes the vendor's own delivery modes, time modes and advance
					// days the source. Otherwise the brand supplies them and Vendor stays null,
					// which later switches descriptions and navigation to brand behaviour.
					if (parameters.VendorId != 0)
					{
						Vendor = await _searchService.GetRestaurant(parameters.VendorId);
						SupportedDeliveryModes = Vendor.GetSupportedDeliveryModes().ToList();
						SupportedTimeModes = Vendor.SupportedTimeModes;
						AdvancedOrderDays = Vendor.AdvanceOrderDays;
					}
					else
					{
						// If the earlier GetBrand call failed, brand is null and the call is
						// retried here. A second failure escapes to the SafeOperation error
						// handler.
						Brand = brand ?? await _searchService.GetBrand();

						SupportedDeliveryModes = Brand.GetDeliveryModes();
						SupportedTimeModes = Brand.GetTimeModes();
						AdvancedOrderDays = Brand.AdvanceOrderDays;
					}

					// Saved addresses are fetched only for a logged-in user. The delete command is
					// passed to the collection so each item can trigger deletion.
					if (StateManager.IsUserLoggedIn)
					{
						var addresses = await UserService.ListDeliveryAddresses();
						DeliveryAddresses = new ObservableSingleSelectCollection<DeliveryAddress>(addresses, DeleteDeliveryAddressCommand);
					}

					// Must run after DeliveryAddresses is set, since HasSavedAddresses reads it:
					// users with at least one saved address start in the saved list.
					AddressViewType = HasSavedAddresses ? DeliveryAddressViewType.SavedAddresses : DeliveryAddressViewType.NewAddress;

					// The shared selection is reset, then filled directly. No property-changed
					// events or time-mode fallback run here, and First throws if either supported
					// list is empty.
					StateManager.CurrentHandoffSelection.ResetDetails();
					StateManager.CurrentHandoffSelection.Vendor = Vendor;
					// The first supported delivery mode becomes the default. The time mode default
					// prefers ASAP and falls back to the first supported mode.
					StateManager.CurrentHandoffSelection.DeliveryMode = SupportedDeliveryModes.First();
					StateManager.CurrentHandoffSelection.TimeMode = SupportedTimeModes.Any(mode => mode == TimeMode.ASAP) ? TimeMode.ASAP : SupportedTimeModes.First();
				}),
				errorHandler: exception => InitResultError(exception), 
				onSuccess: () => InitResultSuccess());
		}

		public DeliveryAddressViewType AddressViewType
		{
			get => _addressViewType;
			protected set
			{
				_addressViewType = value;

				RaisePropertyChanged(() => AddressViewType);
				RaisePropertyChanged(() => NewAddressVisible);
				RaisePropertyChanged(() => SavedAddressesVisible);
				RaisePropertyChanged(() => EditModeText);
			}
		}

		bool _isUpdatingOrderSetup;
		public bool IsUpdatingOrderSetup
		{
			get => _isUpdatingOrderSetup;
			protected set
			{
				_isUpdatingOrderSetup = value;
				RaisePropertyChanged(() => IsUpdatingOrderSetup);
			}
		}

		string _streetAddress;
		public string StreetAddress
		{
			get => _streetAddress;
			set
			{
				_streetAddress = value;
				RaisePropertyChanged(() => StreetAddress);
			}
		}

		string _building;
		public string Building
		{
			get => _building;
			set
			{
				_building = value;
				RaisePropertyChanged(() => Building);
			}
		}

		string _city;
		public string City
		{
			get => _city;
			set
			{
				_city = value;
				RaisePropertyChanged(() => City);
			}
		}

		string _zipCode;
		public string ZipCode
		{
			get => _zipCode;
			set
			{
				_zipCode = value;
				RaisePropertyChanged(() => ZipCode);
			}
		}

		string _specialInstructions;
		public string SpecialInstructions
		{
			get => _specialInstructions;
			set
			{
				_specialInstructions = value;
				RaisePropertyChanged(() => SpecialInstructions);
			}
		}

		bool _isDeletingDeliveryAddress;
		public bool IsDeletingDeliveryAddress
		{
			get { return _isDeletingDeliveryAddress; }
			set
			{
				_isDeletingDeliveryAddress = value;
				RaisePropertyChanged(() => IsDeletingDeliveryAddress);
			}
		}

		DeliveryAddressViewType _addressViewType;
		ICommand _continueCommand;
		ICommand _setDeliveryModeCommand;
		ICommand _setTimeWantedCommand;
		ICommand _manualFireTutorialCommand;
		ICommand _setSavedDeliveryAddressCommand;
		ICommand _deleteDeliveryAddressCommand;
		ICommand _toggleEditModeCommand;

		/// <summary>
		/// A requested saved-address view is ignored when there are no saved addresses, which keeps
		/// the user on the new-address form.
		/// </summary>
		public ICommand SetDeliveryAddressViewTypeCommand => new MvxCommand<DeliveryAddressViewType>(requestedType =>
		{
			AddressViewType = !HasSavedAddresses ? DeliveryAddressViewType.NewAddress : requestedType;
		});

		/// <summary>
		/// Cached so the same instance can be compared through CurrentCommand.
		/// </summary>
		public ICommand ContinueCommand => _continueCommand ?? (_continueCommand = new MvxCommand(async () => await Continue()));

		/// <summary>
		/// Validates, optionally checks coverage, stores the chosen address in the shared selection
		/// and navigates. Every exit resets IsUpdatingOrderSetup and publishes the finished
		/// message.
		/// </summary>
		private async Task Continue()
		{
			CurrentCommand = ContinueCommand;

			// Drives the loading indicator bound in GetLoadingIndicatorBindings for the whole
			// validation and navigation sequence.
			IsUpdatingOrderSetup = true;
			if (await ValidTimeAndAddress())
			{
				if (DeliveryIsSelected)
				{
					var address = default(DeliveryAddress);

					if (AddressViewType == DeliveryAddressViewType.NewAddress)
					{
						// With contactless delivery on, the rules' request text is appended. If
						// SpecialInstructions is null, the result is just the request text,
						// because string concatenation treats null as empty.
						string deliveryInstructions = SpecialInstructions?.Trim();
						if (ContactlessDelivery)
							deliveryInstructions += _contactlessDeliveryRules.ContactlessDeliveryInstructions;
						// A new address is sent with Id 0 and trimmed fields. Only the
						// saved-address path carries an existing id.
						address = new DeliveryAddress
						{
							Id = 0,
							StreetAddress = StreetAddress?.Trim(),
							Building = Building?.Trim(),
							City = City?.Trim(),
							ZipCode = ZipCode?.Trim(),
							SpecialInstructions = deliveryInstructions,
						};
					}
					else
					{
						// ValidTimeAndAddress already confirmed that a saved address is selected
						// when this branch is reached through the saved view.
						address = DeliveryAddresses.GetSelectedObject();
					}

					// Coverage is checked only when a vendor is known. In brand mode the address
					// is stored unchecked and the user goes to the location search.
					if (Vendor != null && !await ValidateDeliveryAddress(address))
					{
						IsUpdatingOrderSetup = false;
						PublishCommandFinishedMessage(NoError);
						return;
					}

					StateManager.CurrentHandoffSelection.Address = address;
				}

				// A known vendor opens its menu directly. Without one, the user picks a location
				// next, using the order mode from Init.
				if (Vendor != null)
					ShowViewModel<VendorMenuViewModel>(new VendorMenuViewModel.NavigationParameters(Vendor.Id));
				else
					ShowViewModel<FindLocationsViewModel>(FindLocationsViewModel.NavigationParameters.CreateMenuNavigation(OrderMode, false));
			}
			IsUpdatingOrderSetup = false;
			PublishCommandFinishedMessage(NoError);
		}

		public ICommand ToggleContactlessDeliveryCommand => new MvxCommand(() => ContactlessDelivery = !ContactlessDelivery);

		public ICommand ShowVendorInfoCommand => new MvxCommand(ShowVendorInfo);

		private void ShowVendorInfo()
		{
			if (Vendor != null)
				ShowPopupViewModel<VendorInfoViewModel>(new VendorInfoViewModel.NavigationParameters(Vendor.Id, false));
		}

		/// <summary>
		/// With one supported mode there is nothing to choose, so the command only publishes
		/// completion.
		/// </summary>
		public ICommand SetDeliveryModeCommand => _setDeliveryModeCommand ??
			(_setDeliveryModeCommand = new MvxCommand(async () =>
			{
				CurrentCommand = SetDeliveryModeCommand;

				if (SupportedDeliveryModes.Count > 1)
				{
					var choices = Vendor == null ? SupportedDeliveryModes.Select(mode => mode.GetFriendlyDescription(Brand, Language)).ToList() :

							SupportedDeliveryModes.Select(mode => mode.GetFriendlyDescription(Vendor)).ToList();

					// Choices are built in the same order as SupportedDeliveryModes, so the dialog
					// index maps straight back to a mode and to its label.
					var parameters = new ChoiceListDialogParameters
					{
						Title = Language.GetText("Basket_PickupTypePrompt"),
						Choices = choices,
						SelectedIndex = SupportedDeliveryModes.IndexOf(CurrentDeliveryMode),
						NeutralButton = Language.GetText("Basket_DialogCancelPrompt")
					};

					var deliveryModeIndex = await InputService.GetChoiceListAsync(parameters);

					if (deliveryModeIndex.HasValue)
					{
						CurrentDeliveryMode = SupportedDeliveryModes[deliveryModeIndex.Value];

						// Looked up again after the setter runs. For a list without duplicates
						// this equals the chosen index, and the label stored in the handoff
						// selection is that mode's description.
						var index = SupportedDeliveryModes.IndexOf(CurrentDeliveryMode);

						StateManager.CurrentHandoffSelection.DeliveryModeLabel = choices[index];
					}
				}
				PublishCommandFinishedMessage(NoError);
			}));

		/// <summary>
		/// First asks for a time mode when there is a real choice, then a date and time only for
		/// Advance. Cancelling the mode dialog stops before the date picker.
		/// </summary>
		public ICommand SetTimeWantedCommand => _setTimeWantedCommand ?? (_setTimeWantedCommand = new MvxCommand(async () =>
		{
			CurrentCommand = SetTimeWantedCommand;

			bool continueToTimeSelection = true;
			// Advance-only vendors skip the mode dialog and go straight to the date picker, since
			// their mode cannot change.
			if (SupportsTimeModeChange && !SupportsAdvancedOrdersOnly)
			{
				var timeModeParameters = new ChoiceListDialogParameters
				{
					Title = Language.GetText("Basket_WantedTimePrompt"),
					Choices = SupportedTimeModes.Select(mode => mode.GetFriendlyDescription(Language, Vendor)).ToList(),
					SelectedIndex = SupportedTimeModes.IndexOf(CurrentTimeMode),
					NeutralButton = Language.GetText("Basket_DialogCancelPrompt")
				};

				var timeModeIndex = await InputService.GetChoiceListAsync(timeModeParameters);

				if (timeModeIndex.HasValue)
					CurrentTimeMode = SupportedTimeModes[timeModeIndex.Value];
				else
					continueToTimeSelection = false;
			}

			// Only Advance needs an explicit date and time.
			if (CurrentTimeMode != TimeMode.Advance || !continueToTimeSelection)
			{
				PublishCommandFinishedMessage(NoError);
				return;
			}

			// Starts at the previously chosen time or the earliest allowed slot. The picker is
			// bounded by the minimum and maximum advance times computed on each open.
			var timeWantedParameters = new DateTimeDialogParameters
			{
				Title = Language.GetText("Basket_WantedTimePrompt"),
				PositiveButton = Language.GetText("Basket_DialogOkPrompt"),
				NegativeButton = Language.GetText("Basket_DialogCancelPrompt"),
				InitialDate = CurrentTimeWanted ?? LocalAdvanceOrderTimeMinimum,
				MinimumDate = LocalAdvanceOrderTimeMinimum,
				MaximumDate = LocalAdvanceOrderTimeMaximum
			};

			var timeWanted = await InputService.GetDateTimeAsync(timeWantedParameters);

			// A cancelled picker leaves any earlier wanted time in place.
			if (timeWanted.HasValue)
				CurrentTimeWanted = timeWanted;

			PublishCommandFinishedMessage(NoError);
		}));

		/// <summary>
		/// Shows a single-button information dialog. Its answer is ignored and it only completes
		/// the command.
		/// </summary>
		public ICommand ManualFireTutorialCommand => _manualFireTutorialCommand ?? (_manualFireTutorialCommand = new MvxCommand(async () =>
		{
			CurrentCommand = ManualFireTutorialCommand;

			var parameters = new DialogParameters
			{
				Title = Vendor.GetAboutManualFire(Language),
				Message = Language.GetText("ManualFire_Tutorial"),
				PositiveButton = Language.GetText("Basket_DialogOkPrompt")
			};

			await InputService.GetChoiceAsync(parameters);

			PublishCommandFinishedMessage(NoError);
		}));

		public ICommand SetSavedDeliveryAddressCommand => _setSavedDeliveryAddressCommand ??
			(_setSavedDeliveryAddressCommand = new MvxCommand<SelectableObject<DeliveryAddress>>(SetSavedDeliveryAddress));

		/// <summary>
		/// Marks the tapped address as the single selected one. Continue later reads it through
		/// GetSelectedObject.
		/// </summary>
		private void SetSavedDeliveryAddress(SelectableObject<DeliveryAddress> address)
		{
			CurrentCommand = SetSavedDeliveryAddressCommand;

			DeliveryAddresses.SelectObject(address.Object);

			PublishCommandFinishedMessage(NoError);
		}

		public ICommand DeleteDeliveryAddressCommand => _deleteDeliveryAddressCommand ??
			(_deleteDeliveryAddressCommand = new MvxCommand<SelectableObject<DeliveryAddress>>(DeleteDeliveryAddressAsync));

		/// <summary>
		/// async void because it is an MvxCommand handler. Completion is signalled by publishing
		/// the address index rather than NoError, so the view can locate the affected row.
		/// </summary>
		private async void DeleteDeliveryAddressAsync(SelectableObject<DeliveryAddress> address)
		{
			CurrentCommand = DeleteDeliveryAddressCommand;

			// The index is taken before any removal so that it still refers to the tapped row when
			// published on No or on error.
			var index = DeliveryAddresses.IndexOf(address);

			var inputParameters = new DialogParameters
			{
				Title = Language.GetText("OrderSetup_DialogDeletePrompt"),
				Message = Language.GetText("OrderSetup_DialogSurePrompt"),
				PositiveButton = Language.GetText("OrderSetup_DialogYesPrompt"),
				NegativeButton = Language.GetText("OrderSetup_DialogNoPrompt")
			};

			var response = await InputService.GetChoiceAsync(inputParameters);

			// Positive is the Yes button. Any other response, including dismissal, counts as
			// No.
			if (response != ButtonType.Positive)
			{
				// No selected
				PublishCommandFinishedMessage(index);
				return;
			}

			// The deletion call runs through SafeOperation with IsDeletingDeliveryAddress as the
			// busy flag, which shows the delete loading text. On error the index is published
			// unchanged and the item stays.
			await SafeOperation(
				Task.Run(async () =>
				{
					await UserService.DeleteDeliveryAddress(address.Object.Id);
				}),
				() => IsDeletingDeliveryAddress,
				errorHandler: exception =>
				{
					PublishCommandFinishedMessage(index);
					return false;
				},
				onSuccess: () =>
				{
					// The item leaves the local list only after the server delete succeeds.
					DeliveryAddresses.RemoveObject(address.Object);

					// Deleting the last address switches back to the new-address form, since the
					// saved list would be empty.
					if (!HasSavedAddresses)
					{
						AddressViewType = DeliveryAddressViewType.NewAddress;
						RaisePropertyChanged(() => AddressSelectorVisible);
					}

					RaisePropertyChanged(() => DeliveryAddresses);

					// Keeps the published index inside the list. Deleting index 2 of three
					// addresses leaves two and gives 1; deleting the only address gives -1.
					if (index >= DeliveryAddresses.Count())
						index--;

					PublishCommandFinishedMessage(index);

					return OperationResult.NoMessage();
				});
	}

	public ICommand ToggleEditModeCommand => _toggleEditModeCommand ??
		(_toggleEditModeCommand = new MvxCommand(() =>
		{
			CurrentCommand = ToggleEditModeCommand;
			IsEditing = !IsEditing;
			PublishCommandFinishedMessage(NoError);
		}));

	/// <summary>
	/// Pairs each busy flag with its loading text: IsUpdatingOrderSetup during Continue,
	/// IsDeletingDeliveryAddress during deletion.
	/// </summary>
	public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
	{
		var bindings = new LoadingIndicatorBindings();

		bindings.Add(vm => ((OrderSetupViewModel)vm).IsUpdatingOrderSetup, Language.GetText("OrderSetup_Loading"));
		bindings.Add(vm => ((OrderSetupViewModel)vm).IsDeletingDeliveryAddress, Language.GetText("OrderSetup_DeletingAddress"));

		return bindings;
	}

	/// <summary>
	/// Undoes the subscription made in Init, so the rules object no longer calls back into this
	/// instance.
	/// </summary>
	protected override void OnDispose()
	{
		_contactlessDeliveryRules.PropertyChanged -= OnContactlessDeliveryRulesPropertyChanged;

		base.OnDispose();
	}

	/// <summary>
	/// Returns true only when the time is complete, the vendor is available where checked, and the
	/// address passes. Each failure shows its own dialog before returning false.
	/// </summary>
	private async Task<bool> ValidTimeAndAddress()
	{
		if (CurrentTimeMode == TimeMode.Advance && !CurrentTimeWanted.HasValue)
		{
			var parameters = new DialogParameters
			{
				Title = Language.GetText("OrderSetup_InvalidAddressField_Title"),
				Message = Language.GetText("DsiplayExtension_Advance_Default"),
				PositiveButton = Language.GetText("Button_Ok")
			};

			await InputService.GetChoiceAsync(parameters);
			return false;
		}

		// Availability is checked only for non-delivery modes with a known vendor and a time mode
		// other than ManualFire. Delivery is checked later through coverage in Continue.
		if (!DeliveryIsSelected && Vendor != null && CurrentTimeMode != TimeMode.ManualFire)
		{

			// ASAP, or a missing time, is checked against the current time.
			var timeToCheck = CurrentTimeMode != TimeMode.ASAP && CurrentTimeWanted.HasValue ? CurrentTimeWanted.Value : DateTime.Now;

			// A failed check shows its error and keeps the user on this screen.
			bool? isAvailable = null;
			// isAvailable is set only if the service call completes. It stays null when
			// SafeOperation catches a failure, which the next check treats as invalid.
			await SafeOperation(Task.Run(async () => isAvailable = await _searchService.IsAvailable(Vendor.Id, CurrentDeliveryMode, timeToCheck)));
			// Null means the check itself failed, so the user stays on this screen.
			if (isAvailable == null)
				return false;

			if (isAvailable == false)
			{
				var mode = CurrentDeliveryMode.GetFriendlyDescription(Vendor);
				var parameters = new DialogParameters
				{
					Title = Language.GetText("OrderSetup_DeliveryModeNotSupportedTitle", mode),
					Message = Language.GetText("OrderSetup_DeliveryModeNotSupportedAtTime", Vendor.Name, mode),
					PositiveButton = Language.GetText("Button_Ok")
				};

				await InputService.GetChoiceAsync(parameters);
				return false;
			}
		}

		// Non-delivery orders need no address. For delivery, a selected saved address passes, and
		// otherwise the new-address fields are validated.
		var isValidSavedAddress = !DeliveryIsSelected || IsSavedAddressValid();

		return isValidSavedAddress || await IsValidAddressFields();
	}

	/// <summary>
	/// Needs both the saved-address view and a selected item. A saved view with nothing selected
	/// falls through to field validation, which then fails because the view is not NewAddress.
	/// </summary>
	private bool IsSavedAddressValid() => AddressViewType == DeliveryAddressViewType.SavedAddresses &&
			DeliveryAddresses.GetSelectedObject() != null;

	/// <summary>
	/// Checks are applied in sequence and each overwrites the message, so only the last failure is
	/// shown. With a bad zip code and an empty street, the street message wins, and an overlong
	/// instructions text overrides all of them.
	/// </summary>
	private async Task<bool> IsValidAddressFields()
	{
		if (AddressViewType != DeliveryAddressViewType.NewAddress)
			return false;

		var invalidField = string.Empty;
		var invalidFieldTitle = Language.GetText("OrderSetup_InvalidAddressField_Title");

		// The zip code rule lives in the IsValidZipCode extension, and a null ZipCode is passed to
		// it as is.
		if (!ZipCode.IsValidZipCode())
			invalidField = Language.GetText("OrderSetup_InvalidAddressField", Language.GetText("OrderSetup_ZipCode").ToLower());
		if (string.IsNullOrWhiteSpace(City))
			invalidField = Language.GetText("OrderSetup_InvalidAddressField", Language.GetText("OrderSetup_City").ToLower());
		if (string.IsNullOrWhiteSpace(StreetAddress))
			invalidField = Language.GetText("OrderSetup_InvalidAddressField", Language.GetText("OrderSetup_StreetAddress").ToLower());
		// Length is checked only when the instructions input is shown. A null SpecialInstructions
		// gives a null comparison, which counts as within limits.
		if (_contactlessDeliveryRules.ShowDeliveryInstructionsInput && SpecialInstructions?.Length > DeliveryInstructionsMaxLength)
		{
			invalidFieldTitle = Language.GetText("OrderSetup_OtherInstructions_MaxLengthExceeded_Title");
			invalidField = Language.GetText("OrderSetup_OtherInstructions_MaxLengthExceeded", DeliveryInstructionsMaxLength);
		}

		// No failing check left a message, so the fields are accepted.
		if (string.IsNullOrEmpty(invalidField))
			return true;

		var parameters = new DialogParameters
		{
			Title = invalidFieldTitle,
			Message = invalidField,
			PositiveButton = Language.GetText("Button_Ok")
		};

		await InputService.GetChoiceAsync(parameters);
		return false;
	}

	/// <summary>
	/// Asks the search service whether the vendor can deliver to the address. Only a result that
	/// says it cannot deliver produces a message, so a null availability lets the address pass.
	/// </summary>
	private async Task<bool> ValidateDeliveryAddress(DeliveryAddress address)
	{
		DeliveryAvailability availability = null;
		var errorMessage = string.Empty;

		await SafeOperation(
			Task.Run(async () =>
			{
				// Coverage is checked with the vendor's first delivery-capable mode, not
				// necessarily the mode selected. A vendor with no such mode skips the call and
				// leaves availability null.
				var supportedModes = Vendor.GetSupportedDeliveryModes().Where(m => m.InMultiDelivery()).ToList();
				if (!supportedModes.IsNullOrEmpty())
					availability = await _searchService.CheckDeliveryCoverage(Vendor.Id, address, supportedModes.First(), CurrentTimeMode, CurrentTimeWanted);
			}),
			null,
			false,
			null,
			() =>
			{
				// Runs as the success callback, after the coverage task has finished, so
				// availability is read once it has been filled.
				if (availability != null && !availability.CanDeliver)
					errorMessage = availability.Message;
				return OperationResult.NoMessage();
			});
		if (string.IsNullOrEmpty(errorMessage))
			return true;

		var infoParameters = new DialogParameters
		{
			Title = Language.GetText("OrderSetup_DeliveryModeNotSupportedTitle", CurrentDeliveryMode.GetFriendlyDescription(Vendor)),
			Message = errorMessage,
			PositiveButton = Language.GetText("Button_Ok")
		};

		await InputService.GetChoiceAsync(infoParameters);
		return false;
	}

	/// <summary>
	/// Relays only ShowBanner changes from the rules object. nameof yields the bare member name,
	/// which matches the property name the event reports.
	/// </summary>
	private void OnContactlessDeliveryRulesPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(_contactlessDeliveryRules.ShowBanner))
			RaisePropertyChanged(() => ShowContactlessDeliveryBanner);
	}
}
}
