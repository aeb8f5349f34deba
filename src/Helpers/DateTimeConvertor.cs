/*
 * Converts between DateTime values and millisecond counts since 1970-01-01 00:00 UTC, the
 * timestamps the rest of the app compares and stores. FromDateTime turns a DateTime into such a
 * count, and ToDateTime and the ToUniversalTime overloads turn a count back into a UTC, local or
 * unspecified DateTime. StartOfWeek snaps a date back to the latest given weekday, and the cycle
 * date calculations use it.
 */
using System;

namespace CyreRo.Helpers
{
    public static class DateTimeConvertor
    {
        public static readonly DateTime Zero = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static readonly DateTime s_ZeroUnspec = new DateTime(1970, 1, 1);

        public static long FromDateTime(DateTime date, bool convert = true)
        {
            if (!convert)
            {
                // With convert false the clock reading is relabelled as UTC without shifting, so
                // 12:00 yields the count for 12:00 UTC; otherwise local and unspecified values are
                // shifted by the local offset.
                date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            }
            return (long)date.ToUniversalTime().Subtract(Zero).TotalMilliseconds;
        }

        /// <summary>
        /// Get the date time for the given timestamp.
        /// </summary>
        /// <param name="ms">Timestamp</param>
        /// <param name="conversion">Indicates the timestamp is in what type of time zone.
        /// Then it will be converted to the corresponding local time.</param>
        /// <returns>Local time.</returns>
        public static DateTime ToDateTime(long ms, DateTimeKind conversion = DateTimeKind.Local)
        {
            switch (conversion)
            {
                case DateTimeKind.Utc:
                    return ToUniversalTime(ms);
                case DateTimeKind.Local:
                    return ToUniversalTime(ms).ToLocalTime();
                default:
                    break;
            }
            // For Unspecified the count is added to a kindless 1970 base, so no time zone shift is
            // applied.
            return s_ZeroUnspec.AddMilliseconds(ms); // unspecified
        }

        public static DateTime ToUniversalTime(long ms)
        {
            return Zero.AddMilliseconds(ms);
        }

        public static DateTime AsLocalTime(long ms)
        {
            // One millisecond is 10,000 ticks, so the UTC clock reading is kept but labelled Local
            // without any shift; 0 gives 1970-01-01 00:00 Local.
            return new DateTime(Zero.Ticks + (ms * 10000), DateTimeKind.Local);
        }

        public static DateTime ToUniversalTime(long? ms, DateTime? defaultDate = null)
        {
            if (!ms.HasValue)
            {
                return defaultDate ?? Zero;
            }
            return Zero.AddMilliseconds(ms.Value);
        }

        public static bool TryParse(string s, out DateTime dt)
        {
            long ms;
            if (string.IsNullOrWhiteSpace(s) || !long.TryParse(s, out ms))
            {
                dt = Zero;
                return false;
            }
            dt = ToDateTime(ms);
            return true;
        }

        public static DateTime StartOfWeek(DateTime dt, DayOfWeek startOfWeek)
        {
            // Adding 7 keeps the difference non-negative before the modulo. For a Wednesday with a
            // Thursday start, (7 + 3 - 4) % 7 = 6, which steps back six days to the previous
            // Thursday; a Thursday gives 0. The time of day is dropped.
            int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
            return dt.AddDays(-1 * diff).Date;
        }
    }
}
