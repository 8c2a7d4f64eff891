using System;
using Newtonsoft.Json;

namespace CalteRo
{
    /// <summary>
    /// A point in time together with the zone it is shown in. Two values are equal when they denote
    /// the same instant; the zone only decides the local time. A missing zone counts as UTC. JSON
    /// carries the UTC time and the zone id.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct DateTimeWithZone : IEquatable<DateTimeWithZone>, IComparable<DateTimeWithZone>
    {
        private readonly DateTime _utcTime;
        private readonly TimeZoneInfo _timeZone;

        /// <summary>
        /// Takes the wall-clock time of the given zone; a value whose Kind is Utc is taken as the
        /// instant itself. A local time skipped by a daylight saving change is read with the offset
        /// in force before the change, so 02:30 on a spring-forward night becomes 03:30.
        /// </summary>
        public DateTimeWithZone(DateTime localTime, TimeZoneInfo timeZone)
        {
            _timeZone = timeZone;
            if (localTime.Kind == DateTimeKind.Utc)
            {
                _utcTime = localTime;
                return;
            }

            var zone = timeZone ?? TimeZoneInfo.Utc;
            var wallClock = DateTime.SpecifyKind(localTime, DateTimeKind.Unspecified);
            var offset = zone.IsInvalidTime(wallClock)
                ? zone.GetUtcOffset(wallClock.AddDays(-1))
                : zone.GetUtcOffset(wallClock);
            _utcTime = DateTime.SpecifyKind(wallClock - offset, DateTimeKind.Utc);
        }

        [JsonConstructor]
        private DateTimeWithZone(DateTime utcTime, string timeZoneId)
        {
            _utcTime = ToUtcKind(utcTime);
            _timeZone = timeZoneId == null ? null : FindTimeZone(timeZoneId);
        }

        private DateTimeWithZone(DateTime utcTime, TimeZoneInfo timeZone, bool isUtc)
        {
            _utcTime = ToUtcKind(utcTime);
            _timeZone = timeZone;
        }

        public static DateTimeWithZone FromUtc(DateTime utc, TimeZoneInfo timeZone)
        {
            return new DateTimeWithZone(utc, timeZone, true);
        }

        [JsonProperty]
        public DateTime UtcTime { get { return _utcTime; } }

        [JsonProperty]
        public string TimeZoneId { get { return _timeZone?.Id; } }

        public TimeZoneInfo TimeZone { get { return _timeZone ?? TimeZoneInfo.Utc; } }

        /// <summary>
        /// The wall-clock time in the zone, with Kind Unspecified (Utc for the UTC zone).
        /// </summary>
        public DateTime LocalTime
        {
            get
            {
                if (TimeZone.Equals(TimeZoneInfo.Utc))
                {
                    return _utcTime;
                }

                return DateTime.SpecifyKind(_utcTime + TimeZone.GetUtcOffset(_utcTime), DateTimeKind.Unspecified);
            }
        }

        /// <summary>
        /// Adds elapsed time, so across a daylight saving change the local time moves by the
        /// change as well.
        /// </summary>
        public DateTimeWithZone Add(TimeSpan value)
        {
            return FromUtc(_utcTime.Add(value), _timeZone);
        }

        public bool Equals(DateTimeWithZone other)
        {
            return _utcTime == other._utcTime;
        }

        public override bool Equals(object obj)
        {
            return obj is DateTimeWithZone && Equals((DateTimeWithZone)obj);
        }

        public override int GetHashCode()
        {
            return _utcTime.GetHashCode();
        }

        public int CompareTo(DateTimeWithZone other)
        {
            return _utcTime.CompareTo(other._utcTime);
        }

        public static bool operator ==(DateTimeWithZone left, DateTimeWithZone right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DateTimeWithZone left, DateTimeWithZone right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return LocalTime.ToString("yyyy-MM-dd HH:mm:ss") + " (" + TimeZone.Id + ")";
        }

        private static DateTime ToUtcKind(DateTime value)
        {
            return value.Kind == DateTimeKind.Local
                ? value.ToUniversalTime()
                : DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }

        private static TimeZoneInfo FindTimeZone(string timeZoneId)
        {
            if (timeZoneId == TimeZoneInfo.Utc.Id)
            {
                return TimeZoneInfo.Utc;
            }

            var timeZone = SyreTor.Outlook.TimeZoneInfoHelper.FindSystemTimeZoneByIdOrDisplayName(timeZoneId);
            if (timeZone == null)
            {
                throw new TimeZoneNotFoundException("Time zone '" + timeZoneId + "' was not found");
            }

            return timeZone;
        }
    }
}
