using System;
using System.Collections.Generic;
using System.Linq;
using CalteRo;
using Newtonsoft.Json;
using SyreTor.Outlook;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// A single appointment, a series master or one occurrence as the booking system sees it. The
    /// content lives in Definition; Recurrence is null unless the appointment is recurring.
    /// </summary>
    public class AppointmentDescriptor : IAppointmentData
    {
        public AppointmentId Id { get; set; }
        public AppointmentDefinition Definition { get; set; }
        public RecurrenceDescriptor Recurrence { get; set; }
        /// <summary>
        /// The organizer.
        /// </summary>
        public ParticipantDescriptor Owner { get; set; }
        public string ParentEntryId { get; set; }
        public bool IsMeetingInvitation { get; set; }
        public bool IsOccurrence { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Built from an invitation rather than read from the organizer's calendar.
        /// </summary>
        public bool IsInferred { get; set; }

        [JsonIgnore]
        public bool IsRecurring { get { return Recurrence != null; } }

        [JsonIgnore]
        public string Subject { get { return Definition?.Subject; } }
        [JsonIgnore]
        public DateTimeRangeWithZone Period { get { return Definition?.Period; } }
        [JsonIgnore]
        public bool IsPublic { get { return Definition != null && Definition.IsPublic; } }
        [JsonIgnore]
        public ParticipantDescriptor[] Participants { get { return Definition?.Participants; } }
        [JsonIgnore]
        public int? SequenceNumber { get { return Definition?.SequenceNumber; } }

        public AppointmentId GetAppointmentId(AppointmentDescriptor descriptor)
        {
            return Id;
        }

        /// <summary>
        /// Every slot of the recurrence pattern in order, as the matching exception when there is
        /// one (deleted occurrences included) and otherwise as an occurrence with the master's
        /// content. Empty for a non-recurring appointment; endless for an infinite series.
        /// </summary>
        public IEnumerable<AppointmentOccurrenceDescriptor> GetOccurrences()
        {
            if (Recurrence == null)
            {
                return Enumerable.Empty<AppointmentOccurrenceDescriptor>();
            }

            var timeZone = Recurrence.StartTime.TimeZone;
            var exceptions = Recurrence.Exceptions ?? new AppointmentOccurrenceDescriptor[0];
            return new OutlookRecurrencePatternParser().ParseRecurrence(Recurrence, true).Select(slot =>
            {
                var originalStart = slot.Start.InTimeZone(timeZone);
                return exceptions.FirstOrDefault(x => x.OriginalStartTime == originalStart)
                    ?? new AppointmentOccurrenceDescriptor
                    {
                        OriginalStartTime = originalStart,
                        Period = new DateTimeRangeWithZone(originalStart, slot.End.InTimeZone(timeZone)),
                        Subject = Subject,
                        IsPublic = IsPublic,
                        Participants = Participants
                    };
            });
        }

        public string ToString(TimeZoneInfo timeZone)
        {
            var kind = !IsRecurring ? "Single" : (IsOccurrence ? "Occurrence" : "RecurrenceMaster");
            return string.Format("[{0}{1}: '{2}'|{3}|{4}]",
                kind,
                IsDeleted ? " (deleted)" : string.Empty,
                Subject ?? "<NULL>",
                Period?.ConvertToTimeZone(timeZone).ToTimeString(),
                Id);
        }

        public override string ToString()
        {
            return ToString(TimeZoneInfo.Utc);
        }
    }
}
