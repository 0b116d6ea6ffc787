/*
 * Maps arrival status strings from incoming JSON to a nullable ArrivalStatus by lowercasing the
 * text and matching it against four known phrases.
 */
using System;
using Newtonsoft.Json;
using MibeRex.Entities;

namespace MibeRex.Converters
{
	/// <summary>
	///     OLO sends some weird values for this enum.
	/// </summary>
	internal class ArrivalStateConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotImplementedException();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
            // A missing value or a non-string token gives null instead of an exception.
            if (reader.Value == null || reader.ValueType != typeof(string))
                return null;
            // Lowercasing first means "Order Placed" and "ORDER PLACED" both reach the "order
            // placed" case.
            switch (reader.Value.ToString().ToLowerInvariant())
            {
                case "order placed":
                    return ArrivalStatus.OrderPlaced;
                case "arrived":
                    return ArrivalStatus.Arrived;
                case "pending":
                    return ArrivalStatus.Pending;
                case "pickedup":
                    return ArrivalStatus.PickedUp;
                // Any other text also gives null, which leaves the status unset.
                default:
                    return null;
            }
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(ArrivalStatus?);
		}
    }
}
