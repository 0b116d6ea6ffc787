/*
 * Holds the app's session state in one place. The signed-in user and restaurant are written to the
 * key-value store on every change, while basket, handoff, payment options and caches are held only
 * in memory here. Each change to user, basket or restaurant publishes a message on the messenger
 * after the field is updated. Clearing the user cascades: the basket is set to null, which in turn
 * clears payment options. Pending check-in order ids and the banner view count are read from and
 * written back to the store on each access.
 */
using System;
using MvvmCross.Plugins.Messenger;
using AppCore.Data.Repositories;
using AppCore.Data.Entities;
using AppCore.Messaging.Messages;
using System.Collections.Generic;
using MibeRex.Entities;
using AppCore.ViewModels.Adapters.Checkout;

namespace AppCore.Services
{
    /// <summary>
    /// Primary class for managing the state of the app. This model should not be accessed from the UI.
    /// </summary>
    public class StateManager : IStateManager
    {
        #region Constants

        private const int MaxContactlessDeliveryBannerViews = 10;

        #endregion

        #region Private Members

        private readonly IMvxMessenger _messenger;
        private readonly IKeyValueStore _keyValueStore;
        private Data.Entities.User _currentUser;
        private Basket _currentBasket;
        private Restaurant _currentRestaurant;
        private List<string> _defaultCountries = new List<string> { "CA", "US" };
        #endregion

        #region Constructor

        public StateManager(IMvxMessenger messenger,
            IKeyValueStore keyValueStore)
        {
            _messenger = messenger;
            _keyValueStore = keyValueStore;
            // Only the user is restored from the store here; the other state starts empty apart
            // from a fresh HandoffDetails.
            _currentUser = _keyValueStore.Get<Data.Entities.User>(KeyValuePair.StoreKey.CurrentUser);
            CurrentHandoffSelection = new HandoffDetails();
        }

        #endregion

        #region IStateManager members

        public Data.Entities.User CurrentUser
        {
            get
            {
                return _currentUser;
            }
            set
            {
                if (_currentUser == value) return;

                // The store is changed and the field set before publishing, so a subscriber
                // reading CurrentUser already sees the new value.
                if (value == null)
                    _keyValueStore.Remove(KeyValuePair.StoreKey.CurrentUser);
                else
                    _keyValueStore.Store(KeyValuePair.StoreKey.CurrentUser, value);
                _currentUser = value;

                // On logout this UserChangedMessage goes out before the BasketChangedMessage
                // caused by clearing the basket below.
                _messenger.Publish(new UserChangedMessage(this, CurrentUser));

                if (_currentUser == null)
                    CurrentBasket = null;
            }
        }

        public bool IsUserLoggedIn => CurrentUser != null;

        public Basket CurrentBasket
        {
            get
            {
                return _currentBasket;
            }
            set
            {
                if (_currentBasket == value) return; //Don't set the value if the basket is the same

                //Copy the contact number into the new basket. Changes to restaurants in the app preserver the customer number this way.
                if(_currentBasket != null && value != null && !string.IsNullOrEmpty(_currentBasket.ContactNumber))
                {
                    // The old number overwrites any number the new basket already carries. Nothing
                    // is copied when either basket is null or the old number is empty.
                    value.ContactNumber = _currentBasket.ContactNumber;
                }
                
                _currentBasket = value;

                _messenger.Publish(new BasketChangedMessage(this, CurrentBasket));

                // Setting the basket to null also drops the payment options, so a user logout
                // clears both.
                if (_currentBasket == null)
                {
                    CurrentPaymentOptions = null;
                }
            }
        }

        public HandoffDetails CurrentHandoffSelection { get; set; }

        public IEnumerable<IPaymentOption> CurrentPaymentOptions { get; set; }

        public IDictionary<long, List<OptionSelectionItem>> OptionSelectionItemsCache { get; set; }

        public IDictionary<long, OptionGroupManagerCacheItem> OptionGroupManagerCache { get; set; }

        public List<BasketChoice> BasketChoice { get; set; }

