using System;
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
            // Every "$" is removed before parsing, so "$12.99" becomes 12.99.
            return Decimal.Parse(reader.Value.ToString().Replace("$", ""));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value.ToString());
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }
    }
}
