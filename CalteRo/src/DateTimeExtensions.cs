using System;

namespace CalteRo
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Reads the value as wall-clock time of the zone (a Utc value as the instant itself).
        /// </summary>
        public static DateTimeWithZone InTimeZone(this DateTime dateTime, TimeZoneInfo timeZone)
        {
            return new DateTimeWithZone(dateTime, timeZone);
        }
    }
}
