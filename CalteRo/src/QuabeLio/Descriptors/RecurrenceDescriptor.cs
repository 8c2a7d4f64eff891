using CalteRo;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// An Outlook recurrence pattern ([MS-OXOCAL] 2.2.1.44). Start and end times carry only a time
    /// of day, on the OLE zero date 1899-12-30, in the appointment's zone; the pattern dates are
    /// local dates in that zone.
    /// </summary>
    public class RecurrenceDescriptor
    {
        public RecurrenceType RecurrenceType { get; set; }
        public DateTimeWithZone StartTime { get; set; }
        public DateTimeWithZone EndTime { get; set; }
        /// <summary>
        /// Minutes from start to end of each occurrence.
        /// </summary>
        public int Duration { get; set; }
        /// <summary>
        /// Days for Daily, weeks for Weekly, months for the monthly and yearly kinds (12 for a
        /// yearly pattern).
        /// </summary>
        public int Interval { get; set; }
        public int DayOfMonth { get; set; }
        public int MonthOfYear { get; set; }
        public DaysOfWeek DayOfWeekMask { get; set; }
        /// <summary>
        /// Which of the matching days of the month: 1 to 4, or 5 for the last.
        /// </summary>
        public int Instance { get; set; }
        /// <summary>
        /// A task-style pattern whose next occurrence counts from the completion of the previous.
        /// </summary>
        public bool Regenerate { get; set; }
        public DateTimeWithZone PatternStartDate { get; set; }
        public DateTimeWithZone? PatternEndDate { get; set; }
        public bool IsInfiniteRecurrence { get; set; }
        public int NumberOfOccurrences { get; set; }
        /// <summary>
        /// Modified and deleted occurrences, ordered by original start.
        /// </summary>
        public AppointmentOccurrenceDescriptor[] Exceptions { get; set; }
    }
}
