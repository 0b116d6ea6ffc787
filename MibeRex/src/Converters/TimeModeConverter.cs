/*
 * Reads a JSON string into a TimeMode, matching it without regard to case; writing a TimeMode
 * throws NotSupportedException.
 */
using Newtonsoft.Json;
using MibeRex.Entities;
using System;

namespace MibeRex.Converters
{
    internal class TimeModeConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Non-string tokens, such as the number 1, give null rather than Advance.
            if (reader.Value == null || reader.ValueType != typeof(string)) return null;

            // Lower-casing lets "ManualFire" match "manualfire".
            string modeText = reader.Value.ToString().ToLowerInvariant();
            switch (modeText)
            {
                case "advance":
                    return TimeMode.Advance;
                case "manualfire":
                    return TimeMode.ManualFire;
                // Any other text, including empty or unknown words, falls back to ASAP.
                default:
                    return TimeMode.ASAP;
            }
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches TimeMode only, not Nullable<TimeMode>.
            return objectType == typeof(TimeMode);
        }
    }
}
