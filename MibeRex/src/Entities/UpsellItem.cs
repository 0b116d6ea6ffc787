/*
 * An upsell item on offer, with its price and quantity limits.
 */
using MibeRex.Converters;
using Newtonsoft.Json;

namespace MibeRex.Entities
{
	public class UpsellItem
	{
        public long Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The converter strips every "$", so "$2.50" reads as 2.50 and null reads as 0.
        /// </summary>
        [JsonConverter(typeof(PriceStringConverter))]
        public decimal Cost { get; set; }

        public string ShortDescription { get; set; }

        public int MinQuantity { get; set; }

        public int? MaxQuantity { get; set; }
    }
}
