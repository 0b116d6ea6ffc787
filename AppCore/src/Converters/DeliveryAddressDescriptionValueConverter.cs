/*
 * Shows a delivery address, given directly or inside a SelectableObject, on two lines: street and
 * building, then city and zip code.
 */
using AppCore.Data.Entities;
using MvvmCross.Platform.Converters;
using MibeRex.Entities;
using System;
using System.Globalization;

namespace AppCore.Converters
{
    public class DeliveryAddressDescriptionValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DeliveryAddress deliveryAddress;
            var selectableObject = value as SelectableObject<DeliveryAddress>;
            if (selectableObject != null) deliveryAddress = selectableObject.Object;
            else if (value is DeliveryAddress) deliveryAddress = (DeliveryAddress)value;
            else return string.Empty;
            // The building follows the street after one space even when it is empty; any other
            // value, including null, has already returned an empty string.
            return deliveryAddress.StreetAddress + " " + deliveryAddress.Building + Environment.NewLine + deliveryAddress.City + ", " + deliveryAddress.ZipCode;
        }
    }
}
