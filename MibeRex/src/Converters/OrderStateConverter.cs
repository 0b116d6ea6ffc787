/*
 * Maps order state strings from incoming JSON to OrderState without regard to case, covering four
 * named states plus a fallback.
 */
using System;
using Newtonsoft.Json;
using MibeRex.Entities;

namespace MibeRex.Converters
{
	/// <summary>
	///     OLO sends some weird values for this enum.
	/// </summary>
	internal class OrderStateConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotImplementedException();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// A missing value or a non-string token returns null.
			if (reader.Value == null || reader.ValueType != typeof(string))
				return null;
			switch (reader.Value.ToString().ToLowerInvariant())
			{
				case "completed":
					return OrderState.Completed;
				case "canceled":
					return OrderState.Canceled;
				case "transmitting":
					return OrderState.Transmitting;
				// The phrase contains spaces, so the raw text must read "pending manual fire"
				// apart from letter case.
				case "pending manual fire":
					return OrderState.PendingManualFire;
				// Every unlisted string becomes InProgress.
				default:
					return OrderState.InProgress;
			}
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(OrderState);
		}
	}
}
