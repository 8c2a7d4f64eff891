// Stand-in Exchange store: expands a recurring item into its occurrences. Occurrence dates follow
// the pattern in the item's start time zone; each occurrence starts at the master's local time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace Microsoft.Exchange.WebServices.Store
{
    /// <summary>
    /// One instance of a series: its original start, and for an exception the stored changes.
    /// </summary>
    internal sealed class StoreOccurrence
    {
        public StoreOccurrence(StoreEntry master, DateTime originalStart, bool isDeleted, StoredOccurrence modification)
        {
            Master = master;
            OriginalStart = originalStart;
            IsDeleted = isDeleted;
            Modification = modification;
        }

        public StoreEntry Master { get; }
        public DateTime OriginalStart { get; }
        public bool IsDeleted { get; }
        public StoredOccurrence Modification { get; }
        public DateTime Start => Modification?.Start ?? OriginalStart;
        public DateTime End => Modification?.End ?? OriginalStart + (Master.Item.End - Master.Item.Start);
        public string Id => StoreRecurrence.OccurrenceId(Master.Id, OriginalStart);
    }

    internal static class StoreRecurrence
    {
        const string occurrenceTimeFormat = "yyyyMMdd'T'HHmmss'Z'";
        const int maxOccurrences = 5000;

        /// <summary>
        /// An occurrence's id: the master's id, '/', the occurrence's original start (UTC).
        /// A file name cannot hold '/', so no stored item has such an id.
        /// </summary>
        public static string OccurrenceId(string masterId, DateTime originalStart)
            => masterId + "/" + originalStart.ToUniversalTime().ToString(occurrenceTimeFormat, CultureInfo.InvariantCulture);

        public static bool TryParseOccurrenceId(string id, out string masterId, out DateTime originalStart)
        {
            var i = id?.LastIndexOf('/') ?? -1;
            masterId = i > 0 ? id.Substring(0, i) : null;
            originalStart = default(DateTime);
            return i > 0 && DateTime.TryParseExact(id.Substring(i + 1), occurrenceTimeFormat, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out originalStart);
        }

        public static TimeZoneInfo FindTimeZone(string id)
        {
            if (string.IsNullOrEmpty(id)) return TimeZoneInfo.Utc;
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(id);
            }
            catch (Exception e) when (e is TimeZoneNotFoundException || e is InvalidTimeZoneException)
            {
                return TimeZoneInfo.Utc;
            }
        }

        /// <summary>
        /// Every instance of the series in order, deleted ones included (flagged), up to the end
        /// of the series (5000 at most for a series without end).
        /// </summary>
        public static IEnumerable<StoreOccurrence> Occurrences(StoreEntry master)
        {
            var item = master.Item;
            var recurrence = item.Recurrence;
            if (recurrence == null) yield break;
            var timeZone = FindTimeZone(item.StartTimeZone);
            var localStart = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(item.Start, DateTimeKind.Utc), timeZone);
            var firstDate = (recurrence.StartDate ?? localStart).Date;
            var index = 0;
            foreach (var date in Dates(recurrence, firstDate))
            {
                if (recurrence.EndDate.HasValue && date > recurrence.EndDate.Value.Date) yield break;
                if (index >= (recurrence.NumberOfOccurrences ?? maxOccurrences)) yield break;
                index++;
                var originalStart = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(date + localStart.TimeOfDay, DateTimeKind.Unspecified), timeZone);
                var isDeleted = item.DeletedOccurrences.Any(d => d.ToUniversalTime() == originalStart);
                var modification = item.ModifiedOccurrences.FirstOrDefault(m => m.OriginalStart.ToUniversalTime() == originalStart);
                yield return new StoreOccurrence(master, originalStart, isDeleted, modification);
            }
        }

        static IEnumerable<DateTime> Dates(StoredRecurrence r, DateTime first)
        {
            var interval = Math.Max(1, r.Interval);
            switch (r.Pattern)
            {
                case "Daily":
                case "DailyRegeneration":
                    for (var d = first; ; d = d.AddDays(interval)) yield return d;
                case "WeeklyRegeneration":
                    for (var d = first; ; d = d.AddDays(7 * interval)) yield return d;
                case "Weekly":
                    var days = r.DaysOfTheWeek.Count == 0 ? new List<DayOfTheWeek> { (DayOfTheWeek)first.DayOfWeek } : r.DaysOfTheWeek;
                    // Weeks always start on Sunday here, so with an interval above 1 the week
                    // boundaries ignore the FirstDayOfWeek that the EWS WeeklyPattern carries, and
                    // ToRecurrence leaves that property unset too.
                    for (var week = first.AddDays(-(int)first.DayOfWeek); ; week = week.AddDays(7 * interval))
                        for (var i = 0; i < 7; i++)
                        {
                            var d = week.AddDays(i);
                            if (d >= first && days.Any(x => Matches(x, d))) yield return d;
                        }
                case "Monthly":
                case "MonthlyRegeneration":
                case "RelativeMonthly":
                    for (var month = new DateTime(first.Year, first.Month, 1); ; month = month.AddMonths(interval))
                    {
                        var d = r.Pattern == "RelativeMonthly" ? Relative(month, r.DayOfTheWeek, r.DayOfTheWeekIndex) : DayOf(month, r.DayOfMonth == 0 ? first.Day : r.DayOfMonth);
                        if (d >= first) yield return d;
                    }
                case "Yearly":
                case "YearlyRegeneration":
                case "RelativeYearly":
                    var monthOfYear = r.Pattern == "YearlyRegeneration" ? first.Month : (int)r.Month;
                    for (var year = first.Year; year < 9999; year += r.Pattern == "YearlyRegeneration" ? interval : 1)
                    {
                        var month = new DateTime(year, monthOfYear, 1);
                        var d = r.Pattern == "RelativeYearly" ? Relative(month, r.DayOfTheWeek, r.DayOfTheWeekIndex) : DayOf(month, r.DayOfMonth == 0 ? first.Day : r.DayOfMonth);
                        if (d >= first) yield return d;
                    }
                    yield break;
                default:
                    throw ExchangeStore.Error(ServiceError.ErrorItemCorrupt, "Unknown recurrence pattern: " + r.Pattern);
            }
        }

        static DateTime DayOf(DateTime month, int day) => month.AddDays(Math.Min(day, DateTime.DaysInMonth(month.Year, month.Month)) - 1);

        static bool Matches(DayOfTheWeek day, DateTime date)
        {
            switch (day)
            {
                case DayOfTheWeek.Day: return true;
                case DayOfTheWeek.Weekday: return date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday;
                case DayOfTheWeek.WeekendDay: return date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
                default: return (int)day == (int)date.DayOfWeek;
            }
        }

        static DateTime Relative(DateTime month, DayOfTheWeek day, DayOfTheWeekIndex index)
        {
            var matching = Enumerable.Range(0, DateTime.DaysInMonth(month.Year, month.Month)).Select(i => month.AddDays(i)).Where(d => Matches(day, d)).ToList();
            return index == DayOfTheWeekIndex.Last ? matching.Last() : matching[(int)index];
        }

        /// <summary>
        /// The pattern as the EWS Recurrence classes carry it.
        /// </summary>
        public static Recurrence ToRecurrence(StoredRecurrence r, DateTime firstDate)
        {
            var startDate = (r.StartDate ?? firstDate).Date;
            Recurrence result;
            var interval = Math.Max(1, r.Interval);
            switch (r.Pattern)
            {
                case "Daily": result = new Recurrence.DailyPattern { Interval = interval }; break;
                case "Weekly":
                    var weekly = new Recurrence.WeeklyPattern { Interval = interval };
                    foreach (var day in r.DaysOfTheWeek.Count == 0 ? new List<DayOfTheWeek> { (DayOfTheWeek)startDate.DayOfWeek } : r.DaysOfTheWeek) weekly.DaysOfTheWeek.Add(day);
                    result = weekly;
                    break;
                case "Monthly": result = new Recurrence.MonthlyPattern { Interval = interval, DayOfMonth = r.DayOfMonth == 0 ? startDate.Day : r.DayOfMonth }; break;
                case "RelativeMonthly": result = new Recurrence.RelativeMonthlyPattern { Interval = interval, DayOfTheWeek = r.DayOfTheWeek, DayOfTheWeekIndex = r.DayOfTheWeekIndex }; break;
                case "Yearly": result = new Recurrence.YearlyPattern { Month = r.Month, DayOfMonth = r.DayOfMonth == 0 ? startDate.Day : r.DayOfMonth }; break;
                case "RelativeYearly": result = new Recurrence.RelativeYearlyPattern { Month = r.Month, DayOfTheWeek = r.DayOfTheWeek, DayOfTheWeekIndex = r.DayOfTheWeekIndex }; break;
                case "DailyRegeneration": result = new Recurrence.DailyRegenerationPattern { Interval = interval }; break;
                case "WeeklyRegeneration": result = new Recurrence.WeeklyRegenerationPattern { Interval = interval }; break;
                case "MonthlyRegeneration": result = new Recurrence.MonthlyRegenerationPattern { Interval = interval }; break;
                case "YearlyRegeneration": result = new Recurrence.YearlyRegenerationPattern { Interval = interval }; break;
                default: throw ExchangeStore.Error(ServiceError.ErrorItemCorrupt, "Unknown recurrence pattern: " + r.Pattern);
            }
            // Dates come without a kind, as EWS reads a recurrence's xs:date values.
            result.StartDate = DateTime.SpecifyKind(startDate, DateTimeKind.Unspecified);
            result.EndDate = r.EndDate.HasValue ? DateTime.SpecifyKind(r.EndDate.Value.Date, DateTimeKind.Unspecified) : (DateTime?)null;
            result.NumberOfOccurrences = r.NumberOfOccurrences;
            return result;
        }
    }
}
