/*
 * Lets the user choose a restaurant from search results and then opens a menu, a vendor info
 * popup, an external product scan screen or an offers list, depending on how the screen was
 * opened. Init stores the destination, order mode and menu flag that OnValidRestaurantSelected
 * later branches on. The overrides share StateManager.CurrentHandoffSelection, reading its
 * delivery mode, time mode, address and wanted time to filter results, hide search and validate a
 * choice. Validation checks delivery coverage, mode support or time availability, and shows a
 * dialog before rejecting. FilterOption is a bindable name with a selected flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MibeRex.Entities;
using MvvmCross.Plugins.Messenger;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.ViewModels;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.User;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.Extensions;

namespace AppCore.ViewModels.Vendor
{
    /// <summary>
    /// A named option whose IsSelected setter raises a change notification on every assignment,
    /// even when the value does not change.
    /// </summary>
    public class FilterOption : MvxNotifyPropertyChanged
    {
        private bool _isSelected;

        public FilterOption(string name, bool selected)
        {
            Name = name;
            IsSelected = selected;
        }

        /// <summary>
        /// Same as passing false to the other constructor; both set the flag through the property,
        /// so a notification is raised during construction.
        /// </summary>
        public FilterOption(string name)
        {
            Name = name;
            IsSelected = false;
        }

        /// <summary>
        /// Flips the flag through the property, so each toggle notifies bindings.
        /// </summary>
        public void ToggleSelected()
        {
            IsSelected = !IsSelected;
        }

        public string Name { get; private set; }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }
    }

    public class FindLocationsViewModel : FindLocationsViewModelBase
    {
        /// <summary>
        /// Picks the branch OnValidRestaurantSelected takes once a restaurant is accepted.
        /// </summary>
        public enum SelectedDestination
        {
            Menu,
            Offers
        }

        public class NavigationParameters
        {
            public OrderMode OrderMode { get; set; }
            public bool FiredFromLocationsMenu { get; set; }
            public SelectedDestination Destination { get; set; }

            public static NavigationParameters CreateMenuNavigation(OrderMode mode, bool firedFromLocationsMenu = false)
            {
                return new NavigationParameters
                {
                    OrderMode = mode,
                    FiredFromLocationsMenu = firedFromLocationsMenu,
                    Destination = SelectedDestination.Menu
                };
            }

            /// <summary>
            /// Leaves OrderMode at its default and FiredFromLocationsMenu false; Init ignores both
            /// when the destination is Offers.
            /// </summary>
            public static NavigationParameters CreateOffersNavigation()
            {
                return new NavigationParameters
                {
                    Destination = SelectedDestination.Offers
                };
            }
        }

        private readonly ISearchService _searchService;
        private bool _firedFromLocationsMenu;
        private SelectedDestination _destination;
        /// <summary>
        /// Stays OrderAhead unless Init receives Menu navigation parameters.
        /// </summary>
        private OrderMode _orderMode = OrderMode.OrderAhead;

        public FindLocationsViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            ISearchService searchService,
            IAppConfiguration configuration,
            IUserService userService,
            ILocationService locationService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IGeocoder geocoder) : base(messenger, basketService, searchService, configuration, userService, locationService, logger, analyticsEngine, geocoder)
        {
            _searchService = searchService;
        }

        /// <summary>
        /// Search is hidden while the current delivery mode is a multi-delivery mode;
        /// SearchByCachedAddress follows the same value.
        /// </summary>
        public override bool HideSearch
        {
            get { return StateManager.CurrentHandoffSelection.DeliveryMode.InMultiDelivery(); }
        }

        public override bool SearchByCachedAddress => HideSearch;

        /// <summary>
        /// Parameters are dereferenced without a check, so they must not be null.
        /// </summary>
        public void Init(NavigationParameters parameters)
        {
            _destination = parameters.Destination;

            if (_destination == SelectedDestination.Menu)
            {
                _orderMode = parameters.OrderMode;
                _firedFromLocationsMenu = parameters.FiredFromLocationsMenu;
            }
        }
        
        /// <summary>
        /// With a multi-delivery mode and a null or empty restaurant list, shows an info message
        /// naming the mode in lower case and calls FinishedLoading(false) when it closes; otherwise
        /// the base result is used.
        /// </summary>
        protected override OperationResult InitResultSuccess()
        {
            if (StateManager.CurrentHandoffSelection.DeliveryMode.InMultiDelivery() && (Restaurants == null || !Restaurants.Any()))
            {
                var mode = StateManager.CurrentHandoffSelection.DeliveryMode.GetFriendlyDescription().ToLowerInvariant();
                var message = Language.GetText("FindLocations_Search_WithDeliveryHandoff_NoLocationsFound", mode);
                return OperationResult.ShowInfo(message, () => FinishedLoading(false));
            }

            return base.InitResultSuccess();
        }

        protected override IEnumerable<BindableRestaurant> OnRestaurantsSet(IEnumerable<BindableRestaurant> restaurants)
        {
            // Where is deferred, so the handoff selection is read when the result is enumerated,
            // not when this method returns; a null input yields null and null entries are dropped.
            return restaurants?.Where(restaurant => { 
                if (restaurant == null)
                    return false;
                // A restaurant is kept only if it supports both the current delivery mode and the
                // current time mode.
                return  restaurant.Supports(StateManager.CurrentHandoffSelection.DeliveryMode) && restaurant.Supports(StateManager.CurrentHandoffSelection.TimeMode); 
            });
        }
        
        protected override void OnValidRestaurantSelected(BindableRestaurant restaurant)
        {
            if (restaurant == null)
                return;

            // A missing basket gives null here, which also differs from the restaurant id, so the
            // basket is closed then as well.
            if(restaurant.Id != CurrentBasket?.VendorId)
                BasketService.CloseBasket();

            if (_destination == SelectedDestination.Menu)
            {
                // Restaurants without online ordering or a national menu fall through to the info
                // popup below.
                if (restaurant.SupportsOnlineOrdering || restaurant.SupportsNationalMenu)
                {
                    // Coming from the locations menu always opens the info popup, whatever the
                    // order mode.
                    if (_firedFromLocationsMenu)
                        ShowPopupViewModel<VendorInfoViewModel>(new VendorInfoViewModel.NavigationParameters(restaurant.Id, _firedFromLocationsMenu));
                    else
                    {
                        // Only OrderMode.OrderAhead opens the regular menu. Any other order mode goes to
                        // the external product scan screen instead.
                        if (_orderMode == OrderMode.OrderAhead)
                            ShowViewModel<VendorMenuViewModel>(new VendorMenuViewModel.NavigationParameters(restaurant.Id));
                        else
                            ShowViewModel<ScanExternalProductViewModel>(new ScanExternalProductViewModel.NavigationParameters(restaurant.Id));
                    }
                }
                else
                {
                    ShowPopupViewModel<VendorInfoViewModel>(new VendorInfoViewModel.NavigationParameters(restaurant.Id, _firedFromLocationsMenu));
                }
            }
            else
            {
                // The offers route ignores the ordering support flags checked above.
                ShowViewModel<OffersListViewModel>(new OffersListViewModel.NavigationParameters(restaurant.Id));
            }
        }

        /// <summary>
        /// Only the first matching branch runs: multi-delivery coverage, then mode support, then
        /// availability at a non-ASAP time; an ASAP time with a supported mode passes straight
        /// through.
        /// </summary>
        protected override async Task<bool> ValidateRestaurantSelection(BindableRestaurant restaurant)
        {
            DeliveryAvailability availability = null;
            var errorMessage = string.Empty;
            var handoffSelections = StateManager.CurrentHandoffSelection;
            var timeMode = handoffSelections.TimeMode;
            var currentMode = handoffSelections.DeliveryMode;
            var modeDescription = currentMode.GetFriendlyDescription(restaurant);

            if (currentMode.InMultiDelivery())
            {
                // The coverage check runs through SafeOperation with suppressUserError true, so a
                // failed call shows no error of its own. In that case availability stays null,
                // errorMessage stays empty and the selection is accepted.
                await SafeOperation(Task.Run(async () =>
                {
                    // Only the first multi-delivery mode the restaurant supports is checked; if it
                    // has none, no coverage call is made and availability stays null.
                    var supportedModes = restaurant.GetSupportedDeliveryModes().Where(m => m.InMultiDelivery()).ToList();
                    if(!supportedModes.IsNullOrEmpty())
                        availability = await _searchService.CheckDeliveryCoverage(restaurant.Id, handoffSelections.Address, supportedModes.First(), handoffSelections.TimeMode, handoffSelections.TimeWanted);
                }), () => CheckingDeliveryAvailability, suppressUserError: true, onSuccess: () => {
                    
                    if(availability != null && !availability.CanDeliver)
                        errorMessage = availability.Message + Language.GetText("FindLocations_Delivery_ChangeSelection");
                    
                    return OperationResult.NoMessage();
                });
            }
            else if(!restaurant.Supports(currentMode))
            {
                errorMessage = Language.GetText("FindLocations_DeliveryModeNotSupported", restaurant.Name, modeDescription);
            }
            else if (timeMode != TimeMode.ASAP)
            {
                // The wanted time is used only when the time mode is not the default and a time is
                // present; for example, a scheduled mode with no TimeWanted checks against
                // DateTime.Now.
                var timeToCheck = timeMode != default(TimeMode) && handoffSelections.TimeWanted != null ? handoffSelections.TimeWanted.Value : DateTime.Now;
                var isAvailableAtTime = await _searchService.IsAvailable(restaurant.Id, currentMode, timeToCheck);
                
                if(!isAvailableAtTime)
                    errorMessage = Language.GetText("FindLocations_DeliveryModeNotSupportedAtTime", restaurant.Name, modeDescription);
            }

            // Any non-empty message rejects the choice, after the dialog is shown and awaited.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                var infoParameters = new DialogParameters()
                {
                    Title = Language.GetText("FindLocations_DeliveryModeNotSupportedTitle", modeDescription),
                    Message = errorMessage,
                    PositiveButton = Language.GetText("Button_Ok")
                };

                await InputService.GetChoiceAsync(infoParameters);

                return false;
            }

            return true;
        }

        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            // Maps each busy flag to the text shown while it is set; the casts assume the bound
            // view model is a FindLocationsViewModel.
            var bindings = new LoadingIndicatorBindings();

            bindings.Add(vm => ((FindLocationsViewModel)vm).CheckingDeliveryAvailability, Language.GetText("FindLocationsView_CheckingDeliveryAvailability"));
            bindings.Add(vm => ((FindLocationsViewModel)vm).IsSearchingByAddress, Language.GetText("FindLocations_Loading_SearchByAddress"));
            bindings.Add(vm => ((FindLocationsViewModel)vm).IsSearchingByLocation, Language.GetText("FindLocations_Loading_SearchByLocation"));

            return bindings;
        }
    }
}
