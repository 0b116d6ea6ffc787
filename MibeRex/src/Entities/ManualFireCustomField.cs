/*
 * Pairs a custom field id with its value, serialized under lowercase JSON names.
 */
using Newtonsoft.Json;

namespace MibeRex.Entities
{
	public class ManualFireCustomField
	{
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
