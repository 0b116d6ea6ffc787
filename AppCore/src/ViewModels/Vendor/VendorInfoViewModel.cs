/*
 * Shows a vendor's details, weekly hours and favorite status, and offers actions to open the map,
 * open the menu, phone the vendor and toggle the favorite. Init copies the menu-item flag, then
 * loads the restaurant and its hours, and also the matching favorite location when CurrentUser is
 * set. The commands all read Restaurant, so they depend on Init having loaded it. Toggling the
 * favorite saves or deletes it through the user service, refreshes the accessibility payload, and
 * publishes a FavoriteLocationChangedMessage. The view model listens to its own PropertyChanged so
 * that IsFavorite is re-announced whenever FavoriteLocation changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Accessibility;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Messaging.Messages;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Plugins.PhoneCall;
using MibeRex.Entities;

namespace AppCore.ViewModels.Vendor
{
    public class VendorInfoViewModel : ViewModelBase
    {
        public class NavigationParameters
        {
            public long VendorId { get; set; }
            public bool DisplayShowMenuItem { get; set; }

            public NavigationParameters()
            {
            }
            
            public NavigationParameters(long vendorId, bool displayShowMenuItem = false)
            {
                VendorId = vendorId;
                DisplayShowMenuItem = displayShowMenuItem;
            }
        }

        private readonly ISearchService _searchService;
        
        private readonly IMvxPhoneCallTask _phoneCallTask;
        private readonly IMvxMessenger _messenger;
        
        private ICommand _updateFavoriteLocationCommand;

        private Restaurant _restaurant;
        private FaveLocation _favoriteLocation;
        private IList<RestaurantHoursSummary> _hours;
        private bool _isUpdatingFavoriteLocation;
        private bool _displayShowMenuItem;

        public VendorInfoViewModel(IMvxMessenger messenger,
            IBasketService basketService, 
            ISearchService searchService, 
            IAppConfiguration configuration, 
            IUserService userService,
            IMvxPhoneCallTask phoneCallTask,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine) : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _searchService = searchService;
            
            _phoneCallTask = phoneCallTask;

            _messenger = messenger;

            // Business is the calendar type until something sets SelectedCalendarType.
            _selectedCalendarType = CalendarType.Business;

            // This is needed because IsFavorite is computed from FavoriteLocation and has no
            // setter of its own to raise notifications.
            PropertyChanged += HandlePropertyChanged;
        }

        public Restaurant Restaurant
        {
            get => _restaurant;
            set
            {
                _restaurant = value;
                RaisePropertyChanged(() => Restaurant);
                // CustomerMessage is derived from Restaurant, so it is re-announced together with
                // it.
                RaisePropertyChanged(() => CustomerMessage);
            }
        }

        public FaveLocation FavoriteLocation
        {
            get => _favoriteLocation;
            set
            {
                _favoriteLocation = value;
                RaisePropertyChanged(() => FavoriteLocation);
            }
        }

        public bool IsFavorite => FavoriteLocation != null;

        public AccessibilityPayload FavoritePayload { get; private set; }

        public string CustomerMessage => Restaurant.GetCustomerMessage();

        public IList<RestaurantHoursSummary> Hours
        {
            get => _hours;
            set
            {
                _hours = value;
                RaisePropertyChanged(() => Hours);
            }
        }

        private CalendarType _selectedCalendarType;
        public CalendarType SelectedCalendarType
        {
            get => _selectedCalendarType;
            set
            {
                _selectedCalendarType = value;
                RaisePropertyChanged(() => SelectedCalendarType);
            }
        }

        public bool DisplayShowMenuItem
        {
            get => _displayShowMenuItem;
            set
            {
                _displayShowMenuItem = value;
                RaisePropertyChanged(() => DisplayShowMenuItem);
            }
        }

        public async Task Init(NavigationParameters parameters)
        {
            // The flag is set before the load starts, so it is in place even if loading fails.
            DisplayShowMenuItem = parameters.DisplayShowMenuItem;
            await SafeOperation(Task.Run(async () =>
            {
                CurrentCommand = null;
                
                // The restaurant and its hours are fetched one after the other, not concurrently.
                Restaurant = await _searchService.GetRestaurant(parameters.VendorId);
                Hours = await _searchService.GetWeeklyHours(parameters.VendorId);

                // With no CurrentUser, the favorite stays null. Otherwise the first saved favorite
                // whose VendorId matches is used, and no match also gives null.
                FavoriteLocation = CurrentUser != null ? (await UserService.ListFavoriteLocations()).FirstOrDefault(location => location.VendorId == parameters.VendorId) : null;
            }), errorHandler: InitResultError, onSuccess: InitResultSuccess);
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FavoriteLocation))
            {
                RaisePropertyChanged(() => IsFavorite);
            }
        }

        public ICommand ShowLocationCommand =>
            new MvxCommand(() =>
            {
                // Restaurant is read directly here, so this throws if Init has not loaded it.
                ShowViewModel<VendorLocationViewModel>(new MvxIdParameters<long>(Restaurant.Id));

                LogEvent("Location", "ShowMap", $"Restaurant Id: {Restaurant.Id}, Restaurant Name: {Restaurant.Name}");
            });

        public ICommand ShowMenuCommand =>
            new MvxCommand(() =>
            {
                ShowViewModel<VendorMenuViewModel>(new VendorMenuViewModel.NavigationParameters(Restaurant.Id));
            });
        
        public ICommand CallLocationCommand =>
            new MvxCommand(() =>
            {
                // The telephone number goes through CleanPhoneNumber before dialing, and the
                // restaurant name is passed alongside it.
                _phoneCallTask.MakePhoneCall(Restaurant.Name, Restaurant.Telephone.CleanPhoneNumber());

                LogEvent("Location", "Call", $"Restaurant Id: {Restaurant.Id}, Restaurant Name: {Restaurant.Name}");
            });
        
        public ICommand UpdateFavoriteLocationCommand 
        {
            // The command is cached so its body can assign this same instance to CurrentCommand.
            get => _updateFavoriteLocationCommand ?? (_updateFavoriteLocationCommand = new MvxCommand(async () =>
            {
                Func<OperationResult> successCallback = () =>
                {
                    // This runs after the toggle, so IsFavorite already reflects the new state.
                    // The payload changes only when it exists and holds the other state, e.g.
                    // NotFavorite becomes Favorite after a save.
                    var payloadState = (IsFavorite ? AccessibilityState.Favorite : AccessibilityState.NotFavorite);
                    if (FavoritePayload != null && FavoritePayload.State != payloadState)
                    {
                        FavoritePayload.State = payloadState;
                        FavoritePayload.Initialized = true;
                        RaisePropertyChanged(() => FavoritePayload);
                    }
                    
                    // The message carries the restaurant and whether it is now a favorite.
                    _messenger.Publish(new FavoriteLocationChangedMessage(this, new BindableRestaurant(Restaurant, FavoriteLocation != null)));
                    return OperationResult.NoMessage();
                };

                await SafeOperation(Task.Run(async () => 
                {
                    CurrentCommand = UpdateFavoriteLocationCommand;

                    // A null FavoriteLocation means save. Otherwise the favorite is deleted by its
                    // VendorId and cleared. Either assignment re-raises IsFavorite through
                    // HandlePropertyChanged.
                    if (FavoriteLocation == null)
                    {
                        FavoriteLocation = await UserService.SaveRestaurantAsFavoriteLocation(Restaurant.Id);
                    }
                    else
                    {
                        await UserService.DeleteFavoriteLocation(FavoriteLocation.VendorId);
                        FavoriteLocation = null;
                    }
                }), () => IsUpdatingFavoriteLocation, onSuccess: successCallback);
            }));
        } 

        /// <summary>
        /// The toggle command hands this to SafeOperation as a selector. Its setter notifies views,
        /// and the loading indicator binding below watches it.
        /// </summary>
        public bool IsUpdatingFavoriteLocation
        {
            get => _isUpdatingFavoriteLocation;
            set
            {
                _isUpdatingFavoriteLocation = value;
                RaisePropertyChanged(() => IsUpdatingFavoriteLocation);
            }
        }

        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();
            // This links IsUpdatingFavoriteLocation to a localized loading text. The lambda casts
            // its argument to this type, so it assumes it is evaluated against a
            // VendorInfoViewModel.
            bindings.Add(vm => ((VendorInfoViewModel)vm).IsUpdatingFavoriteLocation, Language.GetText("VendorInfo_Favorite_Loading"));
            return bindings;
        }
    }
}
