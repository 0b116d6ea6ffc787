/*
 * One calendar span with its start and end times and the weekday it falls on.
 */
using System;
using Newtonsoft.Json;
using MibeRex.Converters;

namespace MibeRex.Entities
{
	public class TimeRange
	{
        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public DayOfWeek Weekday { get; set; }
    }
}
