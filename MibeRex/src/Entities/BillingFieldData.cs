/*
 * Name/value pair serialized under lowercase keys; OrderSubmissionBuilder uses it for a gift
 * card's number and pin.
 */
using Newtonsoft.Json;

namespace MibeRex.Entities
{
    public class BillingFieldData
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
