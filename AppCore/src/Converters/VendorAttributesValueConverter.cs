using MvvmCross.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.ViewModels.Adapters;
using MibeRex.Entities;

namespace AppCore.Converters
{
    /// <summary>
    /// Joins ordering status, delivery modes and the vendor's raw attributes with a localized
    /// separator.
    /// </summary>
    public class VendorAttributesValueConverter : LanguageValueConverterBase
    {
        private readonly IAppConfiguration _configuration;

        public VendorAttributesValueConverter(IAppConfiguration configuration, IMvxLanguageBinder language) : base(language)
        {
            _configuration = configuration;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A BindableRestaurant is used as is. A plain Restaurant is wrapped first. Anything
            // else, such as null before the data loads, gives no text.
            BindableRestaurant vendor = null;

            if (value is BindableRestaurant)
                vendor = (BindableRestaurant)value;
            else if (value is Restaurant)
                vendor = new BindableRestaurant((Restaurant)value, false);
            else
                return string.Empty;

            var text = new List<string>();

            // First do the obvious if/then/else to determine if the restaurant
            // is "online ordering" available or not.
            if (!vendor.SupportsOnlineOrdering)
            {
                // Restaurants without online ordering get the "not available" text only in apps
                // configured primarily for ordering.
                if (_configuration.PrimarilyOrderingEnabled)
                    text.Add(Language.GetText("VendorAttributesValueConverter_NotAvailable"));
            }
            else
            {
                if (!vendor.IsAvailable)
                    text.Add(Language.GetText("VendorAttributesValueConverter_TempNotAvailable"));
                else if (!_configuration.PrimarilyOrderingEnabled && vendor.SupportsOnlineOrdering)
                    text.Add(Language.GetText("VendorAttributesValueConverter_Available"));

                // Handle the list of supported delivery modes with a little more verbosity.
                // We use a special extension method to handle language we need for friendly descriptions.

                var modes = vendor
                    .GetSupportedDeliveryModes()
                    .Select(mode => mode.GetFriendlyDescription(vendor))
                    .ToList();

                // A single mode goes through the singular template. Zero or several modes are
                // added as separate segments.
                if (modes.Count == 1)
                    text.Add(string.Format(Language.GetText("VendorAttributesValueConverter_Single"), modes.Single()));
                else
                    text.AddRange(modes);
            }

            // After the previously managed segments of text, we now add on the raw attributes of the vendor.
            if (vendor.Attributes != null && vendor.Attributes.Any())
                text.AddRange(vendor.Attributes);

            return string.Join(Language.GetText("VendorAttributesValueConverter_Separator"), text);
        }
    }
}
