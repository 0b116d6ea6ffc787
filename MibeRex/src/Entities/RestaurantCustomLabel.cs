/*
 * A single key and value pair of restaurant label text.
 */
using Newtonsoft.Json;

namespace MibeRex.Entities
{
	public class RestaurantCustomLabel
	{
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
