/*
 * Declares the asynchronous operations of the ordering service, covering restaurant lookup, menus
 * and options, baskets, loyalty, users and faves, orders, billing and delivery. Users are
 * identified by an authToken string and baskets by a basketId string. Basket changes such as
 * setting the wanted time, tip, coupon or handoff mode take a basketId and return a Basket. Orders
 * and feedback are sent through builders, which are returned directly rather than as Tasks.
 */
using MibeRex.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MibeRex
{
    /// <summary>
    /// Operations offered by the ordering service
    /// </summary>
    public interface IMellaniaClient
    {
        /// <summary>
        /// The three Near lookups share radius and limit and differ only in how the centre is
        /// given: a zip code, coordinates or a free-text address.
        /// </summary>
        Task<IEnumerable<Restaurant>> GetRestaurantsNearZipAsync(string zipCode, int radius, int limit);

        Task<IEnumerable<Restaurant>> GetRestaurantsNearAsync(double latitude, double longitude, int radius, int limit);

        Task<IEnumerable<Restaurant>> GetRestaurantsNearAddressAsync(string address, int radius, int limit);

        /// <summary>
        /// The phone-number and store-reference lookups return collections, while the slug and id
        /// lookups below return a single Restaurant.
        /// </summary>
        Task<IEnumerable<Restaurant>> GetRestaurantsByPhoneNumberAsync(string phoneNumber);

        Task<IEnumerable<Restaurant>> GetRestaurantsByStoreReferenceAsync(string storeReference);

        Task<Restaurant> GetRestaurantBySlugAsync(string slug);

        Task<Restaurant> GetRestaurantAsync(long restaurantId);

        Task<IEnumerable<Hours>> GetRestaurantHoursAsync(long restaurantId);

        /// <summary>
        /// Takes a from/to DateTime window, unlike the hours call above, which takes only the
        /// restaurant id.
        /// </summary>
        Task<IList<RestaurantCalendar>> GetRestaurantCalendarAsync(long restaurantId, DateTime from, DateTime to);

        /// <summary>
        /// time is optional and defaults to null. DeliveryMode is a flags enum, so a combined value
        /// such as MultiDelivery (10 = Delivery 2 | Dispatch 8) can be passed.
        /// </summary>
        Task<DeliveryAvailability> CheckDeliveryCoverageAsync(long restaurantId, DeliveryAddress address, DeliveryMode mode, TimeMode timeMode, DateTime? time = null);

        /// <summary>
        /// Takes no arguments, so the brand is not fetched per restaurant id.
        /// </summary>
        Task<Brand> GetBrand();

        /// <summary>
        /// basketId is optional and defaults to null here and on the shallow, nested and single
        /// option-group calls, while the deep call takes no basket at all.
        /// </summary>
        Task<IEnumerable<Category>> GetMenuAsync(long restaurantId, string basketId = null);

        Task<IEnumerable<OptionGroup>> GetProductOptionGroupsShallowAsync(long productId, string basketId = null);

        Task<IEnumerable<OptionGroup>> GetProductOptionGroupsDeepAsync(long productId);

        Task<IEnumerable<OptionGroup>> GetNestedOptionGroupsAsync(long optionId, string basketId = null);

        Task<OptionGroup> GetOptionGroup(long optionGroupId, string basketId = null);

        Task<IEnumerable<MenuItemLabelDisclaimer>> GetMenuItemLabelDisclaimersAsync(long restaurantId);

        /// <summary>
        /// authToken defaults to null and mode defaults to OrderAhead rather than ScanAndPay.
        /// </summary>
        Task<Basket> CreateBasketAsync(long restaurantId, string authToken = null, OrderMode mode = OrderMode.OrderAhead);

        /// <summary>
        /// Both copy-style creators default preserveTip to true. The fave form takes authToken
        /// first, while the order form takes it second.
        /// </summary>
        Task<Basket> CreateBasketFromFaveAsync(string authToken, long faveId, bool preserveTip = true);

        Task<Basket> CreateBasketFromOrderAsync(string orderId, string authToken, bool preserveTip = true);

        Task<Basket> GetBasketAsync(string basketId);

        /// <summary>
        /// validateWithPOS and checkUpsell both default to true.
        /// </summary>
        Task<BasketValidation> ValidateBasketAsync(string basketId, bool validateWithPOS = true, bool checkUpsell = true);

        /// <summary>
        /// Loyalty calls mix identifiers: listing schemes and creating a membership use the
        /// authToken, while applying, listing and removing rewards work from membershipId or
        /// rewardId.
        /// </summary>
        Task<IEnumerable<LoyaltyScheme>> GetLoyaltySchemes(string basketId, string authToken);

        /// <summary>
        /// Returns a sequence of LoyaltyScheme rather than a single membership.
        /// </summary>
        Task<IEnumerable<LoyaltyScheme>> CreateLoyaltyMembership(string basketId, string membershipNumber, long schemeId, string authToken);

        /// <summary>
        /// references is a list of strings, so several rewards can go in one call, whereas
        /// UnApplyReward takes a single rewardId.
        /// </summary>
        Task<Basket> ApplyRewards(string basketId, long membershipId, List<string> references);

        Task<IEnumerable<LoyaltyReward>> GetAppliedRewards(string basketId, long membershipId);

        Task<IEnumerable<LoyaltyReward>> GetQualifyingRewards(string basketId, string authToken, long membershipId);

        Task<Basket> UnApplyReward(string basketId, long rewardId);

        /// <summary>
        /// The batch form maps option id to quantity in optionQuantityPairs and returns a
        /// BasketProductBatch. AddProductAsync takes a flat list of option ids and returns the
        /// Basket. In both, customFields maps a long id to a list of fields.
        /// </summary>
        Task<BasketProductBatch> AddProductBatchAsync(string basketId, long productId, int quantity, Dictionary<long, int> optionQuantityPairs = null, string specialInstructions = null, IDictionary<long, IList<BasketChoiceCustomField>> customFields = null, string recipientName = null);

        Task<Basket> AddProductAsync(string basketId, long productId, int quantity, IList<long> options = null, string specialInstructions = null, IDictionary<long, IList<BasketChoiceCustomField>> customFields = null, string recipientName = null);

        Task<BasketProductBatch> UpdateProductBatchAsync(long basketProductId, string basketId, long productId, int quantity, Dictionary<long, int> optionQuantityPairs = null, string specialInstructions = null, IDictionary<long, IList<BasketChoiceCustomField>> customFields = null, string recipientName = null);

        /// <summary>
        /// Unlike the other add and update overloads, options and specialInstructions have no
        /// defaults here and must be passed, even if as null.
        /// </summary>
        Task<Basket> UpdateProductAsync(long basketProductId, string basketId, long productId, int quantity, IList<long> options, string specialInstructions, IDictionary<long, IList<BasketChoiceCustomField>> customFields = null, string recipientName = null);

        /// <summary>
        /// Removal identifies the line by basketProductId, the same id the update calls take first.
        /// </summary>
        Task<Basket> RemoveProductAsync(long basketProductId, string basketId);

        Task<Basket> AddProductByExternalReferenceAsync(string basketId, string reference);

        /// <summary>
        /// Only this setter takes a time; the ASAP and manual-fire forms need only the basket id.
        /// </summary>
        Task<Basket> SetWantedTimeAsync(string basketId, DateTime timeWanted);

        Task<Basket> SetWantedAsapAsync(string basketId);

        Task<Basket> SetWantedManualFireAsync(string basketId);

        Task<Basket> SetTipAsync(string basketId, decimal amount);

        Task<Basket> ApplyCouponAsync(string basketId, string couponCode);

        Task<Basket> RemoveCouponAsync(string basketId);

        /// <summary>
        /// The Existing variants take the same DeliveryAddress type as the plain setters. The pairs
        /// split delivery from dispatch, the two DeliveryMode flags that make up MultiDelivery.
        /// </summary>
        Task<Basket> SetDeliveryAddressAsync(string basketId, DeliveryAddress address);

        Task<Basket> SetDispatchAddressAsync(string basketId, DeliveryAddress address);

        Task<Basket> SetExistingDeliveryAddressAsync(string basketId, DeliveryAddress address);

        Task<Basket> SetExistingDispatchAddressAsync(string basketId, DeliveryAddress address);

        /// <summary>
        /// Pickup, curbside, drive-thru and dine-in setters take only the basket id, with no
        /// address.
        /// </summary>
        Task<Basket> SetPickupAsync(string basketId);

        Task<Basket> SetCurbsideAsync(string basketId);

        Task<Basket> SetDriveThruAsync(string basketId);

        Task<Basket> SetDineInAsync(string basketId);

        Task<Basket> SetCustomFieldAsync(string basketId, long customFieldId, string customFieldValue);

        Task<Basket> RemoveCustomFieldAsync(string basketId, long customFieldId);

        Task<Basket> AddUpsellItemsAsync(string basketId, IList<BasketUpsellItem> items);

        /// <summary>
        /// Takes the target vendor as a long id and returns a BasketTransferResult instead of a
        /// Basket.
        /// </summary>
        Task<BasketTransferResult> Transfer(string basketId, long toVendorId);

        Task<User> CreateUserAsync(string firstName, string lastName, string emailAddress, string password, string reference, string contactNumber = null);

        /// <summary>
        /// provider is a free string here, not the ExternalLoginProvider enum used by
        /// GetExternalLoginUriAsync. basketId is optional here and on AuthenticateUserAsync.
        /// </summary>
        Task<User> CreateOrGetSSOUserAsync(string firstName, string lastName, string emailAddress, string authProviderId, string provider, string contactNumber = null, string basketId = null);

        Task<User> AuthenticateUserAsync(string emailAddress, string password, string basketId = null);

        Task<User> GetUserAsync(string authToken);

        Task<User> UpdateUserAsync(string authToken, string firstName, string lastName, string emailAddress);

        Task<User> RemoveAuthenticationTokenAsync(string authToken);

        Task<IEnumerable<OrderStatus>> ListRecentOrdersAsync(string authToken);

        Task<OrderStatus> GetOrderAsync(string orderId);

        Task StartForgotPasswordAsync(string emailAddress);

        Task ChangePasswordAsync(string authToken, string currentPassword, string newPassword);

        Task<IEnumerable<Fave>> ListUserFavesAsync(string authToken);

        Task<Fave> CreateFaveFromBasketAsync(string authToken, string basketId, string description);

        /// <summary>
        /// Takes an orderId and a password, with no authToken.
        /// </summary>
        Task<User> ConvertGuestToUserAsync(string orderId, string password);

        Task<DeliveryStatus> GetDeliveryStatusAsync(string orderId, string authToken);

        Task DeleteFaveAsync(string authToken, long faveId);

        Task<IEnumerable<FaveLocation>> ListUserFaveLocationsAsync(string authToken);

        /// <summary>
        /// vendorId is a string when creating a fave location but a long when deleting one, so
        /// callers may need to convert between the two.
        /// </summary>
        Task<FaveLocation> CreateFaveLocationAsync(string authToken, string vendorId);

        Task DeleteFaveLocationAsync(string authToken, long vendorId);

        Task DeleteBillingAccountAsync(string authToken, long billingAccountId);

        Task<ContactOptions> GetContactOptionsAsync(string authToken);

        /// <summary>
        /// All four flags are required parameters with no defaults.
        /// </summary>
        Task<ContactOptions> UpdateContactOptionsAsync(string authToken, bool optIn, bool followUps, bool upsell, bool emailReceipts);

        /// <summary>
        /// Contact details pass as a plain string in both directions.
        /// </summary>
        Task<string> GetContactDetailsAsync(string authToken);

        Task<string> UpdateContactDetailsAsync(string authToken, string contactDetails);

        /// <summary>
        /// basketId and resultUrl are optional, and the result is a Uri rather than a response
        /// object.
        /// </summary>
        Task<Uri> GetExternalLoginUriAsync(ExternalLoginProvider provider, string basketId = null, string resultUrl = null);

        Task SetOrderArrivedAsync(string orderId);

        /// <summary>
        /// Addressed by an order GUID string rather than the orderId the other order calls take.
        /// deliveryMode and customFields both default to null.
        /// </summary>
        Task<ManualFireResult> ManualFireOrderByGuid(string orderGuid, DeliveryMode? deliveryMode = null, IList<ManualFireCustomField> customFields = null);

        Task<IEnumerable<DeliveryAddress>> ListDeliveryAddressesAsync(string authToken);

        Task DeleteDeliveryAddress(string authToken, long deliveryAddressId);

        Task<IEnumerable<BillingScheme>> GetBillingSchemesAsync(string basketId);

        Task<BillingScheme> GetBillingSchemeAsync(string basketId, long billingSchemeId);

        /// <summary>
        /// pin defaults to null. CheckCardPinRequiredAsync takes the same scheme id and card number
        /// but no basket.
        /// </summary>
        Task<BillingBalance> GetCardBalanceAsync(string basketId, long billingSchemeId, string cardNumber, string pin = null);

        Task<BinValidation> CheckCardPinRequiredAsync(long billingSchemeId, string cardNumber);

        Task<OrderStatus> CancelOrderAsync(string orderId);

        /// <summary>
        /// Returns a Basket, which can then go through the basket calls above.
        /// </summary>
        Task<Basket> EditOrderAsync(string orderId);

        Task NotifyOrderingAvailable(long vendorId, string emailAddress);

        Task<IList<LoyaltyReward>> GetOffersAsync(long restaurantId, string authToken);

        /// <summary>
        /// Returns an OrderStatus, whereas SetOrderArrivedAsync above returns no result.
        /// </summary>
        Task<OrderStatus> NotifyCurbsideArrived(string orderId);

        /// <summary>
        /// Only the builders' SubmitAsync calls are asynchronous; getting a builder is not.
        /// </summary>
        IOrderSubmissionBuilder BuildOrderSubmission(string basketId);

        IFeedbackSubmissionBuilder BuildFeedbackSubmission();

        /// <summary>
        /// Sends the timed metrics under a source name, and the Task carries no result.
        /// </summary>
        Task LogMetrics(string source, IList<TimedMetric> timedMetrics);
    }
}
