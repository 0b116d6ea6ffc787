/*
 * Wraps the remote client for brand, restaurant, menu, option-group, disclaimer, calendar and
 * delivery lookups, keeping recent results in in-memory caches timed by the injected clock. Most
 * getters check their cache first, treat null as a miss and store what the client returns. Some
 * methods only fill caches that other methods read. GetProduct and GetCategory search the menu
 * cached by GetMenu, and GetOptionGroup serves groups cached by the three option-group list
 * methods. The nearby-restaurant searches replace the restaurant cache with their results, and
 * GetWeeklyHours and IsAvailable share the calendar cache, which is keyed by restaurant id only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppCore.Caching;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using MibeRex;
using MibeRex.Entities;

namespace AppCore.Services
{
    public class SearchService : ISearchService
    {
        /// <summary>
        /// The calendar window runs from today's local midnight to midnight six days later, for
        /// example Monday 00:00 to Sunday 00:00.
        /// </summary>
        private const int CalendarAdvanceDays = 6;

        private readonly IMellaniaClient _client;
        private readonly IAppConfiguration _configuration;
        private readonly MemoryCache<long, IEnumerable<Category>> _menuCache;
        private readonly MemoryCache<long, Restaurant> _restaurantCache;
        private readonly MemoryCache<long, IList<RestaurantCalendar>> _calendarCache;
        /// <summary>
        /// Holds completed tasks, so GetOptionGroup can await a cached entry directly.
        /// </summary>
        private readonly MemoryCache<long, Task<OptionGroup>> _optionGroupCache;
        private readonly MemoryCache<long, IEnumerable<MenuItemLabelDisclaimer>> _disclaimerCache;
        private readonly MemoryCache<string, Brand> _brandCache;

        public SearchService(IMellaniaClient client, IClock clock, IAppConfiguration configuration)
        {
            _client = client;
            _configuration = configuration;

            // Menus live 15 minutes and hold a single entry. The other caches take lifetime and size
            // positionally.
            _menuCache = new MemoryCache<long, IEnumerable<Category>>(clock, TimeSpan.FromMinutes(15), entryLimit:1);
            _restaurantCache = new MemoryCache<long, Restaurant>(clock, TimeSpan.FromMinutes(60), 25);
            _calendarCache = new MemoryCache<long, IList<RestaurantCalendar>>(clock, TimeSpan.FromMinutes(60), 1);
            _optionGroupCache = new MemoryCache<long, Task<OptionGroup>>(clock, TimeSpan.FromMinutes(5), 20);
            _disclaimerCache = new MemoryCache<long, IEnumerable<MenuItemLabelDisclaimer>>(clock, TimeSpan.FromMinutes(10), 3);
            _brandCache = new MemoryCache<string, Brand>(clock, TimeSpan.FromMinutes(60), 1);
        }

        public async Task<Brand> GetBrand()
        {
            // The brand is cached under the configured application name.
            var cachedBrand = _brandCache[_configuration.ApplicationName];

            if (cachedBrand != null)
                return await Task.FromResult(cachedBrand);

            var brand = await _client.GetBrand().ConfigureAwait(false);
            _brandCache[_configuration.ApplicationName] = brand;

            return brand;
        }

        public async Task<Restaurant> GetRestaurant(long restaurantId)
        {
            var cachedRestaurant = _restaurantCache[restaurantId];

            if (cachedRestaurant != null)
                return await Task.FromResult(cachedRestaurant);

            var restaurant = await _client.GetRestaurantAsync(restaurantId).ConfigureAwait(false);
            // The name is processed before caching, so cache hits return the already processed
            // restaurant.
            restaurant.ProcessRestaurantName(_configuration, r => r.Name);            

            _restaurantCache[restaurantId] = restaurant;

            return restaurant;
        }

        /// <summary>
        /// Not cached: each call reaches the client, and the result is not added to the restaurant
        /// cache.
        /// </summary>
        public async Task<Restaurant> GetRestaurantBySlug(string slug)
        {
            var restaurant = await _client.GetRestaurantBySlugAsync(slug);
            restaurant.ProcessRestaurantName(_configuration, r => r.Name);

            return restaurant;
        }

        public async Task<IEnumerable<Restaurant>> GetRestaurantsNear(string address)
        {
            var restaurants = await _client.GetRestaurantsNearAddressAsync(address, 25, 25);

            // The cache is cleared before it is filled, so afterwards it holds only this search's
            // results. GetRestaurant then goes to the client for any restaurant outside them.
            _restaurantCache.Clear();
            foreach (Restaurant restaurant in restaurants)
            {
                restaurant.ProcessRestaurantName(_configuration, r => r.Name);
                _restaurantCache[restaurant.Id] = restaurant;
            }

            return restaurants;
        }

        public async Task<IEnumerable<Restaurant>> GetRestaurantsNear(double latitude, double longitude)
        {
            var restaurants = await _client.GetRestaurantsNearAsync(latitude, longitude, 25, 25);

            // Same replacement of the restaurant cache as the address search.
            _restaurantCache.Clear();
            foreach (Restaurant restaurant in restaurants)
            {
                restaurant.ProcessRestaurantName(_configuration, r => r.Name);
                _restaurantCache[restaurant.Id] = restaurant;
            }

            return restaurants;
        }      

        /// <summary>
        /// The cache is keyed by restaurant id alone, and basketId reaches the client only on a
        /// miss. While an entry is live, a call with another basket for the same restaurant gets
        /// the menu that was fetched for the first basket.
        /// </summary>
        public async Task<IEnumerable<Category>> GetMenu(long restaurantId, string basketId)
        {
            var cachedMenu = _menuCache[restaurantId];

            if (cachedMenu != null)
                return await Task.FromResult(cachedMenu);
            
            var menu = await _client.GetMenuAsync(restaurantId, basketId).ConfigureAwait(false);
            _menuCache[restaurantId] = menu;

            return menu;
        }

        /// <summary>
        /// Flattens every category's products and returns the first product with a matching id.
        /// Returns null when the menu is null or nothing matches.
        /// </summary>
        public async Task<Product> GetProduct(long productId, long restaurantId, string basketId)
        {           
            var menu = await GetMenu(restaurantId, basketId).ConfigureAwait(false);
            return menu?.SelectMany(category => category.Products).FirstOrDefault(product => product.Id == productId);
        }

        /// <summary>
        /// Only the menu's top-level categories are searched.
        /// </summary>
        public async Task<Category> GetCategory(long categoryId, long restaurantId, string basketId)
        {
            var menu = await GetMenu(restaurantId, basketId);
            return menu?.FirstOrDefault(category => category.Id == categoryId);
        }

        public async Task<IEnumerable<OptionGroup>> GetProductOptionGroups(long productId, string basketId)
        {
            // Names are cleaned up before caching. Each group is stored under its own id as a
            // completed task and overwrites any earlier entry with that id.
            var groups = (await _client.GetProductOptionGroupsShallowAsync(productId, basketId).ConfigureAwait(false)).CleanUpNames();

            // Add to cache
            foreach (OptionGroup optionGroup in groups)
                _optionGroupCache[optionGroup.Id] = Task.FromResult(optionGroup);

            return groups;
        }

        public async Task<IEnumerable<OptionGroup>> GetProductOptionGroupsDeep(long productId)
        {
            var groups = (await _client.GetProductOptionGroupsDeepAsync(productId).ConfigureAwait(false)).CleanUpNames();

            // Add to cache
            foreach (OptionGroup optionGroup in groups)
                _optionGroupCache[optionGroup.Id] = Task.FromResult(optionGroup);

            return groups;
        }

        /// <summary>
        /// Fills the same option-group cache as the product-level methods, so nested groups can
        /// also be served by GetOptionGroup.
        /// </summary>
        public async Task<IEnumerable<OptionGroup>> GetNestedOptionGroups(long optionId, string basketId)
        {
            var groups = (await _client.GetNestedOptionGroupsAsync(optionId, basketId)).CleanUpNames();

            // Add to cache
            foreach (OptionGroup optionGroup in groups)
                _optionGroupCache[optionGroup.Id] = Task.FromResult(optionGroup);

            return groups;
        }

        /// <summary>
        /// A hit happens only if a list method cached this group. A miss is fetched and cleaned up
        /// but not stored, so repeated misses go to the client each time.
        /// </summary>
        public async Task<OptionGroup> GetOptionGroup(long optionGroupId, string basketId)
        {
            var cachedOptionGroup = _optionGroupCache[optionGroupId];

            if (cachedOptionGroup != null) 
                return await cachedOptionGroup;

            return (await _client.GetOptionGroup(optionGroupId, basketId)).CleanUpNames();
        }

        /// <summary>
        /// The fetched value is stored and then read back from the cache. A null from the client
        /// comes back as null and is fetched again on the next call.
        /// </summary>
        public async Task<IEnumerable<MenuItemLabelDisclaimer>> GetMenuItemLabelDisclaimers(long restaurantId)
        {
            var cachedDisclaimers = _disclaimerCache[restaurantId];

            if (cachedDisclaimers == null)
            {
                _disclaimerCache[restaurantId] = await _client.GetMenuItemLabelDisclaimersAsync(restaurantId).ConfigureAwait(false);
            }

            return _disclaimerCache[restaurantId];
        }

        public async Task<IList<RestaurantHoursSummary>> GetWeeklyHours(long restaurantId)
        {
            // Drops calendars that have no ranges and orders the summaries by Type.
            Func<IList<RestaurantCalendar>, IList<RestaurantHoursSummary>> toSummary = allCalendars => allCalendars
                .Where(calendar => calendar.Ranges != null)
                .Select(calendar => new RestaurantHoursSummary(calendar))
                .OrderBy(calendar => calendar.Type)
                .ToList();

            var cachedCalendars = _calendarCache[restaurantId];
            if (cachedCalendars != null) 
                return toSummary(cachedCalendars);

            var startDate = DateTime.Now.Date;
            var endDate = startDate.AddDays(CalendarAdvanceDays);

            // A miss goes through GetRestaurantCalendar with a window covering seven calendar
            // days.
            var calendars = await GetRestaurantCalendar(restaurantId, startDate, endDate);
            return toSummary(calendars);
        }

        /// <summary>
        /// A pass-through to the client with no caching.
        /// </summary>
        public async Task<DeliveryAvailability> CheckDeliveryCoverage(long restaurantId, DeliveryAddress address, DeliveryMode mode, TimeMode timeMode,
                                                                       DateTime? time = null)
        {
            return await _client.CheckDeliveryCoverageAsync(restaurantId, address, mode, timeMode, time);
        }

        /// <summary>
        /// Keeps the calendars whose Type matches the delivery mode's calendar type and returns
        /// true if timeWanted falls in any of their ranges. Calendars come from the cache when
        /// present, so the window is the one used by whichever call filled it.
        /// </summary>
        public async Task<bool> IsAvailable(long restaurantId, DeliveryMode mode, DateTime timeWanted)
        {
            var startDate = DateTime.Now.Date;
            var endDate = startDate.AddDays(CalendarAdvanceDays);
            
            var calendars =
                (await GetRestaurantCalendar(restaurantId, startDate, endDate))
                    .Where(calendar => calendar.Type == mode.ToCalendarType());
            
            return calendars.Any(calendar =>
                calendar.Ranges.Any(range => timeWanted.IsInTimeRange(range)));
        }
        
        /// <summary>
        /// The cache is keyed by restaurant id only, and startDate and endDate are used only on a
        /// miss. For example, calendars cached at 23:50 are still returned after midnight, for the
        /// previous day's window, until the 60-minute entry expires.
        /// </summary>
        private async Task<IList<RestaurantCalendar>> GetRestaurantCalendar(long restaurantId, DateTime startDate, DateTime endDate)
        {
            var cachedCalendars = _calendarCache[restaurantId];
            if (cachedCalendars != null) 
                return cachedCalendars;
            
            var calendars = await _client.GetRestaurantCalendarAsync(restaurantId, startDate, endDate);
            _calendarCache[restaurantId] = calendars;

            return calendars;
        }
    }
}
