/*
 * Drives the final checkout step, from showing the basket's charges and tip to submitting the
 * order. Init loads the vendor for the basket, a description of the wanted time and the stored
 * guest details when no user is signed in, and applies any suggested tip. The computed properties
 * read the current basket and payment options each time, so bound views refresh when
 * RaisePropertyChanged is raised. PlaceOrderCommand turns the user or guest identity and each
 * positive payment option into an order submission, submits it, records the result, closes the
 * basket and clears navigation to the order-placed screen. IsPlacingOrder and IsUpdatingBasket
 * gate the place-order and tip commands and drive the loading indicators. Init has to finish
 * first, since PlaceOrder reads the Restaurant and guest details that Init sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters.Checkout;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Vendor;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Messenger;
using MibeRex;
using MibeRex.Entities;
using MibeRex.Exceptions;
using MibeRex.Responses;

namespace AppCore.ViewModels.Checkout
{
    [BasketRequired]
    public class PlaceOrderViewModel : ViewModelBase
    {
        /// <summary>
        /// Loaded in Init only when no user is signed in. PlaceOrder uses it for the guest
        /// submission and stores it back after a successful order.
        /// </summary>
        private GuestUserDetails _guestUserDetails;
        /// <summary>
        /// Set once in Init from the search service using the basket's vendor id.
        /// HandoffDescription, the info commands and PlaceOrder all read it.
        /// </summary>
        private Restaurant _restaurant;
        private string _timeWantedDescription;
        private bool _deliveryModeSelectionDeferred;
        private bool _isPlacingOrder;
        private bool _isUpdatingBasket;

        private readonly IKeyValueStore _keyValueStore;
        private readonly IMvxJsonConverter _jsonConverter;
        private readonly ISearchService _searchService;
        private readonly IStateManager _stateManager;
        private readonly IDialogInputService _inputService;

        public PlaceOrderViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, IKeyValueStore keyValueStore, IMvxJsonConverter jsonConverter, ISearchService searchService, ILogger logger, IAnalyticsDispatcher analyticsEngine, IStateManager stateManager, IDialogInputService inputService)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _keyValueStore = keyValueStore;
            _jsonConverter = jsonConverter;
            _searchService = searchService;
            _inputService = inputService;
            _stateManager = stateManager;
        }

        public Restaurant Restaurant
        {
            get => _restaurant;
            private set
            {
                _restaurant = value;
                RaisePropertyChanged(() => Restaurant);
            }
        }

        public string TimeWantedDescription
        {
            get => _timeWantedDescription;
            private set
            {
                _timeWantedDescription = value;
                RaisePropertyChanged(() => TimeWantedDescription);
            }
        }

        public bool DeliveryModeSelectionDeferred
        {
            get => _deliveryModeSelectionDeferred;
            private set
            {
                _deliveryModeSelectionDeferred = value;
                RaisePropertyChanged(() => DeliveryModeSelectionDeferred);
            }
        }

        /// <summary>
        /// True only when the basket allows a tip and at least one current payment option is
        /// tippable. HasTip, SuggestedTipExists and ShowSuggestedTip all build on it, so with no
        /// tippable option they are all false even if the basket holds a tip.
        /// </summary>
        public bool TipEnabled => CurrentBasket.AllowsTip &&
                                  _stateManager.CurrentPaymentOptions.GetTippableOptions().Any();

        public bool HasTip => TipEnabled && CurrentBasket.Tip > 0;

        /// <summary>
        /// Each read runs the filter again and builds a new list, so it follows the state manager's
        /// current options. For example, options with totals 10 and 0 give a one-element list.
        /// </summary>
        public IEnumerable<IPaymentOption> PaymentOptions => _stateManager.CurrentPaymentOptions.Where(p => p.Total > 0).ToList();

        public bool CanRemoveCoupon => false;

        public bool DisplayCouponTitle => CurrentBasket.Coupon != null;

        public bool HasCouponDiscount => CurrentBasket.CouponDiscount > 0;

        public bool HasDiscount => CurrentBasket.Discount > 0;

        public decimal Tip => CurrentBasket.Tip;

        /// <summary>
        /// Both command CanExecute predicates read it, and GetLoadingIndicatorBindings binds it to
        /// the placing-order message. It is also named to SafeOperation when an order is placed.
        /// </summary>
        public bool IsPlacingOrder
        {
            get => _isPlacingOrder;
            set
            {
                _isPlacingOrder = value;
                RaisePropertyChanged(() => IsPlacingOrder);
            }
        }

        public bool IsUpdatingBasket
        {
            get => _isUpdatingBasket;
            set
            {
                _isUpdatingBasket = value;
                RaisePropertyChanged(() => IsUpdatingBasket);
            }
        }

        /// <summary>
        /// Gates DisplayDispatchInfoCommand, whose dialog is shown only for a Dispatch basket.
        /// </summary>
        public bool SupportsDispatchDeliveryChargeDescription => CurrentBasket.DeliveryMode == DeliveryMode.Dispatch;

        /// <summary>
        /// Needs both a Dispatch or Delivery mode and a positive charge. For example, a Delivery
        /// basket with a charge of 0 gives false.
        /// </summary>
        public bool SupportsCustomerHandoffCharge => CurrentBasket.DeliveryMode.In(DeliveryMode.Dispatch, DeliveryMode.Delivery) && CurrentBasket.CustomerHandoffCharge > 0;

        /// <summary>
        /// Null until Init has loaded the restaurant, because of the null-conditional call.
        /// </summary>
        public string HandoffDescription => _restaurant?.GetHandoffLabel(CurrentBasket.DeliveryMode);

        /// <summary>
        /// Gates DisplayManualFireInfoCommand, whose dialog is shown only for a ManualFire basket.
        /// </summary>
        public bool SupportsCheckinTutorial => CurrentBasket.TimeMode == TimeMode.ManualFire;

        public bool SuggestedTipExists =>
            TipEnabled && CurrentBasket.SuggestedTipAmount > 0 && CurrentBasket.SuggestedTipPercentage > 0;

        /// <summary>
        /// Needs an exact match between the basket tip and the suggested amount. With a suggested
        /// 3.00 and a tip of 3.00 it is true, but any other amount or a tip cleared to 0 makes it
        /// false.
        /// </summary>
        public bool ShowSuggestedTip => CurrentBasket.Tip == CurrentBasket.SuggestedTipAmount && SuggestedTipExists;

        public async Task Init()
        {
            // Runs the whole load on a worker thread with no busy flag. Any exception, including
            // the missing-options one below, goes to InitResultError instead of InitResultSuccess.
            await SafeOperation(Task.Run(async () =>
            {
                    // A basket with a nonzero total needs at least one payment option. A null
                    // basket also throws, as null != 0 is true, so a zero total is the only case
                    // allowed through with no options.
                    if (_stateManager.CurrentPaymentOptions.IsNullOrEmpty() && _stateManager.CurrentBasket?.Total != 0)
                        throw new Exception($"Attempted to load {nameof(PlaceOrderViewModel)} but no Payment Options were found.");

                    // Must come before the next two lines, because both read Restaurant.
                    Restaurant = await _searchService.GetRestaurant(CurrentBasket.VendorId);
                    TimeWantedDescription = CurrentBasket.GetFriendlyTimeDescription(Language, Restaurant);
                    // True only when the restaurant supports exactly one time mode, which is
                    // ManualFire, the basket is also ManualFire, and the restaurant allows the
                    // handoff choice at that point. A second supported mode makes it false.
                    DeliveryModeSelectionDeferred = Restaurant.SupportedTimeModes.Count == 1 && Restaurant.SupportedTimeModes.Contains(TimeMode.ManualFire) && CurrentBasket.TimeMode == TimeMode.ManualFire && Restaurant.AllowHandoffChoiceAtManualFire;

                    if (!StateManager.IsUserLoggedIn)
                        _guestUserDetails = _keyValueStore.Get<GuestUserDetails>(KeyValuePair.StoreKey.GuestUserDetails);

                    // The tip is set on the basket through the basket service first and then
                    // copied onto a payment option. The notifications that follow make bound views
                    // read the tip properties again.
                    if (SuggestedTipExists)
                    {
                        // auto-select the first tippable option by default
                        await BasketService.SetTip(CurrentBasket.SuggestedTipAmount);

                        // Only the first tippable option receives the tip. If none is tippable,
                        // only the basket tip is set.
                        var firstTippablePaymentOption = PaymentOptions.GetTippableOptions().FirstOrDefault();
                        if (firstTippablePaymentOption != null) firstTippablePaymentOption.Tip = CurrentBasket.SuggestedTipAmount;

                        RaisePropertyChanged(() => ShowSuggestedTip);

                        RaisePropertyChanged(() => PaymentOptions);
                        RaisePropertyChanged(() => Tip);
                        RaisePropertyChanged(() => HasTip);
                    }
            }), null, errorHandler: InitResultError, onSuccess: InitResultSuccess);
        }

        private ICommand _placeOrderCommand;
        public ICommand PlaceOrderCommand
        {
            get
            {
                // Built once and cached, so bindings always get the same command instance.
                return _placeOrderCommand ?? (_placeOrderCommand = new MvxCommand(async () =>
                 {
                     CurrentCommand = PlaceOrderCommand;

                     // Payment-decline errors from the submission are routed to ErrorHandler
                     // below.
                     await SafeOperation(PlaceOrder(), () => IsPlacingOrder, errorHandler: ErrorHandler);
                 }, () => !IsPlacingOrder && !IsUpdatingBasket)); // do not allow multiple attempts to place an order at the same time, or while updating the basket

            }
        }

        private ICommand _displayManualFireInfoCommand;
        public ICommand DisplayManualFireInfoCommand
        {
            get
            {
                return _displayManualFireInfoCommand ?? (_displayManualFireInfoCommand = new MvxCommand(async () =>
                 {
                     CurrentCommand = DisplayManualFireInfoCommand;

                     await DisplayInfoAsync(
                         Language.GetText("ManualFire_About", CurrentBasket.DeliveryMode.GetFriendlyDescription(Restaurant)),
                         Language.GetText("ManualFire_Tutorial"), () => SupportsCheckinTutorial);
                 }));
            }
        }

        private ICommand _displayDispatchInfoCommand;
        public ICommand DisplayDispatchInfoCommand
        {
            get
            {
                return _displayDispatchInfoCommand ?? (_displayDispatchInfoCommand = new MvxCommand(async () =>
                 {
                     CurrentCommand = DisplayDispatchInfoCommand;

                     await DisplayInfoAsync(
                         Language.GetText("PlaceOrder_AboutDispatch", DeliveryMode.Dispatch.GetFriendlyDescription(Restaurant)),
                         Language.GetText("Dispatch_DeliveryChargeDescription"), () => SupportsDispatchDeliveryChargeDescription);
                 }));
            }
        }

        /// <summary>
        /// When canShowInfo is false the dialog is skipped, but the finished message is still
        /// published, so both paths end the command the same way. The dialog offers only an OK
        /// button, and its result is ignored.
        /// </summary>
        private async Task DisplayInfoAsync(string title, string message, Func<bool> canShowInfo)
        {
            if (!canShowInfo())
            {
                PublishCommandFinishedMessage(NoError);
                return;
            }
                
            await _inputService.GetChoiceAsync(new DialogParameters
            {
                Title = title,
                Message = message,
                PositiveButton = Language.GetText("Button_Ok")
            });

            PublishCommandFinishedMessage(NoError);
        }

        private async Task PlaceOrder()
        {
            // Runs after Init, using the Restaurant and the guest details it loaded.
            var builder = BasketService.BuildOrderSubmission();

            if (StateManager.IsUserLoggedIn)
                builder.ForUser(CurrentUser.AuthToken);
            else
                builder.ForGuest(_guestUserDetails.FirstName, _guestUserDetails.LastName, _guestUserDetails.EmailAddress, _guestUserDetails.ContactNumber, null);

            // The basket's contact number is added only when the restaurant requires a phone
            // number.
            if (Restaurant.RequiresPhoneNumber)
                builder.WithContactNumber(CurrentBasket.ContactNumber);

            // Each option with a positive total maps to exactly one builder call, chosen by its
            // runtime type. An unknown type, or an external option while signed out, throws before
            // SubmitAsync, so nothing is submitted.
            foreach (var paymentOption in PaymentOptions.Where(pm => pm.Total > 0)) // do not include 0 amount payment options
            {
                var success = true; // assume we found a valid type by default

                switch (paymentOption)
                {
                    case PayInStoreOption inStore:
                        builder.PayInStore(inStore.Amount, inStore.Tip);
                        break;
                    case PayWithBillingAccountOption billingAccount:
                        builder.PayWithBillingAccount(billingAccount.Account.AccountId, billingAccount.Amount, billingAccount.Tip);
                        break;
                    case PayWithNewGiftCardAccountOption giftCard:
                        builder.PayWithGiftCard(giftCard.Account.CardNumber, giftCard.Account.BillingSchemeId, giftCard.Amount, giftCard.Tip, giftCard.Account.SaveOnFile, giftCard.Account.Pin);
                        break;
                    case PayWithNewCreditCardAccountOption creditCard:
                        builder.PayWithCreditCard(creditCard.Account.CardNumber, creditCard.Account.ExpiryYear, creditCard.Account.ExpiryMonth, creditCard.Account.CVV, creditCard.Account.ZipCode, creditCard.Account.SaveOnFile, creditCard.Amount, creditCard.Tip, creditCard.Account.BillingCountry);
                        break;
                    case PayWithExternalOption external:
                        if (StateManager.IsUserLoggedIn)
                            builder.PayWithLevelUp(CurrentUser?.ExternalAuthenticationProviderToken, paymentOption.Amount, paymentOption.Tip);
                        else
                            success = false; // we aren't logged in, this option should never have been available!
                        break;
                    default:
                        success = false; // we found no match for the type at all!
                        break;
                }

                if (!success)
                    throw new NotImplementedException($"Unable to build submission for type {paymentOption.GetType()}");
            }

            // Failures thrown here reach SafeOperation and then ErrorHandler.
            var orderStatus = await builder.SubmitAsync();

            orderStatus.ProcessRestaurantName(Configuration, o => o.VendorName);

            // Swallows every exception from its action. The order is already submitted at this
            // point, so an analytics or storage failure cannot stop the navigation below.
            Action<Action> failsafe = operation => { try { operation(); } catch { } };
            failsafe(() => AnalyticsEngine.LogTransaction(orderStatus, CurrentBasket, Restaurant));
            failsafe(() => _keyValueStore.UpdateMostRecentOrder(orderStatus, Messenger));
            // For a signed-in user _guestUserDetails is never loaded in Init, so the stored guest
            // details are kept as they are.
            if (_guestUserDetails != null)
                failsafe(() => _keyValueStore.Store(KeyValuePair.StoreKey.GuestUserDetails, _guestUserDetails));

            // The values are read before CloseBasket runs. Each missing basket or custom field
            // yields null, and the wanted time falls back to the current time. The curbside values
            // are looked up by localized field labels.
            var navigationParams = new OrderPlacedViewModel.NavigationParameters(
                orderStatus.Id,
                StateManager.CurrentBasket?.ContactNumber,
                StateManager.CurrentBasket?.CustomFields?.GetBasketCustomFieldValue(Language.GetText("Curbside_CustomField_Make")),
                StateManager.CurrentBasket?.CustomFields?.GetBasketCustomFieldValue(Language.GetText("Curbside_CustomField_Model")),
                StateManager.CurrentBasket?.CustomFields?.GetBasketCustomFieldValue(Language.GetText("Curbside_CustomField_LicensePlate")),
                StateManager.CurrentBasket?.CustomFields?.GetBasketCustomFieldValue(Language.GetText("Curbside_CustomField_Color")),
                StateManager.CurrentBasket?.TimeWanted ?? DateTime.Now);

            // The basket is closed first and the stack is then cleared, so the user cannot
            // navigate back into this checkout.
            BasketService.CloseBasket();
            ClearStackAndShowViewModel(typeof(OrderPlacedViewModel), navigationParams);
        }

        /// <summary>
        /// Returns true when it has handled the exception itself. The five payment codes below
        /// report the error with a callback that shows PaymentOptionsViewModel. Any other API code
        /// or exception type returns false and is left to SafeOperation.
        /// </summary>
        private bool ErrorHandler(Exception exception) // bool asHandled
        {
            switch (exception)
            {
                case MellaniaApiException apiException:

                    switch (apiException.Error.Code)
                    {
                        case ErrorCode.AuthDeclined:
                        case ErrorCode.InvalidAvs:
                        case ErrorCode.PaymentAccountExpired:
                        case ErrorCode.PaymentInsufficientBalance:
                        case ErrorCode.InvalidCvv:
                            ReportError(exception, _ => ShowViewModelBackOrInPlace(typeof(PaymentOptionsViewModel)));
                            return true;

                        default: // unhandled
                            return false;
                    }

                default: // unhandled
                    return false;
            }
        }

        /// <summary>
        /// Creates a new command on every read. It opens the vendor info popup for Restaurant.Id,
        /// which requires Init to have loaded the restaurant.
        /// </summary>
        public ICommand ShowInfoCommand => new MvxCommand(() => this.ShowPopupViewModel<VendorInfoViewModel>(new VendorInfoViewModel.NavigationParameters(Restaurant.Id)));

        private ICommand _setTipCommand;
        public ICommand SetTipCommand
        {
            get
            {
                return _setTipCommand ?? (_setTipCommand = new MvxCommand(async () =>
                 {
                     CurrentCommand = SetTipCommand;

                     if (CurrentBasket.Tip > 0) // zero out the user's tip, no need to show the CheckoutTipViewModel
                     {
                         // Sets the tip on each positive-total option to 0, matching the basket
                         // tip of 0 set below, and then refreshes the tip-related bindings.
                         OperationResult SuccessCallback()
                         {
                             foreach (var paymentOption in PaymentOptions)
                                 paymentOption.Tip = 0;

                             RaisePropertyChanged(() => PaymentOptions);
                             RaisePropertyChanged(() => Tip);
                             RaisePropertyChanged(() => ShowSuggestedTip);
                             RaisePropertyChanged(() => HasTip);

                             return OperationResult.NoMessage();
                         }

                         // IsUpdatingBasket is named as the busy flag, which disables both this
                         // command and PlaceOrderCommand while the tip is being cleared.
                         await SafeOperation(BasketService.SetTip(0), () => IsUpdatingBasket, onSuccess: SuccessCallback);
                     }
                     else // allow the user to select a tip, or clear the auto-selected tip if they change their mind
                     {
                         // When the tip screen returns, its callback refreshes the same tip
                         // bindings and publishes the finished message. The returned payment
                         // option is not read.
                         this.ShowSubViewModel<CheckoutTipViewModel, IPaymentOption>(new CheckoutTipViewModel.NavigationParameters(), payment =>
                         {
                             RaisePropertyChanged(() => PaymentOptions);
                             RaisePropertyChanged(() => Tip);
                             RaisePropertyChanged(() => ShowSuggestedTip);
                             RaisePropertyChanged(() => HasTip);

                             PublishCommandFinishedMessage(NoError);
                         });
                     }
                 }, () => !IsPlacingOrder && !IsUpdatingBasket)); // do not allow multiple attempts to place an order, or modify the basket
            }
        }

        /// <summary>
        /// Each busy flag maps to its own localized loading message. The cast holds because the
        /// bindings are built for this view model.
        /// </summary>
        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();
            bindings.Add(vm => ((PlaceOrderViewModel)vm).IsPlacingOrder, Language.GetText("PlaceOrder_PlacingYourOrder_Loading"));
            bindings.Add(vm => ((PlaceOrderViewModel)vm).IsUpdatingBasket, Language.GetText("PlaceOrder_UpdatingBasket_Loading"));
            return bindings;
        }
    }
}
