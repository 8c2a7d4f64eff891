using System;
using System.Collections.Generic;
using System.Linq;
using CalteRo;
using QuabeLio.Descriptors;

namespace SyreTor.Outlook
{
    /// <summary>
    /// Expands an Outlook recurrence pattern ([MS-OXOCAL] 2.2.1.44.1) into its occurrences. Weeks
    /// start on Sunday, a day of month past the month's end falls on its last day, and instance 5
    /// means the last matching day. A regenerating pattern is expanded like a plain one.
    /// </summary>
    public class OutlookRecurrencePatternParser
    {
        /// <summary>
        /// Yields the occurrences in ascending order of start, as wall-clock times of the pattern's
        /// zone; an infinite pattern yields without end. With <paramref name="ignoreExceptions"/>
        /// the original slots come back; otherwise deleted occurrences are left out and modified
        /// ones come back with their own period, in start order. A finite pattern that has neither
        /// an occurrence count nor an end date yields nothing.
        /// </summary>
        public IEnumerable<DateTimeRange> ParseRecurrence(RecurrenceDescriptor recurrence, bool ignoreExceptions)
        {
            if (recurrence == null) throw new ArgumentNullException(nameof(recurrence));

            var slots = GetOccurrenceDates(recurrence).Select(date =>
            {
                var start = date + recurrence.StartTime.LocalTime.TimeOfDay;
                return new DateTimeRange(start, start.AddMinutes(recurrence.Duration));
            });

            if (ignoreExceptions || recurrence.Exceptions == null || recurrence.Exceptions.Length == 0)
            {
                return slots;
            }

            return ApplyExceptions(slots, recurrence.Exceptions, recurrence.StartTime.TimeZone);
        }

        private static IEnumerable<DateTimeRange> ApplyExceptions(IEnumerable<DateTimeRange> slots,
            AppointmentOccurrenceDescriptor[] exceptions, TimeZoneInfo timeZone)
        {
            var replaced = new HashSet<DateTime>(exceptions.Select(x => x.OriginalStartTime.UtcTime));
            var modified = new Queue<DateTimeRange>(exceptions
                .Where(x => !x.IsDeleted && x.Period != null)
                .Select(x => x.Period.ConvertToTimeZone(timeZone).ToLocalRange())
                .OrderBy(x => x.Start));

            foreach (var slot in slots)
            {
                while (modified.Count > 0 && modified.Peek().Start <= slot.Start)
                {
                    yield return modified.Dequeue();
                }

                if (!replaced.Contains(slot.Start.InTimeZone(timeZone).UtcTime))
                {
                    yield return slot;
                }
            }

            while (modified.Count > 0)
            {
                yield return modified.Dequeue();
            }
        }

        private static IEnumerable<DateTime> GetOccurrenceDates(RecurrenceDescriptor recurrence)
        {
            var firstDate = recurrence.PatternStartDate.LocalTime.Date;
            var lastDate = recurrence.PatternEndDate?.LocalTime.Date;
            var maxCount = recurrence.NumberOfOccurrences;
            if (!recurrence.IsInfiniteRecurrence && maxCount <= 0 && !lastDate.HasValue)
            {
                yield break;
            }

            var count = 0;
            foreach (var date in GetCandidateDates(recurrence, firstDate))
            {
                if (date < firstDate)
                {
                    continue;
                }

                if (!recurrence.IsInfiniteRecurrence &&
                    ((lastDate.HasValue && date > lastDate.Value) || (maxCount > 0 && count >= maxCount)))
                {
                    yield break;
                }

                count++;
                yield return date;
            }
        }

        /// <summary>
        /// The pattern's dates from the period that holds the first date on, possibly starting
        /// before it; ends only near the end of the calendar.
        /// </summary>
        private static IEnumerable<DateTime> GetCandidateDates(RecurrenceDescriptor recurrence, DateTime firstDate)
        {
            var interval = Math.Max(recurrence.Interval, 1);
            var mask = recurrence.DayOfWeekMask != DaysOfWeek.None
                ? recurrence.DayOfWeekMask
                : ToDaysOfWeek(firstDate.DayOfWeek);
            var lastPeriodStart = DateTime.MaxValue.AddYears(-2);

            switch (recurrence.RecurrenceType)
            {
                case RecurrenceType.Daily:
                    for (var day = firstDate; day < lastPeriodStart; day = day.AddDays(interval))
                    {
                        yield return day;
                    }
                    break;

                case RecurrenceType.Weekly:
                    for (var week = firstDate.AddDays(-(int)firstDate.DayOfWeek); week < lastPeriodStart; week = week.AddDays(7 * interval))
                    {
                        for (var day = 0; day < 7; day++)
                        {
                            if ((mask & ToDaysOfWeek((DayOfWeek)day)) != 0)
                            {
                                yield return week.AddDays(day);
                            }
                        }
                    }
                    break;

                case RecurrenceType.Monthly:
                case RecurrenceType.RelativeMonthly:
                case RecurrenceType.Yearly:
                case RecurrenceType.RelativeYearly:
                    var yearly = recurrence.RecurrenceType == RecurrenceType.Yearly || recurrence.RecurrenceType == RecurrenceType.RelativeYearly;
                    var relative = recurrence.RecurrenceType == RecurrenceType.RelativeMonthly || recurrence.RecurrenceType == RecurrenceType.RelativeYearly;
                    var month = yearly && recurrence.MonthOfYear >= 1 && recurrence.MonthOfYear <= 12
                        ? new DateTime(firstDate.Year, recurrence.MonthOfYear, 1)
                        : new DateTime(firstDate.Year, firstDate.Month, 1);
                    var monthStep = yearly && recurrence.Interval <= 0 ? 12 : interval;
                    var dayOfMonth = recurrence.DayOfMonth > 0 ? recurrence.DayOfMonth : firstDate.Day;
                    for (; month < lastPeriodStart; month = month.AddMonths(monthStep))
                    {
                        yield return relative
                            ? GetNthDayOfMonth(month, mask, recurrence.Instance)
                            : month.AddDays(Math.Min(dayOfMonth, DateTime.DaysInMonth(month.Year, month.Month)) - 1);
                    }
                    break;

                default:
                    throw new NotSupportedException(recurrence.RecurrenceType + " is not supported.");
            }
        }

        /// <summary>
        /// The instance-th day of the month that is in the mask; instance 5 (or any instance past
        /// the matching days) gives the last one.
        /// </summary>
        private static DateTime GetNthDayOfMonth(DateTime month, DaysOfWeek mask, int instance)
        {
            var days = Enumerable.Range(0, DateTime.DaysInMonth(month.Year, month.Month))
                .Select(x => month.AddDays(x))
                .Where(x => (mask & ToDaysOfWeek(x.DayOfWeek)) != 0)
                .ToList();

            return instance >= 1 && instance <= 4 && instance <= days.Count ? days[instance - 1] : days[days.Count - 1];
        }

        private static DaysOfWeek ToDaysOfWeek(DayOfWeek dayOfWeek)
        {
            return (DaysOfWeek)(1 << (int)dayOfWeek);
        }
    }
}
