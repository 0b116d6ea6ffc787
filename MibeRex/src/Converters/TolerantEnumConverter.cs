/*
 * Lets Newtonsoft.Json read enums, including Nullable<T> ones, without failing on unexpected
 * values, and writes them back as member names. String tokens match member names ignoring case,
 * and integer tokens must equal a defined value. Anything else gives null for a nullable target.
 * For a non-nullable target it gives the member named Unknown, or a JsonSerializationException if
 * the enum has no such member.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;

namespace MibeRex.Converters
{
    internal class TolerantEnumConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            Type t = isNullableType(objectType) ? Nullable.GetUnderlyingType(objectType) : objectType;
            return t.GetTypeInfo().IsEnum;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            bool isNullable = isNullableType(objectType);
            Type t = isNullable ? Nullable.GetUnderlyingType(objectType) : objectType;
            string[] names = Enum.GetNames(t);
            switch (reader.TokenType)
            {
                case JsonToken.String:
                    string enumText = reader.Value.ToString();
                    if (!string.IsNullOrEmpty(enumText))
                    {
                        string match = names.FirstOrDefault(name => string.Equals(name, enumText, StringComparison.OrdinalIgnoreCase));
                        if (match != null) return Enum.Parse(t, match);
                    }
                    break;
                case JsonToken.Integer:
                    int value = Convert.ToInt32(reader.Value);
                    // The int[] cast requires an int-based enum. An undefined number such as 3 on
                    // the flags enum DeliveryMode is rejected even though it equals Pickup |
                    // Delivery, and because DeliveryMode has no Unknown member, a non-nullable
                    // target throws.
                    int[] enumVals = (int[])Enum.GetValues(t);
                    if (enumVals.Contains(value)) return Enum.Parse(t, value.ToString());
                    break;
            }
            // Empty strings, null, float and other token kinds also reach this fallback.
            if (!isNullable)
            {
                // default
                string defaultName = names.FirstOrDefault(name => string.Equals(name, "Unknown", StringComparison.OrdinalIgnoreCase));
                if (defaultName != null) return Enum.Parse(t, defaultName);
                else throw new JsonSerializationException($"Error converting value {reader.Value} to type {t}");
            }
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        private bool isNullableType(Type t)
        {
            return t.GetTypeInfo().IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
        }
    }
}
