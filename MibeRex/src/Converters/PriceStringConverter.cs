using System;
using System.Globalization;
using Newtonsoft.Json;

namespace MibeRex.Converters
{
    /// <summary>
    ///     OLO uses strings for the price, with dollars already on there.  This manuallly removes the $ to parse it out.
    /// </summary>
    class PriceStringConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A null price reads as 0. Every "$" is removed before parsing, so "$12.99" becomes
            // 12.99 whatever the device's culture.
            if (reader.Value == null)
                return 0m;
            return Decimal.Parse(reader.Value.ToString().Replace("$", ""), CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }
    }
}
