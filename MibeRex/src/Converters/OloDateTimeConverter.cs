/*
 * Parses date strings from incoming JSON into DateTime values using one fixed layout.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MibeRex.Converters
{
	/// <summary>
	///     OLO does not send back well-formatted json dates, so parse it here.
	/// </summary>
	internal class OloDateTimeConverter : DateTimeConverterBase
	{
		/// <summary>
		/// Eight digits of year, month and day, then a space, then 24-hour hours and minutes, with
		/// no seconds.
		/// </summary>
		internal const string FormatString = "yyyyMMdd HH:mm";

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotImplementedException();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.Value == null || reader.ValueType != typeof(string))
				return null;
			// Text in any other layout makes ParseExact throw FormatException, and the invariant
			// culture keeps parsing the same on every device.
			return DateTime.ParseExact(reader.Value.ToString(), FormatString, CultureInfo.InvariantCulture);
		}
	}
}
