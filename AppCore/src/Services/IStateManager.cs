/*
 * Exposes the app's shared session state as properties: the current user, basket, handoff
 * selection, payment options, restaurant, deep link, supported countries and two option caches
 * keyed by long ids. Most members have setters, so any holder of the interface can replace them.
 */
using AppCore.Data.Entities;
using AppCore.ViewModels.Adapters.Checkout;
using MibeRex.Entities;
using System.Collections.Generic;

namespace AppCore.Services
{
    public interface IStateManager
    {
        Data.Entities.User CurrentUser { get; set; }

        Basket CurrentBasket { get; set; }

        HandoffDetails CurrentHandoffSelection { get; set; }

        IEnumerable<IPaymentOption> CurrentPaymentOptions { get; set; }

        Restaurant CurrentRestaurant { get; set; }

        IList<string> SupportedCountries { get; }

        bool IsUserLoggedIn { get; }

        bool BasketTransfered { get; set; }

        IDictionary<long, List<OptionSelectionItem>> OptionSelectionItemsCache { get; set; }

        // Instead of trying to change "BasketChoices" in the Basket, which isn't sufficient,
        // we change this list and then apply it on the next API call
        List<BasketChoice> BasketChoice { get; set; }

        IDictionary<long, OptionGroupManagerCacheItem> OptionGroupManagerCache { get; set; }

        string FlyBuyCustomerToken { get; set; }

        IList<string> OrderIdsPendingCheckIn { get; set; }

        /// <summary>
        /// Read-only here; RegisterContactlessDeliveryBannerViewed is the member offered for
        /// recording that the banner was seen.
        /// </summary>
        bool ShowContactlessDeliveryBanner { get; }

        void RegisterContactlessDeliveryBannerViewed();
        /// <summary>
        /// The pending check-in list can be edited one order id at a time through these two
        /// methods, or replaced whole through the OrderIdsPendingCheckIn setter.
        /// </summary>
        void AddOrderIdPendingCheckIn(string orderId);

        void RemoveOrderIdPendingCheckIn(string orderId);
        string DeepLinkUrl { get; set; }
    }
}
