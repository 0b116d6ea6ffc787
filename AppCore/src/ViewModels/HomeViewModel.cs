/*
 * The home screen's view model: it builds two order-status menu items, merges them with the
 * configured home items, and finds the restaurant nearest to the device. Refresh methods write a
 * cached order, a pending count, a delivery status and an error flag. The menu-item lambdas read
 * these fields each time they are evaluated, so item text, visibility and navigation follow the
 * latest refresh. Init starts the nearest-restaurant lookup, now or on the first location change,
 * and OnResume re-runs the order refreshes. The commands start or stop location tracking, handle a
 * FlyBuy deep link, fetch FlyBuy orders and open the closest location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.User;
using AppCore.ViewModels.Vendor;
using Humanizer;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;
using Plugin.Permissions.Abstractions;

namespace AppCore.ViewModels
{
    [DoesNotRequireLoading]
    public class HomeViewModel : MenuViewModelBase
    {
        private readonly IKeyValueStore _keyValueStore;
        private readonly IEnumerable<IMenuItem> _allMenuItems;
        private readonly ILocationService _locationService;
        private readonly IPermissionsService _permissionsService;
        private readonly ISearchService _searchService;

        /// <summary>
        /// Size of the first non-empty priority group found by UpdateMostRecentOrder, or 1 or 0 on
        /// the stored-order fallback. The pending item is visible at 1 or more, its title is
        /// pluralized above 1, and exactly 1 opens order details directly.
        /// </summary>
        private int _currentPendingFireCount = 0;

        private DeliveryStatus _recentOrderDeliveryStatus;
        /// <summary>
        /// True when the last delivery-status fetch returned null or no deliveries. The track-order
        /// item then stays visible only while the order is InProgress, instead of until every
        /// delivery ends.
        /// </summary>
        private bool _deliveryStatusError;

        /// <summary>
        /// Filled lazily from the key-value store by GetMostRecentOrder, and overwritten by both
        /// refresh methods. It is the order both menu items show and act on.
        /// </summary>
        private OrderStatus _localCachedStatus; //used to improve performance when accessing the most recent order

        private Restaurant _closestLocation;

        private ICommand _startLocationServiceCommand;

        public HomeViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, IKeyValueStore keyValueStore, ILogger logger, IAnalyticsDispatcher analyticsEngine, ILocationService locationService, ISearchService searchService, IPermissionsService permissionsService)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, keyValueStore)
        {
            _deliveryStatusError = false;
            _locationService = locationService;
            _permissionsService = permissionsService;
            _searchService = searchService;
            _keyValueStore = keyValueStore;

            // Union is deferred, so the merged sequence is rebuilt on each enumeration of
            // AllMenuItems. Entries equal to an earlier one, by default equality, are dropped. The
            // two items below are created once and reused.
            _allMenuItems = new List<IMenuItem>
            {
                new ViewModelCommandMenuItem(
                    getContext: () => GetMostRecentOrder(),
                    getText: () =>
                        Language.GetText("Home_TrackOrder"),
                    getSubtitle: () =>
                        GetMostRecentOrder().VendorName,
                    iconPath: "home_checkin.png",
                    isVisible: () =>
                    {
                        // Shown only for delivery-mode orders. If the status fetch failed, it is
                        // shown only while the order is InProgress. Otherwise it is shown until
                        // every delivery is Delivered or Canceled.
                        var recentOrder = GetMostRecentOrder();
                        if (recentOrder == null || recentOrder.DeliveryMode != DeliveryMode.Delivery)
                            return false;
                        if (_deliveryStatusError)
                            return recentOrder.Status == OrderState.InProgress;
                        return !AreAllDeliveredOrCanceled;
                    },
                    command: new MvxCommand(() =>
                    {
                        var order = GetMostRecentOrder();
                        if (order == null)
                            return;

                        ShowViewModel<DispatchSummaryViewModel>(new DispatchSummaryViewModel.NavigationParameters(order.Id));
                    })),
                new ViewModelCommandMenuItem(
                    getContext: () => GetMostRecentOrder(),
                    getText: () =>
                    {
                        var itemName = Language.GetText("Home_PendingOrder");
                        // With a count of 3, the localized title goes through Humanizer's
                        // Pluralize; a count of 1 keeps the singular text.
                        if (_currentPendingFireCount > 1)
                            itemName = itemName.Pluralize();

                        return itemName;
                    },
                    getSubtitle: () =>
                    {
                        var order = GetMostRecentOrder();
                        var description = order.VendorName;
                        // "h:mm tt" gives 12-hour time with the culture's AM/PM designator, so a
                        // 17:07 order adds " - 5:07 PM" to the vendor name.
                        if (order.TimePlaced.HasValue)
                            description += " - " + order.TimePlaced.Value.ToString("h:mm tt");

                        return description;
                    },
                    iconPath: "home_checkin.png",
                    isVisible: () =>
                    {
                        var recentOrder = GetMostRecentOrder();
                        if (recentOrder == null)
                            return false;

                        return _currentPendingFireCount >= 1;
                    },
                    command: new MvxCommand(() =>
                    {
                        var order = GetMostRecentOrder();
                        if (order == null)
                            return;

                        // The cached order is the first of the group that set the count, so its
                        // status selects the list filter. PendingManualFire opens the manual-fire
                        // list; any other status opens in-progress orders filtered by pending
                        // check-in.
                        if (_currentPendingFireCount == 1)
                        {
                            ShowViewModel<OrderDetailsViewModel>(new OrderDetailsViewModel.NavigationParameters(order.Id));
                            return;
                        }

                        if (order.Status == OrderState.PendingManualFire)
                            ShowViewModel<RecentOrdersViewModel>(new RecentOrdersViewModel.NavigationParameters(shouldFilter: true, filterState: OrderState.PendingManualFire));
                        else
                            ShowViewModel<RecentOrdersViewModel>(new RecentOrdersViewModel.NavigationParameters(shouldFilter: true, filterState: OrderState.InProgress, filterByPendingCheckIn: true));
                    })),
            }.Union(configuration.HomeMenuItems);
        }

        /// <summary>
        /// False when no location service was supplied.
        /// </summary>
        public bool LocationTracksInBackground => _locationService != null && _locationService.TracksInBackground;

        public void Init()
        {
            ClosestLocation = null;

            // The lookup is started without awaiting, and Init returns at once. Without a known
            // location, the first location change starts it instead.
            if (_locationService.CurrentLocation != null)
            {
                UpdateClosestLocation();
                return;
            }

            _locationService.CurrentLocationChanged += OnCurrentLocationChanged;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Neither refresh is awaited, so OnResume returns before either finishes. Both can
            // write _localCachedStatus.
            UpdateDeliveryStatus();
            UpdateMostRecentOrder();
        }

        protected override void OnDispose()
        {
            // Detaches the handler so a later location change cannot start a lookup on a disposed
            // view model.
            if (_locationService != null)
                _locationService.CurrentLocationChanged -= OnCurrentLocationChanged;

            base.OnDispose();
        }

        private void OnCurrentLocationChanged(object sender, EventArgs e)
        {
            UpdateClosestLocation();
        }

        private bool AreAllDeliveredOrCanceled
        {
            get
            {
                // Also true when no status was fetched or it has no delivery list. For example,
                // deliveries [Delivered, Canceled] give true; any delivery in another state gives
                // false.
                return _recentOrderDeliveryStatus == null || _recentOrderDeliveryStatus.Deliveries == null || _recentOrderDeliveryStatus.Deliveries.All(delivery => delivery.Status.In(DeliveryState.Canceled, DeliveryState.Delivered));
            }
        }

        protected override async Task UpdateMostRecentOrder()
        {
            // Groups are checked in priority order and only the first non-empty group counts:
            // orders ready for curbside check-in, then orders pending manual fire, then (FlyBuy only,
            // with location permission denied) in-progress orders still pending check-in. With 2 ready to
            // check in and 3 pending manual fire, the count is 2 and the pending item shows the first ready
            // order.
            await SafeOperation(Task.Run(async () =>
            {
                var recentOrders = await UserService.ListRecentOrders();
                if (recentOrders != null)
                {
                    OrderStatus mostRecentOrder = null;
                    // Reset on every successful fetch, so a group that has emptied since the last
                    // refresh no longer counts.
                    _currentPendingFireCount = 0;
                    // These are deferred queries. IsNullOrEmpty, Count and FirstOrDefault each
                    // enumerate recentOrders again.
                    var recentOrdersPendingOloCurbsideCheckin = recentOrders.Where(x => x.ArrivalStatus == ArrivalStatus.OrderPlaced);
                    var recentOrdersPendingManualFire = recentOrders.Where(x => x.Status == OrderState.PendingManualFire);

                    if (!recentOrdersPendingOloCurbsideCheckin.IsNullOrEmpty())
                    {
                        _currentPendingFireCount = recentOrdersPendingOloCurbsideCheckin.Count();
                        mostRecentOrder = recentOrdersPendingOloCurbsideCheckin.FirstOrDefault();
                    }
                    else if (!recentOrdersPendingManualFire.IsNullOrEmpty())
                    {
                        _currentPendingFireCount = recentOrdersPendingManualFire.Count();
                        mostRecentOrder = recentOrdersPendingManualFire.FirstOrDefault();
                    }
                    else
                    {
                        // The permission check runs only when both earlier groups are empty and
                        // the provider is FlyBuy. A granted permission leaves the count at 0.
                        var isPermissionDenied = Configuration.CurbsideTrackingProvider == CurbsideTrackingProvider.FlyBuy && await PermissionsService.PermissionDeniedAsync(Permission.Location);
                        if (isPermissionDenied)
                        {
                            // An order counts here only when all three hold: its OloId is listed
                            // as pending check-in, its status is InProgress, and its handoff mode
                            // is configured for curbside.
                            var recentOrdersPendingCheckIn = recentOrders.Where(order => StateManager.OrderIdsPendingCheckIn.Contains(order.OloId) && order.Status == OrderState.InProgress && Configuration.CurbsideSupportedHandoffModes.Contains(order.DeliveryMode));
                            if (!recentOrdersPendingCheckIn.IsNullOrEmpty())
                            {
                                _currentPendingFireCount = recentOrdersPendingCheckIn.Count();
                                mostRecentOrder = recentOrdersPendingCheckIn.FirstOrDefault();
                            }
                        }
                    }

                    // With no priority group, the first order in the returned list is cached. That
                    // order is null if the list is empty.
                    if (mostRecentOrder == null)
                    {
                        mostRecentOrder = recentOrders.FirstOrDefault();
                    }

                    // The finally block updates the cache even if the store update throws. The
                    // exception still reaches SafeOperation.
                    try
                    {
                        _keyValueStore.UpdateMostRecentOrder(mostRecentOrder, Messenger, updateMostRecentOrder: false);
                    }
                    finally
                    {
                        _localCachedStatus = mostRecentOrder;
                    }
                }
                else
                {
                    // Used when the order list could not be fetched. Only the stored order is
                    // known, so the count is at most 1. If the order does not qualify, the cached
                    // order is left unchanged.
                    var recentOrder = _keyValueStore.GetMostRecentOrder();
                    if (recentOrder != null && ((recentOrder.Status == OrderState.PendingManualFire || recentOrder.ArrivalStatus == ArrivalStatus.OrderPlaced) || (Configuration.CurbsideTrackingProvider == CurbsideTrackingProvider.FlyBuy && recentOrder.Status == OrderState.InProgress && await GetPendingCheckInStatusForOrderAsync(recentOrder))))
                    {
                        _currentPendingFireCount = 1;
                        _localCachedStatus = recentOrder;
                    }
                    else
                    {
                        _currentPendingFireCount = 0;
                    }
                }
            }), null, false);
        }

        private async Task UpdateClosestLocation()
        {
            // Removed before the lookup, so only the first location change after Init triggers a
            // search.
            _locationService.CurrentLocationChanged -= OnCurrentLocationChanged;

            await SafeOperation(Task.Run(async () =>
            {
                var latitude = _locationService.CurrentLocation.Coordinates.Latitude;
                var longitude = _locationService.CurrentLocation.Coordinates.Longitude;

                var restaurants = await _searchService.GetRestaurantsNear(latitude, longitude);

                if (restaurants == null || !restaurants.Any())
                    ClosestLocation = null;
                else
                    ClosestLocation = restaurants.OrderBy(restaurant => restaurant.Distance).First();
            }), null, true);
        }

        private async Task UpdateDeliveryStatus()
        {
            // Cleared first, so a status from an earlier order does not survive when the stored
            // order is missing or not a delivery.
            _recentOrderDeliveryStatus = null;
            _deliveryStatusError = false;
            var recentOrder = _keyValueStore.GetMostRecentOrder();
            if (recentOrder == null || recentOrder.DeliveryMode != DeliveryMode.Delivery)
                return;

            _recentOrderDeliveryStatus = await UserService.GetDeliveryStatus(recentOrder.Id);

            // A null status or no deliveries counts as an error. The stored order is then
            // refetched so the track-order predicate can fall back on a current InProgress
            // status.
            _deliveryStatusError = _recentOrderDeliveryStatus == null || _recentOrderDeliveryStatus.Deliveries.IsNullOrEmpty();

            if (_deliveryStatusError)
            {
                // The error branch refreshes the cached and stored order. Only the success branch
                // calls UpdateVisibleMenuItems.
                _localCachedStatus = await UserService.GetOrder(recentOrder.Id);
                _keyValueStore.UpdateMostRecentOrder(_localCachedStatus, Messenger, updateMostRecentOrder: false);
            }
            else
                UpdateVisibleMenuItems(updateMostRecentOrders: false);
        }

        public Restaurant ClosestLocation
        {
            get
            {
                return _closestLocation;
            }
            private set
            {
                _closestLocation = value;
                // Raises a change notification so bound views update when the lookup finishes or
                // Init clears the value.
                RaisePropertyChanged(() => ClosestLocation);
            }
        }

        public ICommand StartLocationServiceCommand
        {
            get
            {
                // Created on first access and then reused, so later reads return the same command
                // instance.
                return _startLocationServiceCommand ?? (_startLocationServiceCommand = new MvxAsyncCommand<bool>(
                    async checkCurrentPermission =>
                    {
                        // With true, the command starts tracking only if permission is already
                        // granted and tracking is not running. It never prompts and publishes no
                        // finished message.
                        if (checkCurrentPermission)
                        {
                            if (await _permissionsService.PermissionGrantedAsync(Permission.Location) && !_locationService.LocationServiceStarted)
                            {
                                LogEvent("PermissionService-Location", "PermissionGranted", "HomeView");
                                await _locationService.Start();
                            }
                            return;
                        }

                        // With false, the command requests permission and starts tracking if
                        // granted. It then publishes the finished message whatever the outcome.
                        if (await _permissionsService.RequestPermissionAsync(Permission.Location))
                        {
                            LogEvent("PermissionService-Location", "PermissionGranted", "HomeView");
                            await _locationService.Start();
                        }

                        // Set before publishing, so the finished message is tied to this command.
                        CurrentCommand = StartLocationServiceCommand;
                        PublishCommandFinishedMessage(NoError);
                    }));
            }
        }

        public IMvxCommand HandleDeepLinkCommand
        {
            get
            {
                // A new command is built on each read. The stored link is read when the command
                // runs, not when the property is read.
                return new MvxCommand(async () =>
                {
                    var url = StateManager.DeepLinkUrl;
                    if (string.IsNullOrEmpty(url))
                        return;
                    // A stored link that is not an absolute URI is ignored.
                    if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                        return;
                    // The lowercased host must equal Configuration.AppLinks exactly, and the
                    // provider must be FlyBuy; any other link does nothing.
                    var uriHost = uri.Host.ToLowerInvariant();

                    if (Configuration.AppLinks == uriHost &&
                        Configuration.CurbsideTrackingProvider == CurbsideTrackingProvider.FlyBuy)
                    {
                        await ProcessFlyBuyRedemptionCodeAsync(uri);
                    }
                });
            }
        }
        public IMvxCommand FlyBuyOrdersFetchCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    // Without a stored FlyBuy customer token, nothing is fetched.
                    if (!string.IsNullOrEmpty(StateManager.FlyBuyCustomerToken))
                        await FlyBuyService.FetchOrdersAsync(StateManager.FlyBuyCustomerToken);
                });
            }
        }

        public IMvxCommand StopLocationServiceCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Does nothing when no location service was supplied.
                    _locationService?.Stop();
                });
            }
        }

        public ICommand ShowClosestLocationCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (ClosestLocation == null)
                        return;

                    // The basket is closed before every one of the three navigations below.
                    BasketService.CloseBasket();

                    // Online ordering takes priority, then the national menu. Otherwise an info
                    // popup opens, with its show-menu entry hidden.
                    if (ClosestLocation.SupportsOnlineOrdering)
                    {
                        ShowViewModel<OrderSetupViewModel>(OrderSetupViewModel.NavigationParameters.CreateOrderSetup(OrderMode.OrderAhead, ClosestLocation.Id));
                    }
                    else if (ClosestLocation.SupportsNationalMenu)
                    {
                        ShowViewModel<VendorMenuViewModel>(new VendorMenuViewModel.NavigationParameters(ClosestLocation.Id));
                    }
                    else
                    {
                        ShowPopupViewModel<VendorInfoViewModel>(new VendorInfoViewModel.NavigationParameters(ClosestLocation.Id, displayShowMenuItem: false));
                    }
                });
            }
        }

        protected override IEnumerable<IMenuItem> AllMenuItems
        {
            get
            {
                return _allMenuItems;
            }
        }

        /// <summary>
        /// A read-through cache over the key-value store. When the stored order is null, the cache
        /// stays null and the store is read again on the next call.
        /// </summary>
        private OrderStatus GetMostRecentOrder()
        {
            if (_localCachedStatus != null)
                return _localCachedStatus;

            return _localCachedStatus = _keyValueStore.GetMostRecentOrder();
        }
    }
}
