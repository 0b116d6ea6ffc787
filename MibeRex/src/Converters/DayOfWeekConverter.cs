using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MibeRex.Converters
{
	/// <summary>
	///     OLO calendarize uses different day of week enums that are better matches with
	///     c# datetime enums (low, instead of capitalized)
	/// </summary>
	internal class DayOfWeekConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotImplementedException();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.Value == null || reader.ValueType != typeof(string))
				return null;
            // The lowercased value is looked up as a whole, so "Mon" and "mon" both give Monday.
            return ConversionMap[reader.Value.ToString().ToLowerInvariant()];
        }

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(DayOfWeek);
		}

		/// <summary>
		/// Built once: each DayOfWeek name is lowercased and cut to three letters, e.g. Thursday
		/// becomes "thu".
		/// </summary>
		private static readonly IDictionary<string, DayOfWeek> ConversionMap = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>()
            .ToDictionary((DayOfWeek day) => day.ToString().ToLowerInvariant().Substring(0, 3), (DayOfWeek day) => day);
    }
}
