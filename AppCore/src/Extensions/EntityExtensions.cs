/*
 * Holds query helpers over menu and restaurant entities: lookups of images, custom fields and
 * custom labels by key without regard to case, the delivery and time modes a restaurant supports,
 * and mappings from delivery modes to calendar types and from auth providers to login types.
 * GetSupportedDeliveryModes underlies the delivery Supports and SupportsDelivery checks. The
 * InMultiDelivery bit-mask test decides both delivery support and the Delivery calendar type. Most
 * lookups turn a null input into a null result rather than throwing.
 */
using System.Collections.Generic;
using System.Linq;
using AppCore.ViewModels.Adapters;
using AppCore.Configuration;
using MibeRex.Entities;

namespace AppCore.Extensions
{
    public static class EntityExtensions
    {
        public static string GetImageUrl(this IList<Image> images, string groupName)
        {
            // Gives null when the list is null, no image matches, or the matched image has no Url.
            return images?.GetImage(groupName)?.Url;
        }

        public static string GetAccessibilityLabel(this IList<Image> images, string groupName)
        {
            return images?.GetImage(groupName)?.Description;
        }

        public static Image GetImage(this IList<Image> images, string groupName)
        {
            // Both sides are lowercased with the invariant culture, so "Mobile-App" matches
            // "mobile-app". A null groupName matches an image whose GroupName is null, and on
            // duplicates the first match wins.
            return images?.FirstOrDefault(image => image?.GroupName?.ToLowerInvariant() == groupName?.ToLowerInvariant());
        }

        public static IEnumerable<DeliveryMode> GetSupportedDeliveryModes(this Restaurant restaurant)
        {
            // Delegating through the wrapper keeps both overloads reporting the same modes.
            return new BindableRestaurant(restaurant, false).GetSupportedDeliveryModes();
        }

        public static IEnumerable<DeliveryMode> GetSupportedDeliveryModes(this BindableRestaurant restaurant)
        {
            // The iterator is lazy, so the flags are read on each enumeration. The order is fixed
            // from Pickup to DineIn, and None and MultiDelivery are never yielded.
            if (restaurant.CanPickup) yield return DeliveryMode.Pickup;
            if (restaurant.CanDeliver) yield return DeliveryMode.Delivery;
            if (restaurant.SupportsCurbside) yield return DeliveryMode.Curbside;
            if (restaurant.SupportsDispatch) yield return DeliveryMode.Dispatch;
            if (restaurant.SupportsDriveThru) yield return DeliveryMode.DriveThru;
            if (restaurant.SupportsDineIn) yield return DeliveryMode.DineIn;
        }

        /// <summary>
        /// Filters custom fields by delivery mode (scope) that is set on the custom field.
        /// </summary>
        public static IEnumerable<CustomField> ApplicableForDeliveryMode(this IEnumerable<CustomField> customFields, DeliveryMode mode)
        {
            // AllOrders fields always apply. Other scopes apply only on an exact mode match,
            // so MultiDelivery and Dispatch get only AllOrders fields. A null input gives an empty
            // sequence.
            return customFields?.Where(field =>
                    field.Scope == CustomFieldScope.AllOrders || (field.Scope == CustomFieldScope.DeliveryOrdersOnly && mode == DeliveryMode.Delivery) ||
                    (field.Scope == CustomFieldScope.CurbsidePickupOrdersOnly && mode == DeliveryMode.Curbside) ||
                    (field.Scope == CustomFieldScope.DineInOrdersOnly && mode == DeliveryMode.DineIn))
                ?? Enumerable.Empty<CustomField>();
        }

        /// <summary>
        /// A null or empty list or a null label gives null. Otherwise the first field whose label
        /// matches without regard to case supplies the value.
        /// </summary>
        public static string GetBasketCustomFieldValue(this IEnumerable<CustomField> customFields, string label) =>
            customFields.IsNullOrEmpty() || label == null 
                ? null 
                : customFields.FirstOrDefault(customField => customField.Label?.ToLowerInvariant() == label.ToLowerInvariant())?.Value;

        /// <summary>
        /// The display extensions call this with keys such as "handoffmode_pickup". The matching
        /// works as for custom fields, and the first key wins.
        /// </summary>
        public static string GetCustomLabel(this IList<RestaurantCustomLabel> labels, string key) =>
             labels.IsNullOrEmpty() || key == null 
                ? null 
                : labels.FirstOrDefault(label => label.Key?.ToLowerInvariant() == key.ToLowerInvariant())?.Value;

        public static string GetCustomerMessage(this Restaurant vendor)
        {
            if (vendor == null) return null;
            // A null, empty or whitespace-only availability message is skipped, and
            // CustomerFacingMessage is then returned as is, even when it is null.
            if (!string.IsNullOrWhiteSpace(vendor.AvailabilityMessage)) return vendor.AvailabilityMessage;
            return vendor.CustomerFacingMessage;
        }

