/*
 * Wrapper object holding a list of restaurant calendars.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace MibeRex.Responses.Payloads
{
    internal class CalendarPayload
    {
        public IList<RestaurantCalendar> Calendar { get; set; }        
    }
}
