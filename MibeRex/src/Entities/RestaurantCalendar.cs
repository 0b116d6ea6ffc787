/*
 * Names one calendar by type and label and holds its time ranges.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using MibeRex.Converters;

namespace MibeRex.Entities
{
	public class RestaurantCalendar
	{
        /// <summary>
        /// Type is read through TolerantEnumConverter instead of the default enum handling.
        /// </summary>
        [JsonConverter(typeof(TolerantEnumConverter))]
        public CalendarType Type { get; set; }

        public IList<TimeRange> Ranges { get; set; }

        public string Label { get; set; }
    }
}
