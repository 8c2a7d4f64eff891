using System;
using System.Collections.Generic;

namespace CalteRo
{
    /// <summary>
    /// A period between two plain date times, compared by value.
    /// </summary>
    public struct DateTimeRange : IEquatable<DateTimeRange>
    {
        public DateTimeRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; }
        public DateTime End { get; }

        /// <summary>
        /// Consecutive sub-ranges of at most the given number of days that together cover this
        /// range; an empty range comes back as itself.
        /// </summary>
        public IEnumerable<DateTimeRange> Split(int spanInDays)
        {
            if (spanInDays <= 0) throw new ArgumentOutOfRangeException(nameof(spanInDays));

            var start = Start;
            var end = End;
            do
            {
                var next = end - start > TimeSpan.FromDays(spanInDays) ? start.AddDays(spanInDays) : end;
                yield return new DateTimeRange(start, next);
                start = next;
            }
            while (start < end);
        }

        public bool Equals(DateTimeRange other)
        {
            return Start == other.Start && End == other.End;
        }

        public override bool Equals(object obj)
        {
            return obj is DateTimeRange && Equals((DateTimeRange)obj);
        }

        public override int GetHashCode()
        {
            return Start.GetHashCode() ^ End.GetHashCode();
        }

        public static bool operator ==(DateTimeRange left, DateTimeRange right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DateTimeRange left, DateTimeRange right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return Start.ToString("yyyy-MM-dd HH:mm") + " - " + End.ToString("yyyy-MM-dd HH:mm");
        }
    }
}