        public Restaurant CurrentRestaurant
        {
            get
            {
                return _currentRestaurant;
            }
            set
            {
                if (_currentRestaurant == value) return;

                if (value == null)
                    _keyValueStore.Remove(KeyValuePair.StoreKey.CurrentRestaurant);
                else
                    _keyValueStore.Store(KeyValuePair.StoreKey.CurrentRestaurant, value);
                _currentRestaurant = value;

                _messenger.Publish(new RestaurantChangedMessage(this, CurrentRestaurant));
            }
        }

        /// <summary>
        /// The restaurant's list is used when present; with no restaurant, or a null list, the
        /// shared CA/US fallback list is returned.
        /// </summary>
        public IList<string> SupportedCountries => CurrentRestaurant?.SupportedCountries ?? _defaultCountries;

        public bool BasketTransfered { get; set; }

        public string FlyBuyCustomerToken
        {
            // Returns an empty string, not null, when nothing is stored; assigning null removes
            // the key.
            get { return _keyValueStore.Get<string>(KeyValuePair.StoreKey.FlyBuyCustomerToken) ?? string.Empty; }
            set
            {
                if (value != null)
                    _keyValueStore.Store(KeyValuePair.StoreKey.FlyBuyCustomerToken, value);
                else
                    _keyValueStore.Remove(KeyValuePair.StoreKey.FlyBuyCustomerToken);
            }
        }

        public IList<string> OrderIdsPendingCheckIn
        {
            // Each read builds the list from the store, or a new empty list, so changes persist
            // only when the list is assigned back, as Add and Remove do.
            get => _keyValueStore.Get<IList<string>>(KeyValuePair.StoreKey.OrdersIdsPendingCheckIn) ?? new List<string>();
            set
            {
                if (value != null)
                    _keyValueStore.Store(KeyValuePair.StoreKey.OrdersIdsPendingCheckIn, value);
                else
                    _keyValueStore.Remove(KeyValuePair.StoreKey.OrdersIdsPendingCheckIn);
            }
        }

        public void AddOrderIdPendingCheckIn(string orderId)
        {
            // This reads, modifies and writes back the whole stored list. An id already present is
            // ignored, so no duplicates are stored.
            var orderIdPendingCheckIn = OrderIdsPendingCheckIn;

            if (orderIdPendingCheckIn == null || orderIdPendingCheckIn.Contains(orderId))
                return;

            orderIdPendingCheckIn.Add(orderId);
            OrderIdsPendingCheckIn = orderIdPendingCheckIn;
        }

        public void RemoveOrderIdPendingCheckIn(string orderId)
        {
            var orderIdPendingCheckIn = OrderIdsPendingCheckIn;

            // Removing an id that is not stored leaves the store untouched.
            if (orderIdPendingCheckIn == null || !orderIdPendingCheckIn.Contains(orderId))
                return;

            orderIdPendingCheckIn.Remove(orderId);
            OrderIdsPendingCheckIn = orderIdPendingCheckIn;
        }

        #endregion

        /// <summary>
        /// Compared with &lt;=, so the banner shows while the stored count is 0 through 10. Eleven
        /// registrations from zero make it 11 and hide the banner.
        /// </summary>
        public bool ShowContactlessDeliveryBanner => ContactlessDeliveryBannerViews <= MaxContactlessDeliveryBannerViews;

        public void RegisterContactlessDeliveryBannerViewed()
        {
            // Counting stops once the banner is hidden, so a count that starts at or below 11
            // never goes past 11.
            if (ShowContactlessDeliveryBanner)
                ContactlessDeliveryBannerViews++;
        }

        /// <summary>
        /// The count is read from and written to the store on every access; no copy is kept in
        /// memory.
        /// </summary>
        private int ContactlessDeliveryBannerViews
        {
            get => _keyValueStore.Get<int>(KeyValuePair.StoreKey.ContactlessDeliveryBannerCount);
            set => _keyValueStore.Store(KeyValuePair.StoreKey.ContactlessDeliveryBannerCount, value);
        }

        public string DeepLinkUrl { get; set; }
    }
}
