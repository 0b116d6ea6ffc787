/*
 * Turns time modes, baskets, delivery modes and order states into display strings by looking up
 * localized text through IMvxLanguageBinder keys, and prefers a restaurant's or brand's custom
 * label when one exists. The overloads that take a Restaurant wrap it in a BindableRestaurant and
 * forward to the bindable overloads, so the label lookup is written once. The vendor-only
 * delivery-mode overload gets the language binder from the MvvmCross container rather than from a
 * parameter, so the container must have it registered first. It also turns country codes into
 * region display names.
 */
using System;
using System.Linq;
using Humanizer;
using MvvmCross.Platform;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MibeRex.Entities;
using MvvmCross.Localization;

namespace AppCore.Extensions
{
    public static class DisplayExtensions
    {
        /// <summary>
        /// A null restaurant is passed on as null rather than wrapped, and the manual fire label
        /// still handles it by using the default text.
        /// </summary>
        public static string GetFriendlyDescription(this TimeMode mode, IMvxLanguageBinder language, Restaurant restaurant)
        {
            var bindableRestaurant = restaurant != null ? new BindableRestaurant(restaurant, false) : null;
            return GetFriendlyDescription(mode, language, bindableRestaurant);      
        }

        public static string GetFriendlyDescription(this TimeMode mode, IMvxLanguageBinder language, BindableRestaurant restaurant)
        {           
            // ASAP and Advance give fixed localized text, ManualFire uses the restaurant's label,
            // and any other mode gives an empty string.
            switch (mode)
            {
                case TimeMode.ASAP:
                    return language.GetText("DisplayExtension_ASAP");
                case TimeMode.Advance:
                    return language.GetText("DisplayExtension_AdvanceMode");
                case TimeMode.ManualFire:
                    // GetManualFireLabel is an extension method, so a null restaurant reaches it
                    // and gets the default "ManualFire_Name" text instead of throwing.
                    return restaurant.GetManualFireLabel(language);
                default:
                    return string.Empty;
            }
        }

        public static string GetFriendlyTimeDescription(this Basket basket, IMvxLanguageBinder language, Restaurant restaurant)
        {
            switch (basket.TimeMode)
            {
                case TimeMode.ASAP:
                    // For an estimate of 5, the singular abbreviated minute word is pluralized by
                    // Humanizer and passed with 5 into the estimated template. An estimate of 1
                    // keeps the singular word, and 0 or less falls back to the plain ASAP text.
                    var timeEstimate = basket.LeadTimeEstimateMinutes;
                    if (timeEstimate > 0)
                    {
                        var time = language.GetText("DisplayExtension_Abbreviated_Minutes_Singular");
                        if (timeEstimate > 1)
                            time = time.Pluralize();
                        return language.GetText("DisplayExtensions_ASAP_Estimated", timeEstimate, time);
                    }
                    return language.GetText("DisplayExtension_ASAP");
                case TimeMode.Advance:
                    // The custom format gives the abbreviated month, the day without padding, a
                    // literal "@", then 12-hour time with the AM/PM designator in the current
                    // culture. A null TimeWanted gives the default advance text.
                    return basket.TimeWanted?.ToString("MMM d @ h:mm tt") ?? language.GetText("DisplayExtension_Advance_Default");
                default:
                    // Only ManualFire and unlisted modes reach here, because ASAP and Advance
                    // return above.
                    return GetFriendlyDescription(basket.TimeMode, language, restaurant);
            }
        }

        /// <summary>
        /// Works like the basket overload but has no lead time, so ASAP always gets the plain text
        /// from the TimeMode description.
        /// </summary>
        public static string GetFriendlyTimeDescription(this TimeMode timeMode, DateTime? timeWanted, IMvxLanguageBinder language, Restaurant restaurant)
        {
            switch (timeMode)
            {             
                case TimeMode.Advance:
                    return timeWanted?.ToString("MMM d @ h:mm tt") ?? language.GetText("DisplayExtension_Advance_Default");
                default:
                    return GetFriendlyDescription(timeMode, language, restaurant);
            }
        }

        public static string GetManualFireLabel(this Restaurant vendor, IMvxLanguageBinder language)
        {
            var bindableVendor = vendor != null ? new BindableRestaurant(vendor, false) : null;
            return GetManualFireLabel(bindableVendor, language);
        }

        public static string GetManualFireLabel(this BindableRestaurant vendor, IMvxLanguageBinder language)
        {
            // A custom "manual_fire_label" wins. A null vendor, null labels or no matching key all
            // fall back to "ManualFire_Name".
            return vendor?.Labels?.GetCustomLabel("manual_fire_label") ?? language.GetText("ManualFire_Name");
        }

        public static string GetManualFireInstructions(this DeliveryMode mode, Restaurant vendor, IMvxLanguageBinder language)
        {
            // The fallback is fetched before the switch so that both branches share it.
            var defaultInstructions = language.GetText("ManualFire_Instructions");
            switch (mode)
            {
                // Pickup and every unlisted mode share the pickup instructions label, and only
                // DriveThru reads its own key.
                case DeliveryMode.Pickup:
                default:
                    return vendor?.Labels?.GetCustomLabel("thanks_pickupinstructions") ?? defaultInstructions;
                case DeliveryMode.DriveThru:
                    return vendor?.Labels?.GetCustomLabel("thanks_drivethru_instructions") ?? defaultInstructions;
            }
        }

