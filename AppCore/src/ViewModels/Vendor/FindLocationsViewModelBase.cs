/*
 * Finds restaurants near a typed address, near the zip code of the cached handoff address, or near
 * the device position, then sorts them and exposes a filtered subset for a list or map view. Each
 * search goes through the geocoder or the position, then the search service, then
 * GetSortedBindableRestaurants, and its result is stored through Restaurants. The Restaurants
 * change notification rebuilds FilterOptions, and the FilterOptions notification in turn rebuilds
 * FilteredRestaurants. Init runs one initial search, or waits for the first location update when
 * there is neither a cached address nor a position. Subclasses decide which results to keep,
 * whether a selection is valid, and what follows a valid one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Messaging.Messages;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Location;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore.ViewModels.Vendor
{
	/// <summary>
	/// Subclasses supply HideSearch, SearchByCachedAddress and OnValidRestaurantSelected, and may
	/// override ValidateRestaurantSelection and OnRestaurantsSet.
	/// </summary>
	public abstract class FindLocationsViewModelBase : ViewModelBase
	{
		private readonly ISearchService _searchService;
		private readonly ILocationService _locationService;
		private readonly IGeocoder _geocoder;
		private MvxSubscriptionToken _favoriteLocationToken;
		private bool _isSearchingByAddress;
		private bool _isSearchingByLocation;
		private bool _isSearchingInBackground;
		private IEnumerable<BindableRestaurant> _restaurants;
		private IReadOnlyCollection<BindableRestaurant> _filteredRestaurants;
		private IReadOnlyCollection<FilterOption> _filterOptions;
		private string _address;
		private bool _checkingDeliveryAvailability;
		private ICommand _searchByAddressCommand;
		private ICommand _searchByLocationCommand;
		private ICommand _selectRestaurantCommand;
		/// <summary>
		/// Re-entry guard for OnRestaurantSelected, so a second tap while validation is awaited is
		/// ignored.
		/// </summary>
		private bool _onRestaurantSelectedInProgress;
		private LocationViewType _locationViewType;

		public abstract bool HideSearch { get; }
		/// <summary>
		/// When true, the initial search uses the zip code of the current handoff address instead
		/// of the device position.
		/// </summary>
		public abstract bool SearchByCachedAddress { get; }

		protected FindLocationsViewModelBase(IMvxMessenger messenger, IBasketService basketService, ISearchService searchService, IAppConfiguration configuration, IUserService userService, ILocationService locationService, AppCore.Logging.ILogger logger, AppCore.Logging.IAnalyticsDispatcher analyticsEngine, IGeocoder geocoder) : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
		{
			_searchService = searchService;
			_locationService = locationService;
			_geocoder = geocoder;
			// Keeps favourite flags in the shown list in step with changes made elsewhere; the
			// token is released in OnDispose.
			_favoriteLocationToken = Messenger.Subscribe<FavoriteLocationChangedMessage>(msg => UpdateFavoriteLocation(msg.Restaurant));
			_locationViewType = LocationViewType.List;
			// Listening to its own notifications is what chains Restaurants to FilterOptions to
			// FilteredRestaurants.
			PropertyChanged += OnPropertyChanged;
		}

		public LocationViewType LocationViewType
		{
			get
			{
				return _locationViewType;
			}
			set
			{
				_locationViewType = value;
				// IsListVisible and IsMapVisible derive from this value, so both are raised with
				// it.
				RaisePropertyChanged(() => LocationViewType);
				RaisePropertyChanged(() => IsListVisible);
				RaisePropertyChanged(() => IsMapVisible);
			}

		}

		public bool IsListVisible => LocationViewType == LocationViewType.List;
		public bool IsMapVisible => LocationViewType == LocationViewType.Map;

		/// <summary>
		/// A new command instance is created on each read.
		/// </summary>
		public ICommand SetLocationViewTypeCommand => new MvxCommand<LocationViewType>(locationView => LocationViewType = locationView);
		
		private void UpdateFavoriteLocation(BindableRestaurant restaurant)
		{
			// Items in FilteredRestaurants are the same objects as in Restaurants, so changing the
			// flag here updates both lists; a restaurant not currently shown is skipped.
			var target = FilteredRestaurants?.FirstOrDefault(r => r.Id == restaurant.Id);
			if (target == null) return;
			target.IsFavorite = restaurant.IsFavorite;
			// Raised so bindings redraw the changed flag; OnPropertyChanged does not react to this
			// name, so nothing is rebuilt.
			RaisePropertyChanged(() => FilteredRestaurants);
		}

		public async Task Init()
		{
			// A non-null Restaurants means a search already ran, so returning to the view keeps
			// its results.
			if (Restaurants == null) await SafeOperation(PerformInitialSearch(), errorHandler: InitResultError, onSuccess: InitResultSuccess);
		}

		private async Task PerformInitialSearch()
		{
			if (SearchByCachedAddress)
			{
				await SearchByAddressCache();
			}
			else if(_locationService.CurrentLocation != null)
			{
				await SearchByLocationInBackground();
			}
			else
			{
				// With no position yet, the first location update starts the search instead; the
				// handler stays attached until OnDispose.
				_locationService.CurrentLocationChanged += OnCurrentLocationChanged;
			}
		}

		private void OnCurrentLocationChanged(object sender, EventArgs e)
		{
			// Ignored once results exist, or once the user has started an address search or typed
			// an address, so a late position fix cannot overwrite them.
			if (Restaurants == null && !IsSearchingByAddress && string.IsNullOrWhiteSpace(Address))
			{
				// Fire-and-forget: the event handler does not wait for the search.
				Task.Run(async () =>
				{
					await SearchByLocationInBackground();
				});
			}
		}

		public bool IsSearchingByAddress
		{
			get { return _isSearchingByAddress; }
			set
			{
				_isSearchingByAddress = value;
				RaisePropertyChanged(() => IsSearchingByAddress);
			}
		}

		public bool IsSearchingByLocation
		{
			get { return _isSearchingByLocation; }
			set
			{
				_isSearchingByLocation = value;
				RaisePropertyChanged(() => IsSearchingByLocation);
			}
		}

		public bool IsSearchingInBackground
		{
			get { return _isSearchingInBackground; }
			set
			{
				_isSearchingInBackground = value;
				RaisePropertyChanged(() => IsSearchingInBackground);
			}
		}

		/// <summary>
		/// Background searches are not counted, so the search commands stay enabled while one runs.
		/// </summary>
		public bool IsSearching => IsSearchingByAddress || IsSearchingByLocation;

		public IEnumerable<BindableRestaurant> Restaurants
		{
			get { return _restaurants; }
			set
			{
				// The subclass hook can drop or reorder results; the stored value is its output,
				// not the argument.
				_restaurants = OnRestaurantsSet(value);
				RaisePropertyChanged(() => Restaurants);
			}
		}

		public IReadOnlyCollection<BindableRestaurant> FilteredRestaurants
		{
			get { return _filteredRestaurants; }
			private set
			{
				_filteredRestaurants = value;
				RaisePropertyChanged(() => FilteredRestaurants);
			}
		}

		public IReadOnlyCollection<FilterOption> FilterOptions 
		{ 
			get { return _filterOptions; }
			private set
			{
				_filterOptions = value;
				RaisePropertyChanged(() => FilterOptions);
			}
		}

		/// <summary>
		/// A single option offers nothing to choose, so at least two are needed.
		/// </summary>
		public bool IsFilterable => _filterOptions != null && _filterOptions.Count > 1;
		/// <summary>
		/// Options are built all selected, so the filter counts as active only after the user
		/// deselects one.
		/// </summary>
		public bool IsFilterActive => _filterOptions != null && _filterOptions.Any(option => !option.IsSelected);

		public string Address
		{
			get { return _address; }
			set
			{
				_address = value;
				RaisePropertyChanged(() => Address);
			}
		}

		protected bool CheckingDeliveryAvailability
		{
			get { return _checkingDeliveryAvailability; }
			set
			{
				_checkingDeliveryAvailability = value;
				RaisePropertyChanged(() => CheckingDeliveryAvailability);
			}
		}
	
		/// <summary>
		/// Created once and cached; it can execute only while neither an address nor a location
		/// search is running.
		/// </summary>
		public ICommand SearchByAddressCommand => _searchByAddressCommand ?? (_searchByAddressCommand = new MvxAsyncCommand(async () =>
		{
			CurrentCommand = SearchByAddressCommand;

			// An empty address ends the command with GeneralError and leaves current results untouched.
			if (string.IsNullOrWhiteSpace(Address))
			{
				PublishCommandFinishedMessage(GeneralError);
				return;
			}
			
			// Clears the list first; bindableRestaurants below starts as the value
			// OnRestaurantsSet stored for null and holds the search result once the worker task
			// finishes.
			Restaurants = null;

			var bindableRestaurants = Restaurants;
			Func<OperationResult> successCallback = () =>
			{
				// The setter runs OnRestaurantsSet, so _restaurants may hold fewer items than
				// bindableRestaurants.
				Restaurants = bindableRestaurants;

				// Results were found but the subclass hook removed every one, so the message names
				// the current delivery handoff mode, using its label when set and otherwise its
				// lower-cased friendly description.
				if (!bindableRestaurants.IsNullOrEmpty() && _restaurants.IsNullOrEmpty())
				{
					var deliveryHandoffArea = string.IsNullOrEmpty(StateManager.CurrentHandoffSelection.DeliveryModeLabel) ? StateManager.CurrentHandoffSelection.DeliveryMode.GetFriendlyDescription().ToLowerInvariant() : StateManager.CurrentHandoffSelection.DeliveryModeLabel;
					var message = Language.GetText("FindLocations_Search_WithDeliveryHandoff_NoLocationsFound", deliveryHandoffArea);
					return OperationResult.ShowInfo(message);
				}

				if (Restaurants.IsNullOrEmpty())
				{
					return OperationResult.ShowInfo(Language.GetText("Search_NoLocationsFound"));
				}

				return OperationResult.NoMessage();
			};

			// The search runs on a worker thread and writes into bindableRestaurants;
			// successCallback then stores it and picks the message.
			await SafeOperation(Task.Run(async () =>
			{
				bindableRestaurants = await SearchByAddress(Address);
			}), () => IsSearchingByAddress, false, onSuccess: successCallback);
		}, () => !IsSearching));

		protected async Task SearchByAddressCache()
		{
			IsSearchingByAddress = true;
			try
			{
				// Uses the zip code of the current handoff address, not the Address property.
				Restaurants = await SearchByAddress(StateManager.CurrentHandoffSelection.Address.ZipCode);
			}
			finally
			{
				// Reset in finally so a failed search does not leave the flag set.
				IsSearchingByAddress = false;
			}
		}

		private async Task<IEnumerable<BindableRestaurant>> SearchByAddress(string address)
		{
			MvxCoordinates coords = null;
			try
			{
				// Only the first geocoder match is used; any geocoding failure is swallowed and
				// treated as no match.
				coords = (await _geocoder.GeocodeAddress(address).ConfigureAwait(false)).FirstOrDefault();
			}
			catch (Exception)
			{
			}

			IEnumerable<Restaurant> restaurants;

			// With coordinates the search is by latitude and longitude; otherwise the raw address
			// text is sent to the search service.
			if (coords != null)
				restaurants = await _searchService.GetRestaurantsNear(coords.Latitude, coords.Longitude).ConfigureAwait(false);
			else
				restaurants = await _searchService.GetRestaurantsNear(address).ConfigureAwait(false);

			return await GetSortedBindableRestaurants(restaurants);
		} 

		public ICommand SearchByLocationCommand => _searchByLocationCommand ?? (_searchByLocationCommand = new MvxAsyncCommand(async () =>
		{
			CurrentCommand = SearchByLocationCommand;

			// Without a position fix the command ends with GeneralError and leaves current results
			// untouched.
			if (_locationService.CurrentLocation == null)
			{
				PublishCommandFinishedMessage(GeneralError);
				return;
			}

			Restaurants = null;

			IEnumerable<BindableRestaurant> bindableRestaurants = Restaurants;
			Func<OperationResult> successCallback = () =>
			{
				Restaurants = bindableRestaurants;

				// No message is shown while another search is still running, even if this one
				// returned nothing.
				if (!IsSearching && (Restaurants == null || !Restaurants.Any()))
				{
					return OperationResult.ShowInfo(Language.GetText("Search_NoLocationsFound"));
				}

				return OperationResult.NoMessage();
			};

			await SafeOperation(Task.Run(async () => bindableRestaurants = await SearchByLocationAsync()), () => IsSearchingByLocation, false, onSuccess: successCallback);
		}, () => !IsSearching));
		
		private async Task<IEnumerable<BindableRestaurant>> SearchByLocationAsync()
		{
			// Returns an empty list rather than null when no position is known.
			if (_locationService.CurrentLocation == null) return new List<BindableRestaurant>();

			var coordinates = _locationService.CurrentLocation.Coordinates;
			var restaurants = await _searchService.GetRestaurantsNear(coordinates.Latitude, coordinates.Longitude).ConfigureAwait(false);

			return await GetSortedBindableRestaurants(restaurants);
		}

		private async Task SearchByLocationInBackground()
		{
			await BackgroundSafeOperation(Task.Run(async () =>
			{
				// Runs on a worker thread inside BackgroundSafeOperation, so the flag is set and
				// cleared there.
				IsSearchingInBackground = true;
				IEnumerable<BindableRestaurant> results = await SearchByLocationAsync();
				// An empty result keeps the current list instead of blanking it.
				if (!results.IsNullOrEmpty()) Restaurants = results;

				// Called directly because the shown list is refreshed here even when Restaurants
				// was not set.
				UpdateFilteredRestaurants();
				IsSearchingInBackground = false;
			}));
		}

		private async Task<IEnumerable<BindableRestaurant>> GetSortedBindableRestaurants(IEnumerable<Restaurant> restaurants)
		{
			// Favourites are fetched only for a signed-in user; otherwise nothing is marked
			// favourite. A restaurant counts as a favourite when a FaveLocation has a VendorId
			// equal to its Id.
			var favoriteLocations = CurrentUser != null ? (await UserService.ListFavoriteLocations()).ToList() : new List<FaveLocation>();

			// Online ordering first, then favourites, then nearest: an ordering restaurant 5 km
			// away comes before a non-ordering one 1 km away. The list is built once, so a
			// favourite change made to an item stays when the filter runs again.
			return restaurants
				.Select(restaurant => new BindableRestaurant(restaurant, favoriteLocations.Any(fave => fave.VendorId == restaurant.Id)))
				.OrderByDescending(r => r.SupportsOnlineOrdering)
				.ThenByDescending(r => r.IsFavorite)
				.ThenBy(r => r.Distance)
				.ToList();
		}

		/// <summary>
		/// Cached like the search commands; the command does not await the async lambda, so
		/// OnRestaurantSelected guards against overlapping calls itself.
		/// </summary>
		public ICommand SelectRestaurantCommand => _selectRestaurantCommand ?? (_selectRestaurantCommand = new MvxCommand<BindableRestaurant>(async restaurant => await OnRestaurantSelected(restaurant)));

        public ICommand FilterResultsCommand => new MvxCommand(() =>
		{
			// The filter screen gets the current options, and its returned list replaces
			// FilterOptions, which refilters through OnPropertyChanged.
			var navigationParameters = new LocationFilterViewModel.NavigationParameters(FilterOptions);
			ShowSubViewModel<LocationFilterViewModel, IReadOnlyCollection<FilterOption>>(navigationParameters, filterOptions =>
			{
				FilterOptions = filterOptions;
			});
		});

		protected virtual Task<bool> ValidateRestaurantSelection(BindableRestaurant restaurant)
		{
			// The default accepts every selection.
			return Task.FromResult(true);
		}

		protected abstract void OnValidRestaurantSelected(BindableRestaurant restaurant);

		/// <summary>
		/// Hook for subclasses; the default keeps the list as it is.
		/// </summary>
		protected virtual IEnumerable<BindableRestaurant> OnRestaurantsSet(IEnumerable<BindableRestaurant> restaurants)
		{
			return restaurants;			
		}
		
		private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
		{
			// FilterOptions changes refilter the list; Restaurants changes rebuild the options,
			// which then refilter in turn.
			if(propertyChangedEventArgs.PropertyName == nameof(FilterOptions))
			{
				UpdateFilteredRestaurants();
			}
			else if(propertyChangedEventArgs.PropertyName == nameof(Restaurants))
			{
				UpdateFilterOptions();
			}
		}
		
		private async Task OnRestaurantSelected(BindableRestaurant restaurant)
		{
			// A second call while one is in progress returns without publishing anything.
			if (_onRestaurantSelectedInProgress) return;

			CurrentCommand = SelectRestaurantCommand;
			_onRestaurantSelectedInProgress = true;

			if (await ValidateRestaurantSelection(restaurant))
			{
				OnValidRestaurantSelected(restaurant);                
			}

			// Publishes the item's position in the shown list, which is -1 if the item is not in
			// it, or 0 when no list exists.
			if (FilteredRestaurants != null)
				PublishCommandFinishedMessage(FilteredRestaurants.ToList().IndexOf(restaurant));
			else
				PublishCommandFinishedMessage(0);

			_onRestaurantSelectedInProgress = false;
		}

		private void UpdateFilteredRestaurants()
		{
			// Before any options are built, both lists are null and the full list is shown.
			IEnumerable<string> selectedFilters = FilterOptions?.Where(filterOption => filterOption.IsSelected)
			                                                   .Select(filterOption => filterOption.Name);
			IEnumerable<string> unselectedFilters = FilterOptions?.Where(filterOption => !filterOption.IsSelected)
			                                                     .Select(filterOption => filterOption.Name);

			// No filtering applies when nothing is selected or nothing is deselected. Example:
			// with options A, B and C and C deselected, restaurants matching A or B are kept; with
			// all three deselected the full list shows again.
			if (Restaurants == null || selectedFilters == null || !selectedFilters.Any() || !unselectedFilters.Any())
			{
                FilteredRestaurants = Restaurants?.ToList();
			}
			else
			{
                // A restaurant is kept if it matches any selected option: one of its attributes,
                // the online ordering option when it supports ordering and is available, or the
                // friendly name of one of its delivery modes.
                FilteredRestaurants = Restaurants.Where(restaurant =>
								(restaurant.Attributes != null && restaurant.Attributes.Any(attribute => attribute != null && selectedFilters.Contains(attribute)))
								|| (restaurant.SupportsOnlineOrdering && restaurant.IsAvailable && selectedFilters.Contains(Language.GetText("FindLocations_Filter_OnlineOrdering")))
								|| (restaurant.SupportsOnlineOrdering && restaurant.GetSupportedDeliveryModes() != null && restaurant.GetSupportedDeliveryModes().Select(mode => mode.GetFriendlyDescription(restaurant)).Any(deliveryMode => selectedFilters.Contains(deliveryMode))))?.ToList();
			}
		}

		private void UpdateFilterOptions()
		{
			// A set, so a mode or attribute shared by several restaurants yields one option.
			var filterOptions = new HashSet<string>();
			if (_restaurants != null)
			{
				var deliveryModes = _restaurants.SelectMany(restaurant => restaurant.GetSupportedDeliveryModes()?.Select(mode => mode.GetFriendlyDescription(restaurant)));
				filterOptions.UnionWith(deliveryModes);

				var attributesFromServer = _restaurants.SelectMany(restaurant => restaurant.Attributes ?? new List<string>());
				filterOptions.UnionWith(attributesFromServer);

				if (_restaurants.Any(restaurant => restaurant.SupportsOnlineOrdering && restaurant.IsAvailable))
					filterOptions.Add(Language.GetText("FindLocations_Filter_OnlineOrdering"));
			}

            // Every option starts selected, so a rebuild after a new search clears earlier user
            // choices.
            FilterOptions = filterOptions.Any() ? filterOptions.Select(filterName => new FilterOption(filterName, true)).ToList() : new List<FilterOption>();
        }

        protected override void OnDispose()
		{
			// Detaches the three subscriptions made in the constructor and PerformInitialSearch
			// before base cleanup.
			if (_locationService != null) _locationService.CurrentLocationChanged -= OnCurrentLocationChanged;
			PropertyChanged -= OnPropertyChanged;
			if (_favoriteLocationToken != null)
			{
				Messenger?.Unsubscribe<FavoriteLocationChangedMessage>(_favoriteLocationToken);
				_favoriteLocationToken = null;
			}
			base.OnDispose();
		}
	}
}
