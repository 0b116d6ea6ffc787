using AppCore.Data.Entities;
using MibeRex.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AppCore.Services
{
    /// <summary>
    /// Restaurant, menu, option and hours lookups; most menu calls take a basket id alongside the
    /// restaurant or product id.
    /// </summary>
    public interface ISearchService
    {
        Task<Restaurant> GetRestaurant(long restaurantId);

        Task<Restaurant> GetRestaurantBySlug(string slug);

        /// <summary>
        /// Resolves nearby restaurants from a free-text address rather than coordinates.
        /// </summary>
        Task<IEnumerable<Restaurant>> GetRestaurantsNear(string address);

        Task<IEnumerable<Restaurant>> GetRestaurantsNear(double latitude,
                                                         double longitude);

        /// <summary>
        /// Takes the basket id as well as the restaurant id, so the same restaurant's menu is
        /// requested in the context of a particular basket.
        /// </summary>
        Task<IEnumerable<Category>> GetMenu(long restaurantId,
                                            string basketId);

        Task<Product> GetProduct(long productId,
                                 long restaurantId,
                                 string basketId);

        Task<Category> GetCategory(long categoryId,
                                   long restaurantId,
                                   string basketId);

        /// <summary>
        /// Returns only the top-level option groups of a product; nested groups come from
        /// GetNestedOptionGroups one option at a time.
        /// </summary>
        Task<IEnumerable<OptionGroup>> GetProductOptionGroups(long productId,
                                                              string basketId);

        /// <summary>
        /// Takes no basket id, unlike the other option group lookups, and returns the whole option
        /// tree in one call.
        /// </summary>
        Task<IEnumerable<OptionGroup>> GetProductOptionGroupsDeep(long productId);

        /// <summary>
        /// Keyed by an option id, not a group id: returns the groups that sit beneath one chosen
        /// option.
        /// </summary>
        Task<IEnumerable<OptionGroup>> GetNestedOptionGroups(long optionId,
                                                             string basketId);

        Task<OptionGroup> GetOptionGroup(long optionGroupId,
                                         string basketId);

        Task<IEnumerable<MenuItemLabelDisclaimer>> GetMenuItemLabelDisclaimers(long restaurantId);

        Task<IList<RestaurantHoursSummary>> GetWeeklyHours(long restaurantId);

        /// <summary>
        /// This method hits our delivery coverage endpoint which
        /// will answer if a given restaurant can fulfill an order to a specific delivery location.
        /// </summary>
        /// <param name="address">The <see cref="DeliveryAddress"/> where the order will be delivered.</param>
        /// <param name="restaurantId">A specific restaurants unique Id.</param>
        /// <param name="mode">Whether the order is a delivery, pickup or other type. <seealso cref="DeliveryMode"/></param>
        /// <param name="timeMode">Future or ASAP <seealso cref="TimeMode"/></param>
        /// <param name="time">If timeMode is set to future, then this must have the future time for the order.</param>
        Task<DeliveryAvailability> CheckDeliveryCoverage(long restaurantId,
                                                         DeliveryAddress address,
                                                         DeliveryMode mode,
                                                         TimeMode timeMode,
                                                         DateTime? time = null);

        /// <summary>
        /// Checks to see if the supplied restaurant is available for order entry.
        /// </summary>
        /// <returns><c>true</c> if the restaurant is available; otherwise, <c>false</c>.</returns>
        /// <param name="restaurantId">Restaurant unique Id.</param>
        /// <param name="mode">Mode <seealso cref="DeliveryMode"/></param>
        /// <param name="timeWanted">Time wanted.</param>
        Task<bool> IsAvailable(long restaurantId,
                               DeliveryMode mode,
                               DateTime timeWanted);

        /// <summary>
        /// Takes no id, so it returns a single brand for the whole app.
        /// </summary>
        Task<Brand> GetBrand();
    }
}
