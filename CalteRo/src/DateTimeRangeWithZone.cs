using System;
using Newtonsoft.Json;

namespace CalteRo
{
    /// <summary>
    /// A period between two zoned points in time, such as an appointment's start and end.
    /// </summary>
    public class DateTimeRangeWithZone
    {
        [JsonConstructor]
        public DateTimeRangeWithZone(DateTimeWithZone start, DateTimeWithZone end)
        {
            Start = start;
            End = end;
        }

        public DateTimeWithZone Start { get; }
        public DateTimeWithZone End { get; }

        [JsonIgnore]
        public DateTime StartUtc { get { return Start.UtcTime; } }
        [JsonIgnore]
        public DateTime EndUtc { get { return End.UtcTime; } }

        /// <summary>
        /// Whole minutes between start and end.
        /// </summary>
        [JsonIgnore]
        public int Duration { get { return (int)DurationTimeSpan.TotalMinutes; } }
        [JsonIgnore]
        public TimeSpan DurationTimeSpan { get { return EndUtc - StartUtc; } }

        public static DateTimeRangeWithZone FromUtc(DateTime startUtc, DateTime endUtc, TimeZoneInfo timeZone)
        {
            return new DateTimeRangeWithZone(DateTimeWithZone.FromUtc(startUtc, timeZone), DateTimeWithZone.FromUtc(endUtc, timeZone));
        }

        /// <summary>
        /// The wall-clock times of start and end, each in its own zone.
        /// </summary>
        public DateTimeRange ToLocalRange()
        {
            return new DateTimeRange(Start.LocalTime, End.LocalTime);
        }

        public DateTimeRangeWithZone ConvertToTimeZone(TimeZoneInfo timeZone)
        {
            return FromUtc(StartUtc, EndUtc, timeZone);
        }

        /// <summary>
        /// Local start and end, e.g. "2026-03-27 09:00-10:30"; the end date is repeated only when
        /// it differs from the start date.
        /// </summary>
        public string ToTimeString()
        {
            var start = Start.LocalTime;
            var end = End.LocalTime;
            return start.ToString("yyyy-MM-dd HH:mm") + "-" + end.ToString(end.Date == start.Date ? "HH:mm" : "yyyy-MM-dd HH:mm");
        }

        public override string ToString()
        {
            return ToTimeString() + " (" + Start.TimeZone.Id + ")";
        }
    }
}