        public static string GetAboutManualFire(this Restaurant vendor, IMvxLanguageBinder language)
        {
            var label = vendor.GetManualFireLabel(language);
            // The manual fire label, custom or default, is formatted into the "ManualFire_About"
            // template.
            return language.GetText("ManualFire_About", label);
        }

        public static string GetFriendlyDescription(this DeliveryMode mode)
        {
            // The named, cast null picks the BindableRestaurant overload, so every mode gets its
            // default localized text.
            return mode.GetFriendlyDescription(vendor: (BindableRestaurant)null);
        }

        public static string GetFriendlyDescription(this DeliveryMode mode, Restaurant vendor)
        {
            var bindableVendor = vendor != null ? new BindableRestaurant(vendor, false) : null;
            return GetFriendlyDescription(mode, bindableVendor);
        }

        public static string GetFriendlyDescription(this DeliveryMode mode, Brand brand, IMvxLanguageBinder language)
        {
            // MultiDelivery is looked up under the brand's Delivery entry. SingleOrDefault throws
            // if the brand lists two modes of the same type.
            var type = mode == DeliveryMode.MultiDelivery ? DeliveryMode.Delivery : mode;
            var brandDeliveryLabel = brand?.DeliveryModes?.SingleOrDefault(deliveryMode => deliveryMode.Type == type)?.Label;
            if (string.IsNullOrEmpty(brandDeliveryLabel))
            {
                var defaultDeliveryModeText = language.GetText("DisplayExtension_Delivery_Default");
                // With no brand label, MultiDelivery gets the default delivery text directly.
                // Other modes use the vendor-less overload, so Pickup with a null brand gives the
                // "DisplayExtension_Pickup_Default" text.
                brandDeliveryLabel = mode == DeliveryMode.MultiDelivery ? defaultDeliveryModeText : mode.GetFriendlyDescription();
            }
            return brandDeliveryLabel;
        }

        /// <summary>
        /// Gets the user-friendly name for the provided delivery mode
        /// </summary>
        /// <returns>User-friendly string value for the provided Delivery Mode</returns>
        public static string GetFriendlyDescription(this DeliveryMode mode, BindableRestaurant vendor)
        {
            // The binder is resolved from the MvvmCross container, so it has to be registered
            // before this is called.
            var language = Mvx.Resolve<IMvxLanguageBinder>();
            switch (mode)
            {
                case DeliveryMode.Curbside:
                    // Keys are matched without regard to case by GetCustomLabel. Dispatch reuses
                    // the delivery default text, and MultiDelivery shares the Delivery key.
                    return vendor?.Labels.GetCustomLabel("handoffmode_curbside") ?? language.GetText("DisplayExtension_Curbside_Default");
                case DeliveryMode.Delivery:
                case DeliveryMode.MultiDelivery:
                    return vendor?.Labels.GetCustomLabel("handoffmode_delivery") ?? language.GetText("DisplayExtension_Delivery_Default");
                case DeliveryMode.Pickup:
                    return vendor?.Labels.GetCustomLabel("handoffmode_pickup") ?? language.GetText("DisplayExtension_Pickup_Default");
                case DeliveryMode.Dispatch:
                    return vendor?.Labels.GetCustomLabel("handoffmode_dispatch") ?? language.GetText("DisplayExtension_Delivery_Default");
                case DeliveryMode.DriveThru:
                    return vendor?.Labels.GetCustomLabel("handoffmode_drivethru") ?? language.GetText("DisplayExtension_DriveThru_Default");
                case DeliveryMode.DineIn:
                    return vendor?.Labels.GetCustomLabel("handoffmode_dinein") ?? language.GetText("DisplayExtension_DineIn_Default");
            }
            // Modes with no case, such as None, show their raw enum name.
            return mode.ToString();
        }

        /// <summary>
        /// Gets the user-friendly name for the provided Order State
        /// </summary>
        /// <returns>User-friendly string value for the provided Order State</returns>
        public static string GetFriendlyDescription(this OrderState orderState, IMvxLanguageBinder language, Restaurant restaurant)
        {
            switch (orderState)
            {
                case OrderState.Completed:
                    return language.GetText("DisplayExtension_OrderState_Completed");
                case OrderState.Canceled:
                    return language.GetText("DisplayExtension_OrderState_Canceled");
                case OrderState.PendingManualFire:
					// Orders pending manual fire are shown under the manual fire label. A null prefix counts as
					// empty, and the space is added only after a non-empty prefix.
					var prefix = language.GetText("ManualFire_NamePrefix") ?? string.Empty;
					if (!string.IsNullOrEmpty(prefix)) prefix += " ";
					return prefix + restaurant.GetManualFireLabel(language);
				default:
                    // Every state other than completed, canceled or pending manual fire reads as in progress.
                    return language.GetText("DisplayExtension_OrderState_InProgress");
            }
        }

		/// <summary>
		/// Method that takes a country code and converts it into the full country name
		/// </summary>
		/// <returns>String that represents the full country name</returns>
		public static string GetFullCountryName(this string countryCode)
		{
			// Null or empty input gives an empty string without constructing a RegionInfo.
			if (string.IsNullOrEmpty(countryCode)) return string.Empty;

			try
			{
				// RegionInfo throws ArgumentException for a name it does not recognize, and the
				// catch then returns the input code unchanged.
				var region = new System.Globalization.RegionInfo(countryCode);
				return region.DisplayName;
			}
			catch (Exception)
			{
				return countryCode;
			}
		}
	}
}
