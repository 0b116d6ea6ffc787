/*
 * Wrapper object holding a sequence of per-day opening hours.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace MibeRex.Responses.Payloads
{
    internal class RestaurantHoursPayload
    {
        public IEnumerable<Hours> VendorDayHours { get; set; }
    }
}
