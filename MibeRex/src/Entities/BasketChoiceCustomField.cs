/*
 * Custom field id and value, serialized by Json.NET under the lowercase keys fieldid and value.
 */
using Newtonsoft.Json;

namespace MibeRex.Entities
{
    public class BasketChoiceCustomField
    {
        [JsonProperty("fieldid")]
        public long FieldId { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
