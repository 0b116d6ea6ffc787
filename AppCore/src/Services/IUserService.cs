/*
 * Declares the user-account operations the app calls. These cover sign-in by password, with native
 * user data or through an external provider, and sign-out. They also cover account creation and
 * updates, and reading or changing orders, favorites, saved addresses, billing accounts, contact
 * preferences and loyalty offers. Nearly all members return a Task; only CurrentUser, ClearUser,
 * BuildFeedbackSubmission and GetUserProviderType are synchronous.
 */
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.ViewModels.Adapters;
using MibeRex;
using MibeRex.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AppCore.Services
{
    public interface IUserService
    {
        /// <summary>
        /// Get-only here, unlike IStateManager.CurrentUser, which also has a setter; both are typed
        /// Data.Entities.User.
        /// </summary>
        Data.Entities.User CurrentUser { get; }

        Task Login(string emailAddress, string password);

        Task NativeLogin(Data.Entities.User userInfo);

        Task Logout();

        Task<IEnumerable<OrderStatus>> ListRecentOrders();

        Task<DeliveryStatus> GetDeliveryStatus(string orderId);

        Task<OrderStatus> GetOrder(string orderId);

        /// <summary>
        /// The delivery mode is nullable, so a caller may pass none; the result is a Boolean rather
        /// than an updated OrderStatus.
        /// </summary>
        Task<Boolean> ManualFireOrder(OrderStatus order,
                                      DeliveryMode? deliveryMode,
                                      IList<BindableCustomField> customFields);

        Task<IEnumerable<Fave>> ListFavorites();

        Task DeleteFavorite(long faveId);

        Task DeleteBillingAccount(long billingAccountId);

        Task CreateAccount(string firstName,
                           string lastName,
                           string emailAddress,
                           string password);

        Task ResetPassword(string emailAddress);

        /// <summary>
        /// Unlike Logout, this returns void, so there is nothing to await.
        /// </summary>
        void ClearUser();

        Task ConvertToAccount(string orderId,
                              string password);

        /// <summary>
        /// Returns a builder synchronously instead of submitting anything itself.
        /// </summary>
        IFeedbackSubmissionBuilder BuildFeedbackSubmission();

        Task UpdateUserInfo(string firstName,
                            string lastName,
                            string emailAddress);

        Task<string> GetContactDetails();

        Task UpdateContactDetails(string contactDetails);

        Task<ContactOptions> GetContactOptions();

        Task UpdateContactOptions(bool optIn,
                                  bool followUps,
                                  bool upsell,
                                  bool emailReceipts);

        Task UpdatePassword(string currentPassword,
                            string newPassword);

        /// <summary>
        /// The deeplink parameter defaults to null, so callers may omit it.
        /// </summary>
        Task<Uri> GetExternalLoginUri(AuthenticationProvider provider,
                                      string deeplink = null);

        /// <summary>
        /// Takes the provider together with two separate tokens, one named for the ordering service
        /// and one for the external provider.
        /// </summary>
        Task ExternalLogin(string oloAuthToken,
                           AuthenticationProvider provider,
                           string externalAuthToken);

        Task<IEnumerable<DeliveryAddress>> ListDeliveryAddresses();

        Task DeleteDeliveryAddress(long deliveryAddressId);

        Task<OrderStatus> CancelOrder(string orderId);

        Task<IEnumerable<FaveLocation>> ListFavoriteLocations();

        Task DeleteFavoriteLocation(long vendorId);

        Task<FaveLocation> SaveRestaurantAsFavoriteLocation(long vendorId);

        Task NotifyOrderingAvailable(long vendorId,
                                     string email);

        Task<IList<LoyaltyReward>> GetOffers(long restaurantId);

        LoginProviderType GetUserProviderType();

        Task<OrderStatus> NotifyOloCurbsideArrival(string orderId);
    }
}
