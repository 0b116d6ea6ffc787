/*
 * Backs screens that show an order already placed: Init loads the order by id, then its
 * restaurant, copies vehicle and contact details from the navigation parameters, and registers the
 * order for curbside check-in when the configuration or the order's arrival status calls for it.
 * Bindable properties derive labels and permissions from Order, Restaurant and the login state.
 * The Order and Restaurant setters raise change notifications for those derived properties through
 * the grouped Raise helpers. Commands run service calls through SafeOperation together with a busy
 * flag that the command's CanExecute checks and that GetLoadingIndicatorBindings maps to loading
 * text. Most commands record themselves in CurrentCommand before their validation or finished
 * message runs. Subclasses supply CanReOrder, ShowTimePlaced and ShowThankYou.
 */
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.User;
using AppCore.ViewModels.Vendor;
using MvvmCross.Core.ViewModels;
using MvvmCross.Localization;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AppCore.ViewModels.Base
{
    public abstract class OrderDisplayViewModelBase : ViewModelBase
    {
        #region Validation Codes

        /// <summary>
        /// Error codes that the validation methods pass to CommandValidationLocalizedFailure, one
        /// per validated command: password for ConvertToAccountCommand, favorite for
        /// SaveFavoriteCommand, reorder for ReOrderCommand.
        /// </summary>
        public const int PasswordError = 101;
        public const int SaveFavoriteError = 102;
        public const int ReorderError = 103;

        #endregion

        #region Protected Members

        /// <summary>
        /// Exposed to subclasses; this class uses it only in Init, to load the restaurant that owns
        /// the order.
        /// </summary>
        protected readonly ISearchService SearchService;

        private readonly IDialogInputService _inputService;
        private readonly IAccessibilityManager _accessibilityManager;
        private readonly IKeyValueStore _keyValueStore;
        private readonly IMvxMessenger _messenger;

        /// <summary>
        /// Backing fields for the busy flags below; each flag is named in a SafeOperation call, a
        /// CanExecute check or the loading indicator bindings.
        /// </summary>
        private OrderStatus _order;
        private Restaurant _restaurant;
        private string _password;
        private string _favoriteName;
        private bool _isSavingFavorite;
        private bool _isCreatingAccount;
        private bool _isCreatingOrder;
        private bool _isManuallyFiringOrder;
        private bool _isCheckingInOrder;
        private bool _isCancelingOrder;
        private bool _isEditingOrder;

        #endregion

        #region Constructor

        protected OrderDisplayViewModelBase(
            IMvxMessenger messenger, 
            IBasketService basketService, 
            IAppConfiguration configuration, 
            IUserService userService, 
            ISearchService searchService, 
            ILogger logger, 
            IAnalyticsDispatcher analyticsEngine, 
            IDialogInputService inputService,
            IAccessibilityManager accessibilityManager,
            IKeyValueStore keyValueStore,
            IMvxLanguageBinder languageBinder = null)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, languageBinder)
        {
            SearchService = searchService;

            _inputService = inputService;
            _accessibilityManager = accessibilityManager;
            _keyValueStore = keyValueStore;
            _messenger = messenger;
        }

        /// <summary>
        /// ValidateReOrder reads CanReOrder, while ShowThankYou feeds HasBannerMessage and the
        /// accessibility announcement after a check-in.
        /// </summary>
        public abstract bool CanReOrder { get; }
        public abstract bool ShowTimePlaced { get; }
        public abstract bool ShowThankYou { get; }

        #endregion

        #region Navigation Parameters

        /// <summary>
        /// Carries what a caller passes to Init: the order id to load, plus the contact and vehicle
        /// details that Init copies into the matching read-only properties.
        /// </summary>
        public class NavigationParametersBase
        {
            public string OrderId { get; set; }
            public string VehicleMake { get; set; }
            public string VehicleModel { get; set; }
            public string VehicleLicensePlate { get; set; }
            public string VehicleColor { get; set; }
            public string ContactNumber { get; set; }
            /// <summary>
            /// This is only used when the order is not TimeMode.ASAP. For ASAP orders, Init takes the
            /// order's ReadyTime instead.
            /// </summary>
            public DateTime TimeWanted { get; set; }


            /// <summary>
            /// Leaves every property at its default, so TimeWanted is DateTime.MinValue unless it
            /// is set.
            /// </summary>
            public NavigationParametersBase()
            {
            }

            /// <summary>
            /// Only the order id is set; contact and vehicle properties stay null and TimeWanted
            /// keeps its default, which matters only for orders that are not ASAP.
            /// </summary>
            public NavigationParametersBase(string orderId)
            {
                OrderId = orderId;
            }

            public NavigationParametersBase(string orderId, string contactNumber, string vehicleMake, string vehicleModel, string vehicleLicensePlate, string vehicleColor, DateTime timeWanted)
            {
                OrderId = orderId;
                ContactNumber = contactNumber;
                VehicleMake = vehicleMake;
                VehicleModel = vehicleModel;
                VehicleLicensePlate = vehicleLicensePlate;
                VehicleColor = vehicleColor;
                TimeWanted = timeWanted;
            }
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Runs its body on a worker thread inside SafeOperation and passes InitResultError and
        /// InitResultSuccess as the outcome handlers. The restaurant lookup uses Order.VendorId, so
        /// the order fetch must return an order before anything else in the body can work.
        /// </summary>
        public async Task Init(NavigationParametersBase parameters)
        {
            await SafeOperation(Task.Run(async () =>
            {
                Order = await UserService.GetOrder(parameters.OrderId).ConfigureAwait(false);
                Restaurant = await SearchService.GetRestaurant(Order.VendorId).ConfigureAwait(false);

                // must be called after Order and Restaurant have been initialized
                await UpdatePendingCheckInStatus();
                
                ContactNumber = parameters.ContactNumber;
                VehicleMake = parameters.VehicleMake;
                VehicleModel = parameters.VehicleModel;
                VehicleLicensePlate = parameters.VehicleLicensePlate;
                VehicleColor = parameters.VehicleColor;
                // An ASAP order shows its ReadyTime, or the current time if ReadyTime is missing.
                // Advance orders keep the time passed in by the caller.
                TimeWanted = Order?.TimeMode == TimeMode.ASAP ? Order?.ReadyTime ?? DateTime.Now : parameters.TimeWanted;

                // A guest on the FlyBuy provider has the order saved as the most recent one
                // straight away, before any pending check-in is recorded.
                if (Configuration.CurbsideTrackingProvider == CurbsideTrackingProvider.FlyBuy && !StateManager.IsUserLoggedIn)
                    _keyValueStore.UpdateMostRecentOrder(Order, _messenger, true);

                // Either kind of curbside support, the configured curbside token or an Olo order
                // still at OrderPlaced, sends the order through AddOrderIdPendingCheckIn.
                if(SupportsCurbside || OrderNeedsOloCheckin)
                    await AddOrderIdPendingCheckIn();

            }), null, false, InitResultError, InitResultSuccess, null, false);
        }

        #endregion

        #region Bindable Properties

        /// <summary>
        /// Setting the order raises every group of derived properties, because the flags for order
        /// status, restaurant, login and order all read Order.
        /// </summary>
        public OrderStatus Order
        {
            get => _order;
            internal set
            {
                _order = value;
                RaisePropertyChanged(() => Order);
                RaiseOrderPropertiesChanged();
                RaiseOrderRestaurantPropertiesChanged();
                RaiseUserLoginOrderPropertiesChanged();
            }
        }

        /// <summary>
        /// Only the derived properties that depend on the restaurant are raised here; the
        /// order-only and login groups do not read Restaurant.
        /// </summary>
        public Restaurant Restaurant
        {
            get => _restaurant;
            protected set
            {
                _restaurant = value;
                RaisePropertyChanged(() => Restaurant);
                RaiseOrderRestaurantPropertiesChanged();
            }
        }

        private bool _isPendingCheckIn;
        /// <summary>
        /// VendorThankYouInstruction and ShowThankYou are raised with it because the thank-you text
        /// switches to a check-in prompt while a check-in is pending.
        /// </summary>
        public bool IsPendingCheckIn
        {
            get => _isPendingCheckIn;
            private set
            {
                _isPendingCheckIn = value;
                RaisePropertyChanged(() => VendorThankYouInstruction);
                RaisePropertyChanged(() => IsPendingCheckIn);
                RaisePropertyChanged(() => ShowThankYou);
            }
        }

        /// <summary>
        /// True when either banner applies; for example an order at PendingManualFire that no
        /// longer needs an Olo check-in shows a banner even when ShowThankYou is false.
        /// </summary>
        public bool HasBannerMessage => ShowThankYou || DisplayManualFireInstructions;
        public bool ShowCustomerHandoffCharge => Order.CustomerHandoffCharge > 0;

        /// <summary>
        /// Favorites are offered only to signed-in users, and only for OrderAhead orders.
        /// </summary>
        public bool CanSaveAsFavorite => StateManager.IsUserLoggedIn && Order.Mode == OrderMode.OrderAhead;
        /// <summary>
        /// Account creation is offered to guests only, and only when an Olo login provider is
        /// configured.
        /// </summary>
        public bool CanCreateAccount => !StateManager.IsUserLoggedIn && SupportsOloAuthentication;
        public bool CanEditCancelOrder => Order.IsEditable && StateManager.IsUserLoggedIn;
        public bool CanLeaveFeedback => Restaurant?.SupportsFeedback == true && Order?.Status != OrderState.Canceled;
        public bool CanTrackOrder => Order?.DeliveryMode == DeliveryMode.Dispatch;
        /// <summary>
        /// Drive-thru orders waiting for manual fire are excluded, so they never show the manual
        /// fire action.
        /// </summary>
        public bool CanManualFire => Order?.Status == OrderState.PendingManualFire && Order?.DeliveryMode != DeliveryMode.DriveThru;
        /// <summary>
        /// Needs both a configured curbside token and a delivery mode listed in
        /// CurbsideSupportedHandoffModes; for example a Curbside order when only Curbside and
        /// DriveThru are listed gives true.
        /// </summary>
        public bool SupportsCurbside => !string.IsNullOrEmpty(Configuration.CurbsideToken) && Order.DeliveryMode.In(Configuration.CurbsideSupportedHandoffModes.ToArray());

        /// <summary>
        /// Manual-fire instructions give way to the Olo check-in flow while the arrival status is
        /// still OrderPlaced.
        /// </summary>
        public bool DisplayManualFireInstructions => Order?.Status == OrderState.PendingManualFire && !OrderNeedsOloCheckin;
        /// <summary>
        /// True only while the order waits for manual fire at a restaurant that lets the customer
        /// pick the handoff mode at that point; the Olo arrival command then skips its own manual
        /// fire call.
        /// </summary>
        public bool DeliveryModeSelectionDeferred => Restaurant?.AllowHandoffChoiceAtManualFire == true && Order?.Status == OrderState.PendingManualFire;
        /// <summary>
        /// Falls back to an empty string until both Order and Restaurant are loaded, since the
        /// label comes from the restaurant for the order's delivery mode.
        /// </summary>
        public string HandoffDescription => Restaurant == null || Order == null
            ? string.Empty
            : Restaurant.GetHandoffLabel(Order.DeliveryMode);

        public string VendorThankYouHeader => Language.GetText("OrderPlaced_MessageHeader");
        public string FlyBuyCustomerToken => StateManager.FlyBuyCustomerToken;

        /// <summary>
        /// Reads the key-value store on every access, so UserFullName and EmailAddress always see
        /// the latest guest details, at the cost of repeated reads.
        /// </summary>
        private GuestUserDetails _guestUserDetails => _keyValueStore.Get<GuestUserDetails>(AppCore.Data.Entities.KeyValuePair.StoreKey.GuestUserDetails);

        /// <summary>
        /// A signed-in user's name comes from the current user and a guest's from the stored guest
        /// details; either missing gives an empty string rather than a lone space.
        /// </summary>
        public string UserFullName
        {
            get
            {
                if (StateManager.IsUserLoggedIn)
                {
                    return StateManager.CurrentUser != null
                        ? StateManager.CurrentUser.FirstName + " " + StateManager.CurrentUser.LastName
                        : string.Empty;
                }

                return _guestUserDetails != null
                    ? _guestUserDetails.FirstName + " " + _guestUserDetails.LastName
                    : string.Empty;
            }
        }

        /// <summary>
        /// Unlike UserFullName, this can return null when neither a current user nor guest details
        /// exist.
        /// </summary>
        public string EmailAddress => StateManager.IsUserLoggedIn ? StateManager.CurrentUser?.EmailAddress : _guestUserDetails?.EmailAddress;

        /// <summary>
        /// Order of checks: empty until both objects load, then the check-in prompt while a
        /// check-in is pending (the curbside token case before the Olo case), then a thank-you text
        /// chosen by delivery mode. For example a Curbside order whose restaurant has the label
        /// thanks_curbsidepickup_instructions set to "Pull into a marked bay" returns that text. If
        /// that label is missing or blank, the generic OrderPlaced_Message is used.
        /// </summary>
        public string VendorThankYouInstruction
        {
            get
            {
                if (Order == null || Restaurant == null) return string.Empty;

                // A pending check-in that matches neither case falls through to the delivery-mode
                // text below.
                if (IsPendingCheckIn)
                {
                    if (SupportsCurbside) return Language.GetText("OrderDisplay_CanCheckin_Message");
                    if (OrderNeedsOloCheckin) return Language.GetText("OrderDisplay_OloCurbsideNotification_ThankYouMessage");
                }

                var customLabelKey = string.Empty;
                switch (Order.DeliveryMode)
                {
                    case DeliveryMode.Pickup: customLabelKey = "thanks_counterpickup_instructions"; break;
                    case DeliveryMode.Curbside: customLabelKey = "thanks_curbsidepickup_instructions"; break;
                    case DeliveryMode.Delivery: customLabelKey = "thanks_delivery_instructions"; break;
                    case DeliveryMode.Dispatch: customLabelKey = "thanks_dispatch_instructions"; break;
                    case DeliveryMode.DriveThru: customLabelKey = "thanks_drivethru_instructions"; break;
                    case DeliveryMode.DineIn: customLabelKey = "thanks_dinein_instructions"; break;
                }

                return !string.IsNullOrEmpty(Restaurant?.Labels?.FirstOrDefault(x => x.Key == customLabelKey)?.Value)
                    ? Restaurant.Labels.FirstOrDefault(x => x.Key == customLabelKey)?.Value
                    : Language.GetText("OrderPlaced_Message");
            }
        }

        public string OrderStatusHeader
        {
            get
            {
                var defaultStatus = Language.GetText("OrderDisplay_Status");
                // The manual fire header applies only while DisplayManualFireInstructions is true;
                // if that key has no text, the default status header is used.
                return DisplayManualFireInstructions ? Language.GetText("ManualFire_StatusHeader") ?? defaultStatus : defaultStatus;
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        public string FavoriteName
        {
            get => _favoriteName;
            set
            {
                _favoriteName = value;
                RaisePropertyChanged(() => FavoriteName);
            }
        }

        public bool IsSavingFavorite
        {
            get => _isSavingFavorite;
            set
            {
                _isSavingFavorite = value;
                RaisePropertyChanged(() => IsSavingFavorite);
            }
        }

        public bool IsCreatingAccount
        {
            get => _isCreatingAccount;
            set
            {
                _isCreatingAccount = value;
                RaisePropertyChanged(() => IsCreatingAccount);
            }
        }
        
        public bool IsCreatingOrder {
            get => _isCreatingOrder;
            set {
                _isCreatingOrder = value;
                RaisePropertyChanged(() => IsCreatingOrder);
            }
        }

        public bool IsManuallyFiringOrder
        {
            get => _isManuallyFiringOrder;
            protected set
            {
                _isManuallyFiringOrder = value;
                RaisePropertyChanged(() => IsManuallyFiringOrder);
            }
        }

        public bool IsCheckingInOrder
        {
            get => _isCheckingInOrder;
            protected set
            {
                _isCheckingInOrder = value;
                RaisePropertyChanged(() => IsCheckingInOrder);
            }
        }

        public bool IsCancelingOrder
        {
            get => _isCancelingOrder;
            protected set
            {
                _isCancelingOrder = value;
                RaisePropertyChanged(() => IsCancelingOrder);
            }
        }

        public bool IsEditingOrder
        {
            get => _isEditingOrder;
            set
            {
                _isEditingOrder = value;
                RaisePropertyChanged(() => IsEditingOrder);
            }
        }

        /// <summary>
        /// Set only by Init from the navigation parameters, so they raise no change notifications;
        /// bindings must read them after Init.
        /// </summary>
        public string VehicleMake { get; private set; }
        public string VehicleModel { get; private set; }
        public string VehicleColor { get; private set; }
        public string VehicleLicensePlate { get; private set; }
        public string ContactNumber { get; private set; }
        public DateTime TimeWanted { get; private set; }
        
        #endregion

        #region Commands

        private ICommand _manualFireOrderCommand;
        /// <summary>
        /// The command is created once and cached. The result variable is captured so the success
        /// callback returns whatever BeginManualFireOrder produced. CurrentCommand is set before
        /// the operation starts. CanExecute is blocked while IsManuallyFiringOrder is true.
        /// </summary>
        public ICommand ManualFireOrderCommand => _manualFireOrderCommand ?? (_manualFireOrderCommand = new MvxCommand(
            async () =>
            {
                var result = OperationResult.NoMessage();

                var successCallback = new Func<OperationResult>(() =>
                {
                    LogEvent("ManualFire", "Check In Successful");
                    return result;
                });

                CurrentCommand = ManualFireOrderCommand;
                await SafeOperation(Task.Run(async () => { result = await BeginManualFireOrder(Order, Restaurant); return result; }),
                    () => IsManuallyFiringOrder, onSuccess: successCallback);
            }, 
            () => !IsManuallyFiringOrder));

        private ICommand _oloCurbisdeArrivedCommand;
        /// <summary>
        /// Built as an MvxAsyncCommand with concurrent runs turned off, and also guarded by
        /// IsCheckingInOrder. It reports the customer's arrival to Olo and then refreshes the
        /// pending state and shows the check-in outcome.
        /// </summary>
        public ICommand OloCurbisdeArrivedCommand => _oloCurbisdeArrivedCommand ?? (_oloCurbisdeArrivedCommand = new MvxAsyncCommand(
            async () =>
            {
                CurrentCommand = OloCurbisdeArrivedCommand;
                await SafeOperation(Task.Run(async () =>
                {
                    // An order still waiting for manual fire is fired first, unless the handoff
                    // choice is deferred to that step; if the fire call fails, the arrival is
                    // never reported and an error result is returned.
                    if (Order.Status == OrderState.PendingManualFire && !DeliveryModeSelectionDeferred && !await UserService.ManualFireOrder(Order, null, null))
                        return OperationResult.ShowError(Language.GetText("ManualFire_ErrorMessage"));

                    var order = await UserService.NotifyOloCurbsideArrival(Order.Id);

                    // Only the arrival status is copied onto the existing order object, so the
                    // Order setter does not run and the two dependent properties must be raised by
                    // hand.
                    Order.ArrivalStatus = order.ArrivalStatus;
                    RaisePropertyChanged(() => OrderNeedsOloCheckin);
                    RaisePropertyChanged(() => VendorThankYouInstruction);

                    return OperationResult.NoMessage();
                }), () => IsCheckingInOrder);

                // Runs after the operation whatever its outcome; if the arrival was not recorded,
                // the status is not Arrived and HandleCheckInStatus shows the unsuccessful dialog.
                await UpdatePendingCheckInStatus();
                await HandleCheckInStatus(Order.ArrivalStatus == ArrivalStatus.Arrived);
            },
            () => !IsCheckingInOrder, false));

        /// <summary>
        /// A new command is created on each read, unlike the cached commands in this region.
        /// </summary>
        public ICommand TrackOrderCommand => new MvxCommand(() => ShowViewModel<DispatchSummaryViewModel>(new DispatchSummaryViewModel.NavigationParameters(Order.Id)));
        public ICommand FeedbackCommand => new MvxCommand(() => ShowFeedback(GetFriendlyStartedFromName(), Order, Restaurant));
        public ICommand ShowInfoCommand => new MvxCommand(() => ShowPopupViewModel<VendorInfoViewModel>(new VendorInfoViewModel.NavigationParameters(Order.VendorId)));

        private ICommand _cancelOrderCommand;
        /// <summary>
        /// Checks CanEditCancelOrder twice: once when the call is built, to choose whether a
        /// success callback is passed, and again inside the task before cancelling. A non-editable
        /// order therefore finishes without any navigation.
        /// </summary>
        [Obsolete("Use TryCancelOrderCommand instead")]
        public ICommand CancelOrderCommand => _cancelOrderCommand ?? (_cancelOrderCommand = new MvxCommand(
            async () =>
            {
                var successCallback = new Func<OperationResult>(() =>
                {
                    ClearStackAndShowViewModel(typeof(OrderDetailsViewModel), new OrderDetailsViewModel.NavigationParameters(Order.Id));
                    return OperationResult.NoMessage();
                });

                await SafeOperation(Task.Run(async () =>
                {
                    CurrentCommand = CancelOrderCommand;
                    if (!CanEditCancelOrder) return;
                    await UserService.CancelOrder(Order.Id);
                }), () => IsCancelingOrder, onSuccess: CanEditCancelOrder ? successCallback : null);
            },
            () => !IsCancelingOrder));

        private ICommand _tryCancelOrderCommand;
        /// <summary>
        /// Non-editable orders and a declined confirmation both end with a finished message that
        /// carries NoError, so listeners see the command complete even though nothing was
        /// cancelled.
        /// </summary>
        public ICommand TryCancelOrderCommand => _tryCancelOrderCommand ?? (_tryCancelOrderCommand = new MvxCommand(
            async () =>
            {
                CurrentCommand = TryCancelOrderCommand;
                if (!CanEditCancelOrder)
                {
                    PublishCommandFinishedMessage(NoError);
                    return;
                }

                var choiceParameters = new DialogParameters
                {
                    Title = Language.GetText("OrderDisplay_CancelConfirm"),
                    PositiveButton = Language.GetText("Dialog_No"),
                    NegativeButton = Language.GetText("Dialog_Yes")
                };

                var button = await _inputService.GetChoiceAsync(choiceParameters);

                // negative -> cancel order
                // positive -> do not cancel order;  cancel operation
                if (button == ButtonType.Positive)
                {
                    PublishCommandFinishedMessage(NoError);
                    return;
                }

                await SafeOperation(Task.Run(async () => await UserService.CancelOrder(Order.Id)), () => IsCancelingOrder, 
                    onSuccess: OnCancelOrderSuccess);
            }));

        /// <summary>
        /// After a cancel, the navigation stack is replaced with the order details screen for the
        /// same order id, so the user cannot go back to the screen for the order as it was before
        /// cancelling.
        /// </summary>
        private OperationResult OnCancelOrderSuccess()
        {
            ClearStackAndShowViewModel(typeof(OrderDetailsViewModel), new OrderDetailsViewModel.NavigationParameters(Order.Id));
            return OperationResult.NoMessage();
        }

        private ICommand _editOrderCommand;
        /// <summary>
        /// On success the navigation stack is cleared and the basket is shown, presumably holding
        /// the order for editing. CurrentCommand is set inside the worker task, so it runs only
        /// once that task starts.
        /// </summary>
        public ICommand EditOrderCommand => _editOrderCommand ?? (_editOrderCommand = new MvxCommand(
            async () =>
            {
                var successCallback = new Func<OperationResult>(() =>
                {
                    ClearStackAndShowViewModel(typeof(BasketViewModel));
                    return OperationResult.NoMessage();
                });

                await SafeOperation(Task.Run(async () =>
                {
                    CurrentCommand = EditOrderCommand;
                    if (!CanEditCancelOrder) return;
                    await BasketService.EditOrder(Order.Id);
                }), () => IsEditingOrder, onSuccess: CanEditCancelOrder ? successCallback : null);
            },
            () => !IsEditingOrder));

        private ICommand _convertToAccountCommand;
        /// <summary>
        /// Reads the Password property and is gated by ValidatePassword before it runs; without Olo
        /// authentication the conversion is skipped and no success callback is passed.
        /// </summary>
        [Obsolete("CreateAccountCommand should be used instead")]
        public ICommand ConvertToAccountCommand => _convertToAccountCommand ?? (_convertToAccountCommand = ValidatedCommand(
            async () =>
            {
                var successCallback = new Func<OperationResult>(() =>
                {
                    RaiseUserLoginPropertiesChanged();
                    RaiseUserLoginOrderPropertiesChanged();
                    return OperationResult.NoMessage();
                });

                await SafeOperation(Task.Run(async () =>
                {
                    if (!SupportsOloAuthentication) return;
                    await UserService.ConvertToAccount(Order.Id, Password);
                }), () => IsCreatingAccount, onSuccess: SupportsOloAuthentication ? successCallback : null);
            },
        ValidatePassword,
        () => !IsCreatingAccount));

        private ICommand _createAccountCommand;
        /// <summary>
        /// Asks for the password in a dialog whose input is checked with IsValidPassword, so the
        /// bound Password property is not used here.
        /// </summary>
        public ICommand CreateAccountCommand => _createAccountCommand ?? (_createAccountCommand = new MvxCommand(async () =>
        {
            CurrentCommand = CreateAccountCommand;

            if (!SupportsOloAuthentication)
            {
                PublishCommandFinishedMessage(NoError);
                return;
            }

            var inputParameters = new InputDialogParameters
            {
                Title = Language.GetText("OrderDisplay_CreateAccount_PasswordPromptTitle"),
                Message = Language.GetText("OrderDisplay_CreateAccount_PasswordPromptMessage"),
                Hint = Language.GetText("OrderDisplay_CreateAccount_PasswordPromptHint"),
                PositiveButton = Language.GetText("Button_Submit"),
                NeutralButton = Language.GetText("Button_Cancel"),
                Type = InputType.Password
            };

            var password = await _inputService.GetStringAsync(inputParameters, input => input.IsValidPassword());
            // An empty or whitespace result ends the command as finished with NoError and no
            // account call.
            if (string.IsNullOrWhiteSpace(password))
            {
                PublishCommandFinishedMessage(NoError);
                return;
            }

            await SafeOperation(Task.Run(async () => { await UserService.ConvertToAccount(Order.Id, password); }),
                () => IsCreatingAccount, onSuccess: OnCreateAccountSuccess);
        }));

        /// <summary>
        /// The login-dependent flags are raised only when Olo authentication is configured, which
        /// the command has already required before converting.
        /// </summary>
        private OperationResult OnCreateAccountSuccess()
        {
            if (SupportsOloAuthentication)
            {
                RaiseUserLoginPropertiesChanged();
                RaiseUserLoginOrderPropertiesChanged();
            }

            return OperationResult.NoMessage();
        }

        private ICommand _saveFavoriteCommand;
        [Obsolete("Use SaveAsFavoriteCommand instead")]
        public ICommand SaveFavoriteCommand => _saveFavoriteCommand ?? (_saveFavoriteCommand = ValidatedCommand(
            async () =>
            {
                Fave favorite = null;

                var successCallback = new Func<OperationResult>(() =>
                {
                    if (favorite == null)
                        return OperationResult.NoMessage();

                    LogEvent("Favorite", GetFriendlySavedFromName(), FavoriteName);
                    return OperationResult.ShowInfo(Language.GetText("OrderDisplay_FavoriteSaved"));
                });

                await SafeOperation(Task.Run(async () =>
                {
                    if (string.IsNullOrWhiteSpace(FavoriteName)) return;
                    favorite = await BasketService.SaveOrderAsFavorite(Order.Id, FavoriteName);
                }), () => IsSavingFavorite, onSuccess: successCallback);
            },
        ValidateSaveFavorite));

        private ICommand _saveAsFavoriteCommand;
        public ICommand SaveAsFavoriteCommand => _saveAsFavoriteCommand ?? (_saveAsFavoriteCommand = new MvxCommand(async () =>
        {
            CurrentCommand = SaveAsFavoriteCommand;
            
            // A user who cannot save favorites sees an error dialog with a single OK button, and
            // the command is still reported as finished with NoError.
            if (!CanSaveAsFavorite)
            {
                var choiceParameters = new DialogParameters
                {
                    Message = Language.GetText("OrderDisplay_SaveFavorite_Error"),
                    PositiveButton = Language.GetText("Button_Ok")
                };

                await _inputService.GetChoiceAsync(choiceParameters);
                PublishCommandFinishedMessage(NoError);
                return;
            }

            var inputParameters = new InputDialogParameters
            {
                Title = Language.GetText("OrderDisplay_FavoritePrompt"),
                Hint = Language.GetText("OrderDisplay_FavoritePromptPlaceholder"),
                PositiveButton = Language.GetText("Button_Submit"),
                NeutralButton = Language.GetText("Button_Cancel")
            };

            // The entered name is stored in the bindable FavoriteName, so the success callback's
            // log event uses the same name that was saved.
            FavoriteName = await _inputService.GetStringAsync(inputParameters, null);

            if (string.IsNullOrWhiteSpace(FavoriteName))
            {
                PublishCommandFinishedMessage(NoError);
                return;
            }

            Fave favorite = null;

            var successCallback = new Func<OperationResult>(() =>
            {
                if (favorite == null) return OperationResult.NoMessage();
                LogEvent("Favorite", GetFriendlySavedFromName(), FavoriteName);
                return OperationResult.ShowInfo(Language.GetText("OrderDisplay_FavoriteSaved"));
            });

            await SafeOperation(Task.Run(async () =>
            {
                favorite = await BasketService.SaveOrderAsFavorite(Order.Id, FavoriteName);
                return favorite;
            }), () => IsSavingFavorite, onSuccess: successCallback);
        }));

        private ICommand _reorderCommand;
        /// <summary>
        /// ValidateReOrder must pass before this runs. CreateBasketFromOrder is handed to
        /// SafeOperation directly rather than through Task.Run. On success the basket is pushed
        /// with ShowViewModel, so, unlike after an edit, the order screen stays on the back stack.
        /// </summary>
        public ICommand ReOrderCommand => _reorderCommand ?? (_reorderCommand = ValidatedCommand<string>(
            async name =>
            {
                var successCallback = new Func<OperationResult>(() =>
                {
                    LogEvent("CreateBasket", "FromOrder");
                    ShowViewModel<BasketViewModel>();
                    return OperationResult.NoMessage();
                });

                await SafeOperation(BasketService.CreateBasketFromOrder(Order.Id), () => IsCreatingOrder, 
                    onSuccess: successCallback);
            },
        ValidateReOrder));

        private ICommand _displayManualFireInfoCommand;
        public ICommand DisplayManualFireInfoCommand => _displayManualFireInfoCommand ?? (_displayManualFireInfoCommand = new MvxCommand(
            async () =>
            {
                CurrentCommand = DisplayManualFireInfoCommand;

                // The title is localized text formatted with the handoff description of the
                // order's delivery mode; nothing is shown unless the manual fire instructions
                // currently apply.
                await DisplayInfoAsync(Language.GetText("ManualFire_About", Order.DeliveryMode.GetFriendlyDescription(Restaurant)),
                    Language.GetText("ManualFire_Tutorial"),
                    () => DisplayManualFireInstructions);
            }));

        private ICommand _displayCustomerHandoffChargeInfoCommand;
        public ICommand DisplayCustomerHandoffChargeInfoCommand => _displayCustomerHandoffChargeInfoCommand ?? (_displayCustomerHandoffChargeInfoCommand = new MvxCommand(
            async () =>
            {
                CurrentCommand = DisplayCustomerHandoffChargeInfoCommand;

                await DisplayInfoAsync(
                    Language.GetText("OrderDisplay_AboutDispatch", Order.DeliveryMode.GetFriendlyDescription(Restaurant)),
                    Language.GetText("Dispatch_DeliveryChargeDescription"),
                    () => ShowCustomerHandoffCharge);
            }));

        /// <summary>
        /// Shows a single-button dialog only when canShowInfo returns true. Both paths publish a
        /// finished message with NoError, so the caller's CurrentCommand is always completed.
        /// </summary>
        private async Task DisplayInfoAsync(string title, string message, Func<bool> canShowInfo)
        {
            if (!canShowInfo())
            {
                PublishCommandFinishedMessage(NoError);
                return;
            }

            var dialogParameters = new DialogParameters
            {
                Title = title,
                Message = message,
                PositiveButton = Language.GetText("Button_Ok")
            };

            await _inputService.GetChoiceAsync(dialogParameters);
            PublishCommandFinishedMessage(NoError);
        }

        /// <summary>
        /// Lets a view report that it dismissed a dialog for a given command; the finished message
        /// carries -1 instead of NoError so that listeners can tell it apart.
        /// </summary>
        public void DialogCanceledFromCommand(ICommand command)
        {
            CurrentCommand = command;
            PublishCommandFinishedMessage(-1);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The event label names the concrete screen, for example StartedFromOrderDetails for a
        /// subclass named OrderDetailsViewModel.
        /// </summary>
        public void LogStoreReviewEvent()
        {
            LogEvent("AppReview", GetFriendlyStartedFromName());
        }

        private string GetFriendlyStartedFromName()
        {
            return $"StartedFrom{GetFriendlyClassName()}";
        }

        private string GetFriendlySavedFromName()
        {
            return $"SavedFrom{GetFriendlyClassName()}";
        }

        /// <summary>
        /// Uses the runtime subclass type. ViewModelBase is removed before ViewModel so that
        /// OrderDisplayViewModelBase becomes OrderDisplay rather than OrderDisplayBase.
        /// </summary>
        private string GetFriendlyClassName()
        {
            var type = GetType().GetTypeInfo();
            return type.Name.Replace("ViewModelBase", string.Empty).Replace("ViewModel", string.Empty);
        }

        /// <summary>
        /// Properties that read only the order's status, delivery mode or arrival status.
        /// </summary>
        private void RaiseOrderPropertiesChanged()
        {
            RaisePropertyChanged(() => CanTrackOrder);
            RaisePropertyChanged(() => CanManualFire);
            RaisePropertyChanged(() => DisplayManualFireInstructions);
            RaisePropertyChanged(() => HasBannerMessage);
            RaisePropertyChanged(() => OrderNeedsOloCheckin);
        }

        /// <summary>
        /// Properties that read both Order and Restaurant, so both setters raise this group.
        /// </summary>
        private void RaiseOrderRestaurantPropertiesChanged()
        {
            RaisePropertyChanged(() => CanLeaveFeedback);
            RaisePropertyChanged(() => DeliveryModeSelectionDeferred);
            RaisePropertyChanged(() => HandoffDescription);
            RaisePropertyChanged(() => VendorThankYouInstruction);
        }

        /// <summary>
        /// Flags that combine login state with the order; the order setter and the account-creation
        /// success path raise them.
        /// </summary>
        private void RaiseUserLoginOrderPropertiesChanged()
        {
            RaisePropertyChanged(() => CanSaveAsFavorite);
            RaisePropertyChanged(() => CanEditCancelOrder);
        }

        private void RaiseUserLoginPropertiesChanged()
        {
            RaisePropertyChanged(() => CanCreateAccount);
        }
        #endregion

        #region Validation Methods

        /// <summary>
        /// Sets CurrentCommand first so that a failure is reported against ConvertToAccountCommand;
        /// a password that fails IsValidPassword gives code 101 with a localized message.
        /// </summary>
        private CommandValidationResult ValidatePassword()
        {
            CurrentCommand = ConvertToAccountCommand;

            if (!Password.IsValidPassword())
                return CommandValidationLocalizedFailure("OrderDisplay_PasswordValidation_Error", PasswordError);

            return CommandValidationResult.Success();
        }

        /// <summary>
        /// Fails with code 102 when the user may not save favorites, meaning a guest or an order
        /// that is not OrderAhead.
        /// </summary>
        private CommandValidationResult ValidateSaveFavorite()
        {
            CurrentCommand = SaveFavoriteCommand;

            if (!CanSaveAsFavorite)
                return CommandValidationLocalizedFailure("OrderDisplay_SaveFavorite_Error", SaveFavoriteError);

            return CommandValidationResult.Success();
        }

        /// <summary>
        /// Fails with code 103 whenever the subclass's CanReOrder is false.
        /// </summary>
        private CommandValidationResult ValidateReOrder()
        {
            CurrentCommand = ReOrderCommand;

            if (!CanReOrder)
                return CommandValidationLocalizedFailure("OrderDisplay_Validation_CannotReorder", ReorderError);

            return CommandValidationResult.Success();
        }

        #endregion

        #region Loading Indicator

        /// <summary>
        /// Maps each busy flag to its loading message. The lambdas cast the view model back to this
        /// type, so these bindings are valid only for instances of it.
        /// </summary>
        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();

            bindings.Add(vm => ((OrderDisplayViewModelBase)vm).IsCreatingAccount,   Language.GetText("OrderDisplay_CreateAccount_Loading"));
            bindings.Add(vm => ((OrderDisplayViewModelBase)vm).IsSavingFavorite,    Language.GetText("OrderDisplay_SaveFavorite_Loading"));
            bindings.Add(vm => ((OrderDisplayViewModelBase)vm).IsManuallyFiringOrder,    Language.GetText("ManualFire_SendingMessage"));
            bindings.Add(vm => ((OrderDisplayViewModelBase)vm).IsCancelingOrder,    Language.GetText("OrderDisplay_CancelOrder_Loading"));
            bindings.Add(vm => ((OrderDisplayViewModelBase)vm).IsEditingOrder,      Language.GetText("OrderDisplay_EditOrder_Loading"));
            bindings.Add(vm => ((OrderDisplayViewModelBase)vm).IsCreatingOrder,     Language.GetText("OrderDisplay_CreateOrder_Loading"));
            bindings.Add(vm => ((OrderDisplayViewModelBase)vm).IsCheckingInOrder,     Language.GetText("Curbside_Checkin_Loading"));

            return bindings;
        }
        #endregion

        #region OloCurbside

        /// <summary>
        /// An OrderPlaced arrival status means the customer has not yet told Olo they arrived. A null
        /// Order gives false.
        /// </summary>
        public bool OrderNeedsOloCheckin => Order?.ArrivalStatus == ArrivalStatus.OrderPlaced;
        /// <summary>
        /// True when any configured authentication provider resolves to the Olo login type; this
        /// gates both account creation commands.
        /// </summary>
        public bool SupportsOloAuthentication => Configuration.AuthenticationProviders.Any(x => x.GetLoginProviderType() == LoginProviderType.Olo);

        #endregion

        #region FlyBuy

        /// <summary>
        /// A signed-in user's identifier is their email address. A guest's is the stored email plus
        /// a fresh GUID, so it differs on every call. The result is a SHA-256 hash cut to its first
        /// 36 characters. A guest without stored details gets an empty string, returned without
        /// hashing.
        /// </summary>
        public string GetUserIdentifierForCurbsideTracking()
        {
            var identifier = string.Empty;

            if (StateManager.IsUserLoggedIn)
            {
                identifier = CurrentUser.EmailAddress;
            }
            else
            {
                if (_guestUserDetails == null) return identifier;
                identifier = _guestUserDetails.EmailAddress + Guid.NewGuid();
            }

            return identifier.CalculateSha256Hash().Left(36);
        }

        public void StoreFlyBuyCustomerToken(string token)
        {
            StateManager.FlyBuyCustomerToken = token;
        }

        /// <summary>
        /// The curbside lookup runs only when SupportsCurbside is true, because &amp;&amp;
        /// short-circuits. For example an Olo order at OrderPlaced with no curbside token gives
        /// true without any lookup.
        /// </summary>
        public async Task UpdatePendingCheckInStatus()
        {
            var isPendingCurbsideCheckIn = SupportsCurbside && await GetPendingCheckInStatusForOrderAsync(Order);
            IsPendingCheckIn = isPendingCurbsideCheckIn || OrderNeedsOloCheckin;
        }

        /// <summary>
        /// Returns early when curbside is supported and location permission is not denied.
        /// Otherwise the order's Olo id is recorded as pending, the pending flag is recomputed, and
        /// the order is saved as the most recent one.
        /// </summary>
        public async Task AddOrderIdPendingCheckIn()
        {   
            if (SupportsCurbside && !await PermissionsService.PermissionDeniedAsync(Permission.Location))
                return;
            
            StateManager.AddOrderIdPendingCheckIn(Order.OloId);
            await UpdatePendingCheckInStatus();
                
            _keyValueStore.UpdateMostRecentOrder(Order, _messenger, !StateManager.IsUserLoggedIn);
        }

        /// <summary>
        /// Mirrors AddOrderIdPendingCheckIn without any permission check: it removes the Olo id,
        /// recomputes the flag and saves the most recent order.
        /// </summary>
        private async Task RemoveOrderIdPendingCheckIn()
        {
            StateManager.RemoveOrderIdPendingCheckIn(Order.OloId);
            await UpdatePendingCheckInStatus();
            
            _keyValueStore.UpdateMostRecentOrder(Order, _messenger, !StateManager.IsUserLoggedIn);
        }

        public async Task HandleCheckInStatus(bool checkInSuccessful)
        {
            // Clears the pending entry before the message is built, so VendorThankYouInstruction
            // no longer returns the check-in prompt once no pending check-in remains.
            await RemoveOrderIdPendingCheckIn();
            
            string title =  checkInSuccessful 
                ? Language.GetText("Curbside_CheckIn_Title_Successful") 
                : Language.GetText("Curbside_CheckIn_Title_Unsuccessful");

            string message = checkInSuccessful
                ? VendorThankYouInstruction
                : Language.GetText("Curbside_CheckIn_Message_Unsuccessful");

            await _inputService.GetChoiceAsync(new DialogParameters
            {
                Title = title,
                Message = message,
                PositiveButton = Language.GetText("DefaultDialogOKText")
            });
            
            // After the dialog closes, the accessibility layer is told the layout changed and then
            // announces whether the thank-you message is now shown.
            _accessibilityManager.LayoutChanged();
            _accessibilityManager.Announcement(ShowThankYou
                    ? Language.GetText("OrderDisplay_ADA_ThankYouMessage_Shown")
                    : Language.GetText("OrderDisplay_ADA_ThankYouMessage_Hidden")
                , 100);

            // The event category follows the configuration rather than the kind of check-in: any
            // order that supports the curbside token is logged under FlyBuy.
            var logCategory = SupportsCurbside ? "FlyBuy" : "OloCurbside";
            var logLabel = checkInSuccessful ? "Successful" : "Not Successful";
            
            LogEvent(logCategory, "CheckIn", logLabel);
        }

        #endregion

        #region Logging

        /// <summary>
        /// Attaches order and vendor identifiers, any of which may be null before Init finishes.
        /// When an exception is passed, errorMessage is not logged; otherwise it is wrapped in a
        /// new Exception.
        /// </summary>
        public void LogCurbsideErrorMessage(string errorMessage, Exception exception = null)
        {
            var logParameters = new Dictionary<string, string>()
            {
                { "Order", Order?.Id },
                { "Order Olo Id", Order?.OloId },
                { "Vendor Id", Restaurant?.Id.ToString() },
                { "Vendor External Reference", Restaurant?.ExternalReference },
            };

            Logger.Error(exception ?? new Exception(errorMessage), logParameters);
        }
        #endregion
    }
}
