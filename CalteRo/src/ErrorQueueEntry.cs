/*
 * Pairs a calendar monitor with the UTC time at which it may next be retried; entries compare by
 * that time, earlier first.
 */
using System;

namespace CalteRo
{
    class ErrorQueueEntry : IComparable<ErrorQueueEntry>
    {
        public ErrorQueueEntry(CalendarMonitor monitor, DateTime eligableForRetryAt)
        {
            Monitor = monitor;
            EligableForRetryAt = eligableForRetryAt;
        }

        public CalendarMonitor Monitor { get; }

        public DateTime EligableForRetryAt { get; }


        public int CompareTo(ErrorQueueEntry other) => EligableForRetryAt.CompareTo(other.EligableForRetryAt);
    }
}
