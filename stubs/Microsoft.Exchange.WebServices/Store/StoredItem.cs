// Stand-in Exchange store: the JSON form of one item, <mailbox>/<folder>/<ItemId>.json.
// Times are UTC; enums are written by name; the clean global object id is hex.
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json.Linq;

namespace Microsoft.Exchange.WebServices.Store
{
    internal sealed class StoredItem
    {
        public string ItemClass { get; set; }
        public string Subject { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string StartTimeZone { get; set; }
        public string EndTimeZone { get; set; }
        public StoredAddress Organizer { get; set; }
        public List<StoredAttendee> RequiredAttendees { get; set; } = new List<StoredAttendee>();
        public List<StoredAttendee> OptionalAttendees { get; set; } = new List<StoredAttendee>();
        public List<StoredAttendee> Resources { get; set; } = new List<StoredAttendee>();
        public string Location { get; set; }
        public EnhancedLocation EnhancedLocation { get; set; }
        /// <summary>
        /// The Locations extended property: a JSON array (or a string holding one).
        /// </summary>
        public JToken Locations { get; set; }
        public string CleanGlobalObjectId { get; set; }
        public StoredRecurrence Recurrence { get; set; }
        public List<StoredOccurrence> ModifiedOccurrences { get; set; } = new List<StoredOccurrence>();
        public List<DateTime> DeletedOccurrences { get; set; } = new List<DateTime>();
        public int AppointmentSequenceNumber { get; set; }
        public DateTime? DateTimeCreated { get; set; }
        public Sensitivity Sensitivity { get; set; }
        public bool IsCancelled { get; set; }
        public LegacyFreeBusyStatus LegacyFreeBusyStatus { get; set; } = LegacyFreeBusyStatus.Busy;
    }

    internal class StoredAddress
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string RoutingType { get; set; } = ExchangeStore.SmtpRoutingType;
    }

    internal sealed class StoredAttendee : StoredAddress
    {
        public MeetingResponseType? ResponseType { get; set; }
    }

    /// <summary>
    /// An entry of the calendar folder's permissions; without an address, the default entry.
    /// </summary>
    internal sealed class StoredPermission : StoredAddress
    {
        public FolderPermissionLevel PermissionLevel { get; set; }
    }

    internal sealed class StoredRecurrence
    {
        /// <summary>
        /// Daily, Weekly, Monthly, RelativeMonthly, Yearly, RelativeYearly, DailyRegeneration,
        /// WeeklyRegeneration, MonthlyRegeneration or YearlyRegeneration.
        /// </summary>
        public string Pattern { get; set; }
        public int Interval { get; set; } = 1;
        public List<DayOfTheWeek> DaysOfTheWeek { get; set; } = new List<DayOfTheWeek>();
        public int DayOfMonth { get; set; }
        public DayOfTheWeek DayOfTheWeek { get; set; }
        public DayOfTheWeekIndex DayOfTheWeekIndex { get; set; }
        public Month Month { get; set; } = Month.January;
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? NumberOfOccurrences { get; set; }
    }

    /// <summary>
    /// A modified occurrence (an exception): which occurrence it replaces, and what differs.
    /// </summary>
    internal sealed class StoredOccurrence
    {
        public DateTime OriginalStart { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
    }

    /// <summary>
    /// Optional <mailbox>/Mailbox.json: what autodiscover and name resolution answer.
    /// </summary>
    internal sealed class StoredMailboxSettings
    {
        public string DisplayName { get; set; }
        public List<string> Aliases { get; set; } = new List<string>();
        public string GroupingInformation { get; set; }
        public string Version { get; set; }
        public List<StoredPermission> CalendarPermissions { get; set; } = new List<StoredPermission>();
    }
}
