/*
 * Carries out account and order operations against the remote client and keeps the results in app
 * state. Sign-in, sign-out and account conversion set the state manager's CurrentUser and also
 * call clearUserCaches, which removes stored guest details and resets the most recent order. Most
 * other calls read the auth token from the current user, so they expect someone signed in. Orders
 * returned by the client get their restaurant name processed from configuration and go into a
 * memory cache, built with a five-minute time span, that GetOrder reads first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppCore.Caching;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.ViewModels.Adapters;
using MvvmCross.Plugins.Messenger;
using MibeRex;
using MibeRex.Entities;

namespace AppCore.Services
{
    public class UserService : IUserService
    {
        private readonly IMellaniaClient _client;
        private readonly IStateManager _stateManager;
        private readonly IKeyValueStore _keyValueStore;
        private readonly IAppConfiguration _configuration;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Keyed by order id; an entry is replaced whenever an order is listed, fetched, fired,
        /// cancelled or marked arrived.
        /// </summary>
        private readonly MemoryCache<string, OrderStatus> _orderCache;

        public Data.Entities.User CurrentUser => _stateManager.CurrentUser;

        public UserService(IMellaniaClient client, IStateManager stateManager, IKeyValueStore keyValueStore, IClock clock, IAppConfiguration configuration, IMvxMessenger messenger)
        {
            _client = client;
            _stateManager = stateManager;
            _keyValueStore = keyValueStore;
            _configuration = configuration;
            _messenger = messenger;
            _orderCache = new MemoryCache<string, OrderStatus>(clock, TimeSpan.FromMinutes(5), 10);
        }

        public async Task Login(string emailAddress, string password)
        {
            // The current basket id, or null with no basket, goes with the credentials. If the
            // call throws, CurrentUser and the caches stay as they were.
            _stateManager.CurrentUser = (await _client.AuthenticateUserAsync(emailAddress, password, _stateManager.CurrentBasket?.Id)).ToAppUser(AuthenticationProvider.Olo);
            clearUserCaches();
        }

        public async Task NativeLogin(Data.Entities.User userInfo)
        {
            if (userInfo == null)
                return;

            // An email on the incoming info marks a first sign-in that carries profile details;
            // sign-ins without one are treated as returning users.
            var newAccount = !string.IsNullOrWhiteSpace(userInfo.EmailAddress);

            if (newAccount)
            {
                _keyValueStore.Store(KeyValuePair.StoreKey.NativeLoginInfo, userInfo); //Temporarily store the native login info in case there's an error in the next api call
            }
            else
            {
                var storedUser =
                    _keyValueStore.Get<Data.Entities.User>(KeyValuePair.StoreKey.NativeLoginInfo);
                // Example: a first attempt stored name and email for id N but failed. A later call
                // for N without an email copies them back and still counts as a new account.
                if (storedUser?.NativeUserId == userInfo.NativeUserId)
                {
                    userInfo.FirstName = storedUser.FirstName;
                    userInfo.LastName = storedUser.LastName;
                    userInfo.EmailAddress = storedUser.EmailAddress;

                    newAccount = true;
                }
            }

            // Read here because clearUserCaches, run below on success, removes the guest details.
            var guestUserDetails =
                _keyValueStore.Get<GuestUserDetails>(KeyValuePair.StoreKey.GuestUserDetails); //if native login has been initiated from CGL then contactNumber will be available in the store
            var contactNumber = guestUserDetails?.ContactNumber;

            var user = await _client.CreateOrGetSSOUserAsync(userInfo.FirstName, userInfo.LastName, userInfo.EmailAddress,
                userInfo.NativeUserId, userInfo.AuthenticationProvider.ToString(), contactNumber, _stateManager.CurrentBasket?.Id);

            // Returning accounts are fetched again by token; new accounts use the create response
            // as it is.
            if (!newAccount && user != null)
            {
                user = await _client.GetUserAsync(user.AuthToken); //Make sure the user is up to date
            }

            // A null response sets CurrentUser to null, so the caches and stored native info below
            // are left in place.
            _stateManager.CurrentUser = user?.ToAppUser(userInfo.AuthenticationProvider);

            if (_stateManager.IsUserLoggedIn)
            {
                clearUserCaches();

                if (newAccount)
                    _keyValueStore.Remove(KeyValuePair.StoreKey.NativeLoginInfo);
            }
        }

        public async Task ConvertToAccount(string orderId, string password)
        {
            _stateManager.CurrentUser = (await _client.ConvertGuestToUserAsync(orderId, password)).ToAppUser(AuthenticationProvider.Olo);
            // Read before clearUserCaches, which resets the most recent order. It is restored
            // below when it is the order just converted.
            var order = _keyValueStore.GetMostRecentOrder();
            clearUserCaches();
            
            if (order != null && order.Id == orderId)
                _keyValueStore.UpdateMostRecentOrder(order, _messenger, false);
        }

        public IFeedbackSubmissionBuilder BuildFeedbackSubmission()
        {
            return _client.BuildFeedbackSubmission();
        }

        public async Task Logout()
        {
            if (_stateManager.CurrentUser == null)
                return;

            // If token removal throws, the user stays signed in and nothing is cleared.
            await _client.RemoveAuthenticationTokenAsync(_stateManager.CurrentUser.AuthToken);
            _stateManager.CurrentUser = null;
            _stateManager.FlyBuyCustomerToken = null;
            clearUserCaches();
        }

        public async Task<IEnumerable<OrderStatus>> ListRecentOrders()
        {
            // Returns null rather than an empty list when nobody is signed in.
            if (_stateManager.CurrentUser == null)
                return null;

            var recentOrders = await _client.ListRecentOrdersAsync(_stateManager.CurrentUser.AuthToken);

            foreach (var order in recentOrders)
            {
                order.ProcessRestaurantName(_configuration, o => o.VendorName);
                // Caching every listed order lets a following GetOrder for any of these ids skip
                // the request.
                _orderCache[order.Id] = order;
            }

            return recentOrders;
        }

        public Task<DeliveryStatus> GetDeliveryStatus(string orderId)
        {
            // Sent with a null token when nobody is signed in.
            return _client.GetDeliveryStatusAsync(orderId, _stateManager.CurrentUser?.AuthToken);
        }

        public async Task<OrderStatus> GetOrder(string orderId)
        {
            // A null from the cache falls through to a fetch, and the result is cached under the
            // id the server returns.
            var cachedOrder = _orderCache[orderId];
            if (cachedOrder != null)
                return cachedOrder;

            var order = await _client.GetOrderAsync(orderId);
            order.ProcessRestaurantName(_configuration, o => o.VendorName);
            _orderCache[order.Id] = order;
            return order;
        }

        public async Task<bool> ManualFireOrder(OrderStatus order, DeliveryMode? deliveryMode, IList<BindableCustomField> customFields)
        {
            // Null custom fields are sent as an empty list; only Id and Value are copied from each
            // field.
            var manualFireCustomFields = (customFields ?? new List<BindableCustomField>()).Select(field => new ManualFireCustomField { Id = field.Id, Value = field.Value }) .ToList();

            var result = await _client.ManualFireOrderByGuid(
                order.Id,
                deliveryMode,
                manualFireCustomFields);

            // Name processing happens even when firing failed; the cache and most recent order
            // change only on success.
            result.Order.ProcessRestaurantName(_configuration, o => o.VendorName);

            if (result.Success)
            {
                _orderCache[order.Id] = result.Order;
                var mostRecentOrder = _keyValueStore.GetMostRecentOrder();
                if (mostRecentOrder != null && mostRecentOrder.Id == order.Id)
                {
                    _keyValueStore.UpdateMostRecentOrder(result.Order, _messenger, false);
                }
            }
            return result.Success;
        }

        public async Task<IEnumerable<Fave>> ListFavorites()
        {
            // Names are processed on the full list before disabled favorites are filtered out.
            var favorites = (await _client.ListUserFavesAsync(_stateManager.CurrentUser.AuthToken)).ToList();
            foreach (var fave in favorites)
                fave.ProcessRestaurantName(_configuration, f => f.VendorName);

            return favorites.Where(fave => !fave.Disabled);
        }

        public Task DeleteFavorite(long faveId)
        {
            // Like most calls here, this reads the token with no null check, so a signed-in user
            // is required.
            return _client.DeleteFaveAsync(_stateManager.CurrentUser.AuthToken, faveId);
        }


        public async Task<IEnumerable<FaveLocation>> ListFavoriteLocations()
        {
            return (await _client.ListUserFaveLocationsAsync(_stateManager.CurrentUser.AuthToken)).ToList();
        }

        public Task DeleteFavoriteLocation(long vendorId)
        {
            return _client.DeleteFaveLocationAsync(_stateManager.CurrentUser.AuthToken, vendorId);
        }

        public async Task<FaveLocation> SaveRestaurantAsFavoriteLocation(long vendorId)
        {
            // Unlike the other token calls, this one checks for a signed-in user and throws; the
            // vendor id is sent as text.
            if (_stateManager.CurrentUser == null)
                throw new Exception("Cannot save a fave location without being logged in");
            return await _client.CreateFaveLocationAsync(_stateManager.CurrentUser.AuthToken, vendorId.ToString());
        }

        public Task DeleteBillingAccount(long billingAccountId)
        {
            return _client.DeleteBillingAccountAsync(_stateManager.CurrentUser.AuthToken, billingAccountId);
        }

        public async Task CreateAccount(string firstName, string lastName, string emailAddress, string password)
        {
            // Does nothing while someone is signed in.
            if (_stateManager.CurrentUser != null)
                return;

            var user = await _client.CreateUserAsync(firstName, lastName, emailAddress, password, null);

            clearUserCaches();

            // Caches are cleared before the user is set here, the reverse of the order in Login.
            _stateManager.CurrentUser = user.ToAppUser(AuthenticationProvider.Olo);
        }

        public Task ResetPassword(string emailAddress)
        {
            return _client.StartForgotPasswordAsync(emailAddress);
        }

        public void ClearUser()
        {
            // Same local clearing as Logout, without revoking the token on the server or checking
            // for a user first.
            _stateManager.CurrentUser = null;
            _stateManager.FlyBuyCustomerToken = null;
            clearUserCaches();
        }

        public async Task UpdateUserInfo(string firstName, string lastName, string emailAddress)
        {
            // Provider and external token are captured before the update so the rebuilt user keeps
            // them.
            var currentAuthProvider = CurrentUser.AuthenticationProvider;
            var currentExternalToken = CurrentUser.ExternalAuthenticationProviderToken;

            _stateManager.CurrentUser = (await _client.UpdateUserAsync(_stateManager.CurrentUser.AuthToken, firstName, lastName, emailAddress)).ToAppUser(currentAuthProvider, currentExternalToken);
        }

        public Task<string> GetContactDetails()
        {
            return _client.GetContactDetailsAsync(_stateManager.CurrentUser.AuthToken);
        }

        public Task UpdateContactDetails(string contactDetails)
        {
            return _client.UpdateContactDetailsAsync(_stateManager.CurrentUser.AuthToken, contactDetails);
        }

        public Task<ContactOptions> GetContactOptions()
        {
            return _client.GetContactOptionsAsync(_stateManager.CurrentUser.AuthToken);
        }

        public Task UpdateContactOptions(bool optIn, bool followUps, bool upsell, bool emailReceipts)
        {
            return _client.UpdateContactOptionsAsync(_stateManager.CurrentUser.AuthToken, optIn, followUps, upsell, emailReceipts);
        }

        public Task UpdatePassword(string currentPassword, string newPassword)
        {
            return _client.ChangePasswordAsync(_stateManager.CurrentUser.AuthToken, currentPassword, newPassword);
        }

        public Task<Uri> GetExternalLoginUri(AuthenticationProvider provider, string deeplink)
        {
            // Maps by enum member name, so a provider named X becomes ExternalLoginProvider.X.
            // Enum.Parse throws ArgumentException when no member has that name.
            var externalLoginProvider = (ExternalLoginProvider)Enum.Parse(typeof(ExternalLoginProvider), provider.ToString());
            return _client.GetExternalLoginUriAsync(externalLoginProvider, _stateManager.CurrentBasket?.Id, deeplink);
        }

        public Task<IEnumerable<DeliveryAddress>> ListDeliveryAddresses()
        {
            return _client.ListDeliveryAddressesAsync(_stateManager.CurrentUser.AuthToken);
        }

        public Task DeleteDeliveryAddress(long deliveryAddressId)
        {
            return _client.DeleteDeliveryAddress(_stateManager.CurrentUser.AuthToken, deliveryAddressId);
        }

        public async Task ExternalLogin(string oloAuthToken, AuthenticationProvider provider, string externalAuthToken)
        {
            // The user is loaded by the given token, then stored with the provider and external
            // token passed in.
            var user = await _client.GetUserAsync(oloAuthToken);
            clearUserCaches();

            _stateManager.CurrentUser = user.ToAppUser(provider, externalAuthToken);
        }

        public async Task<OrderStatus> CancelOrder(string orderId)
        {
            var order = await _client.CancelOrderAsync(orderId);
            order.ProcessRestaurantName(_configuration, o => o.VendorName);
			// Cached under the requested id rather than the returned order's id.
			_orderCache[orderId] = order;
            var mostRecentOrder = _keyValueStore.GetMostRecentOrder();

            // The most recent order is replaced only when it is the one cancelled.
            if (mostRecentOrder != null && mostRecentOrder.Id == orderId) {
                _keyValueStore.UpdateMostRecentOrder(order, _messenger, false);
            }

            return order;
        }

        public async Task NotifyOrderingAvailable(long vendorId, string email)
        {
            await _client.NotifyOrderingAvailable(vendorId, email);
        }

        public async Task<IList<LoyaltyReward>> GetOffers(long restaurantId)
        {
            return await _client.GetOffersAsync(restaurantId, CurrentUser.AuthToken);
        }

        public LoginProviderType GetUserProviderType()
        {
            // Returns None when signed out or when the user has no provider set.
            if (CurrentUser == null || !CurrentUser.AuthenticationProvider.HasValue)
                return LoginProviderType.None;

            return CurrentUser.AuthenticationProvider.Value.GetLoginProviderType();
        }

        private void clearUserCaches()
        {
            // The list holds only the guest details key; any key added here is removed on every
            // sign-in, sign-out and conversion that calls this.
            var removeKeys = new List<KeyValuePair.StoreKey>
            {
                KeyValuePair.StoreKey.GuestUserDetails
            };
            
            foreach (var key in removeKeys)
            {
                _keyValueStore.Remove(key);
            }

            // Resets the most recent order, so callers that need it, like ConvertToAccount, read
            // it before calling this.
            _keyValueStore.UpdateMostRecentOrder(null, _messenger, false);
        }
        
        public async Task<OrderStatus> NotifyOloCurbsideArrival(string orderId)
        {
            var order = await _client.NotifyCurbsideArrived(orderId);
            order.ProcessRestaurantName(_configuration, o => o.VendorName);
            // Cached under the returned order's id, as in GetOrder.
            _orderCache[order.Id] = order;
            return order;
        }
    }
}