        public static string GetMenuItemLabelIconUrl(this MenuItemLabel label) => label?.Images?.GetImageUrl("mobile-app");

        /// <summary>
        /// A null input gives null, not an empty sequence. Labels without a "mobile-app" image are
        /// dropped by the final filter.
        /// </summary>
        public static IEnumerable<string> GetMenuItemLabelIconUrls(this IEnumerable<MenuItemLabel> labels, bool excludeSodium = false) =>
            labels?.Where(label => excludeSodium ? !label.IsHighSodium : true)
                ?.Select(l => l.GetMenuItemLabelIconUrl())
                ?.Where(url => url != null);

        public static string GetSodiumMenuItemLabelIconUrl(this IEnumerable<MenuItemLabel> labels) =>
            labels?.FirstOrDefault(label => label.IsHighSodium)?.Images?.GetImageUrl("mobile-app");

        public static string GetHandoffLabel(this Restaurant vendor, DeliveryMode deliveryMode)
        {        
            // The key comes from the enum name, so DriveThru gives "handoffmode_DriveThru", which
            // matches "handoffmode_drivethru" once lowercased. A matched label returns its Value
            // even when that is null.
            var key = $"handoffmode_{deliveryMode}";
            var customLabel = vendor?.Labels?.FirstOrDefault(label => label.Key?.ToLowerInvariant() == key.ToLowerInvariant());
            if (customLabel != null) return customLabel.Value;

            // With no custom label, Dispatch and Delivery get the fixed word "Delivery" and other
            // modes get null.
            if (deliveryMode.In(DeliveryMode.Dispatch, DeliveryMode.Delivery))
                return "Delivery";

            return null;
        }

        public static bool IsSingleSelection(this OptionGroup optionGroup)
        {
            var minSelects = optionGroup?.MinSelects ?? 0;
            var maxSelects = optionGroup?.MaxSelects ?? 0; 
            // A mandatory group with min 1 and max 1, or min 0 and max 0, is single selection. Min
            // 1 with max 2, a group that is not mandatory, or a null group is not.
            return optionGroup?.Mandatory == true && minSelects == maxSelects && minSelects.In(0, 1);
        }

        public static bool InMultiDelivery(this DeliveryMode mode)
        {
            // This is a bit-mask test, so any mode sharing a bit with MultiDelivery counts, not
            // only MultiDelivery itself.
            return (mode & DeliveryMode.MultiDelivery) != 0;
        }

        public static bool InMultiDelivery(this DeliveryMode? mode)
        {
            // A null mode is never in multi delivery.
            return mode.HasValue && mode.Value.InMultiDelivery();
        }

        public static bool Supports(this BindableRestaurant restaurant, TimeMode mode)
        {
            // A null restaurant or a null list of time modes counts as not supported.
            return restaurant?.SupportedTimeModes != null && restaurant.SupportedTimeModes.Any(timeMode => timeMode == mode);
        }

        public static bool Supports(this BindableRestaurant restaurant, DeliveryMode mode)
        {
            // None is always accepted, and MultiDelivery is supported when any supported mode
            // overlaps its mask.
            if (mode == DeliveryMode.None) return true;
            if (mode == DeliveryMode.MultiDelivery) return restaurant.SupportsDelivery();
            return GetSupportedDeliveryModes(restaurant).Any(deliveryMode => deliveryMode == mode);
        }

        public static bool SupportsDelivery(this BindableRestaurant restaurant)
        {
            return GetSupportedDeliveryModes(restaurant).Any(mode => mode.InMultiDelivery());
        }

        public static CalendarType ToCalendarType(this DeliveryMode mode)
        {
            switch (mode)
            {
                case DeliveryMode.Curbside:
                    return CalendarType.CurbsidePickup;
                case DeliveryMode.DriveThru:
                    return CalendarType.DriveThru;
                // The case order matters here. Curbside and DriveThru are matched before the mask
                // test, but DineIn comes after it. Everything else maps to Business.
                case var multi when mode.InMultiDelivery():
                    // A mode passing the mask test maps to Delivery here, ahead of the DineIn
                    // case.
                    return CalendarType.Delivery;
                case DeliveryMode.DineIn:
                    return CalendarType.DineIn;
                default:
                    return CalendarType.Business;
            }
        }

        public static LoginProviderType GetLoginProviderType(this AuthenticationProvider provider)
        {
            // Only Olo maps to Olo, the three providers in the middle cases count as native, and
            // any value not listed maps to ExternalAuth.
            switch (provider)
            {
                case AuthenticationProvider.Olo:
                    return LoginProviderType.Olo;
                case AuthenticationProvider.Google:
                case AuthenticationProvider.Apple:
                case AuthenticationProvider.Facebook:
                    return LoginProviderType.NativeAuth;
                default:
                    return LoginProviderType.ExternalAuth;
            }
        }
    }
}
