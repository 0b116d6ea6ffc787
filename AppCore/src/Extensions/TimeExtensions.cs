/*
 * Provides date and time helpers: rounding to minute intervals, finding the Sunday that starts a
 * week, describing and testing TimeRange opening hours, and converting to and from Unix epoch
 * milliseconds. ToNearestMinuteInterval hands off to the private round-up and round-down helpers.
 * Both helpers first cut the time down to the whole minute.
 */
using System;
using MibeRex.Entities;

namespace AppCore.Extensions
{
    public static class TimeExtensions
    {
        public const int None = 0;

        public static DateTime ToNearestMinuteInterval(this DateTime dateTime, int minutesInterval, RoundingMode mode)
        {
            switch (mode)
            {
                case RoundingMode.Up:
                    return RoundUpToNearestMinuteInterval(dateTime, minutesInterval);
                case RoundingMode.Down:
                    return RoundDownToNearestMinuteInterval(dateTime, minutesInterval);
            }

            // Any mode other than Up and Down compares the minute's remainder with half the
            // interval, ignoring seconds. Example: interval 15, half 7; minute 23 leaves 8 and
            // rounds up to 30, while minute 22 leaves 7 and rounds down to 15.
            var halfIntervalMinutes = minutesInterval / 2;
            if (dateTime.Minute % minutesInterval > halfIntervalMinutes)
                return dateTime.RoundUpToNearestMinuteInterval(minutesInterval);

            return dateTime.RoundDownToNearestMinuteInterval(minutesInterval);
        }

        private static DateTime RoundUpToNearestMinuteInterval(this DateTime dateTime, int minutesInterval)
        {
            var date = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0);

            // Any seconds or milliseconds first push the time to the next minute, so 10:15:01 with
            // interval 15 becomes 10:16 and then 10:30.
            if (dateTime.Second != 0 || dateTime.Millisecond != 0)
                date = date.AddMinutes(1);

            // The outer modulo turns an exact multiple into zero. Example: minute 16 with interval
            // 15 gives (15 - 1) % 15 = 14, landing on 30; minute 30 gives 15 % 15 = 0.
            var diff = (minutesInterval - (date.Minute % minutesInterval)) % minutesInterval;

            return date.AddMinutes(diff);
        }

        private static DateTime RoundDownToNearestMinuteInterval(this DateTime dateTime, int minutesInterval)
        {
            var date = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0);

            date.AddMilliseconds(-date.Millisecond);

            // In C# the remainder keeps the dividend's sign, so this is minus the remainder.
            // Example: minute 17 with interval 15 gives -2, landing on 15.
            var diff = -date.Minute % minutesInterval;

            return date.AddMinutes(diff);
        }

        public static DateTime StartOfWeek(this DateTime start)
        {
            // Walks back one day at a time; a Sunday input is only stripped of its time.
            while (start.DayOfWeek != DayOfWeek.Sunday)
            {
                start = start.AddDays(-1);
            }
            return start.Date;
        }
        
        public static string GetRangeSummary(this TimeRange range)
        {
            // Equal start and end mean the day is closed.
            if (range.Start == range.End)
                return "Closed";
            
            // Open all day means starting at midnight and ending exactly 24 hours later.
            if (range.Start == range.Start.Date && range.End == range.Start.AddDays(1))
            {
                return "Open all day";
            }

            // An end at the next midnight is shown by name. Times use h:mm tt, so the AM/PM
            // designators follow the current culture.
            if (range.End == range.Start.Date.AddDays(1))
            {
                return $"{range.Start:h:mm tt} - Midnight";
            }

            return $"{range.Start:h:mm tt} - {range.End:h:mm tt}";
        }

        public static bool IsInTimeRange(this DateTime timeWanted, TimeRange range)
        {
            var isClosed = range.Start == range.End;
            
            // The range's weekday must match the requested date's day, and a closed range never
            // matches.
            var isRestaurantClosed = !(range.Weekday == timeWanted.DayOfWeek) || isClosed;

            if (isRestaurantClosed)
                return false;
            
            // The requested time of day is moved onto range.Start's date, dropping milliseconds,
            // and both ends count as inside. Example: for a Monday range of 9:00 to 17:00, a
            // Monday at 17:00:00 is inside and 17:00:01 is not.
            var compareTo = new DateTime(range.Start.Year, range.Start.Month, range.Start.Day, timeWanted.Hour, timeWanted.Minute, timeWanted.Second);

            return compareTo >= range.Start && compareTo <= range.End;
        }

        public static long ToUnixMilliseconds(this DateTime dateTime)
        {
            var start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // ToUniversalTime treats an Unspecified kind as local time, and the cast to long drops
            // fractional milliseconds.
            var universalTime = dateTime.ToUniversalTime();
            return (long) (universalTime - start).TotalMilliseconds;
        }

        public static DateTime ToDateTime(this long milliseconds)
        {
            var start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The result is in local time, at the offset the moment itself has.
            return start.AddMilliseconds(milliseconds).ToLocalTime();
        }
    }
}
