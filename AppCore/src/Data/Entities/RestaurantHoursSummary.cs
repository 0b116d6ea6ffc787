/*
 * Builds a display summary of a restaurant calendar: its type, a label, and, for each of the seven
 * weekdays, an ordered list of range summaries. Days with no ranges are marked Closed. Everything
 * is computed once in the constructor.
 */
using MibeRex.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using AppCore.Extensions;

namespace AppCore.Data.Entities
{
    public class RestaurantHoursSummary
    {
        public CalendarType Type { get; private set; }
        public Dictionary<DayOfWeek, List<string>> Days { get; private set; }
        public string Label { get; private set; }
        public RestaurantHoursSummary(RestaurantCalendar calendar)
        {
            Type = calendar.Type;
            // Ranges are grouped by weekday and sorted by start, then end. A null Ranges gives an
            // empty dictionary, so every day becomes Closed below.
            Days = calendar.Ranges?.GroupBy(range => range.Weekday).Select(days => new { Weekday = days.Key, Ranges =  days.OrderBy(range => range.Start).ThenBy(range => range.End).Select(range => range.GetRangeSummary()).ToList() }).ToDictionary(day => day.Weekday, day => day.Ranges) ?? new Dictionary<DayOfWeek, List<string>>();
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>().Except(Days.Keys))
                Days[day] = new List<string> { "Closed" };
            // Rebuilds the dictionary by inserting entries in DayOfWeek order, starting with
            // Sunday.
            Days = Days.OrderBy(day => day.Key).ToDictionary(k => k.Key, v => v.Value);
            Label = getLabel(calendar);
        }
        private static string getLabel(RestaurantCalendar calendar)
        {
            // A non-blank calendar label takes priority, and types not listed below fall back to
            // their enum name.
            if (!string.IsNullOrWhiteSpace(calendar.Label)) return calendar.Label;
            switch(calendar.Type)
            {
                case CalendarType.CurbsidePickup: return "Curbside";
                case CalendarType.Delivery: return "Delivery";
                case CalendarType.Business: return "Business";
                case CalendarType.DriveThru: return "Drive Thru";
                case CalendarType.DineIn: return "Dine In";
            }

            return calendar.Type.ToString();
        }
    }
}
