/*
 * Maps delivery state strings from incoming JSON to DeliveryState by lowercasing the text and
 * matching it against five known values.
 */
using System;
using Newtonsoft.Json;
using MibeRex.Entities;

namespace MibeRex.Converters
{
    /// <summary>
    ///     OLO sends some weird values for this enum.
    /// </summary>
    internal class DeliveryStateConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A missing value or a non-string token returns null instead of a state.
            if (reader.Value == null || reader.ValueType != typeof(string))
                return null;
            // Matching ignores case, so "PickupInProgress" lowercases to "pickupinprogress" and
            // matches.
            switch (reader.Value.ToString().ToLowerInvariant())
            {
                case "pending":
                    return DeliveryState.Pending;
                case "pickupinprogress":
                    return DeliveryState.PickupInProgress;
                case "deliveryinprogress":
                    return DeliveryState.DeliveryInProgress;
                case "delivered":
                    return DeliveryState.Delivered;
                case "canceled":
                    return DeliveryState.Canceled;
                default:
                    // Unknown text is not rejected as it is in the null check above. For example,
                    // "queued" is read as DeliveryInProgress.
                    return DeliveryState.DeliveryInProgress;
            }
        }

        public override bool CanConvert(Type objectType)
        {
            // Claims only the non-nullable DeliveryState type.
            return objectType == typeof(DeliveryState);
        }
    }
}
