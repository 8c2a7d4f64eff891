using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    /// <summary>
    /// Reads of appointment properties that tolerate properties which were not loaded: each
    /// returns null, false or a default instead of throwing.
    /// </summary>
    public static class AppointmentBaseExtensions
    {
        /// <summary>
        /// PidLidGlobalObjectId: unlike the clean id, it carries the original date of an
        /// exception or orphaned instance.
        /// </summary>
        private static readonly ExtendedPropertyDefinition PidLidGlobalObjectId = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Meeting, 0x03, MapiPropertyType.Binary);

        /// <summary>
        /// The clean global object id as upper-case hex, or null when it was not loaded.
        /// </summary>
        public static string GetCleanGlobalObjectId(this AppointmentBase appointment)
        {
            return appointment.TryGetProperty(ExchangeWebServicesAbstractions.Helpers.ExtendedProperties.PidLidCleanGlobalObjectId, out byte[] id) && id != null
                ? BitConverter.ToString(id).Replace("-", string.Empty)
                : null;
        }

        /// <summary>
        /// Null for a single appointment or a recurring master. An occurrence or exception, and an
        /// orphaned instance, gives the UTC start it had in the series. When that start was not
        /// loaded for an exception, this throws InvalidOperationException if asked to, and returns
        /// null otherwise.
        /// </summary>
        public static DateTime? GetOriginalOccurrenceStartUtc(this AppointmentBase appointment, bool throwOnError = false)
        {
            var type = GetAppointmentType(appointment);
            if (type == AppointmentType.RecurringMaster || (type == AppointmentType.Single && !appointment.IsOrphaned()))
            {
                return null;
            }

            if (appointment.TryGetProperty(AppointmentSchema.OriginalStart, out DateTime originalStart))
            {
                return ToUtc(originalStart);
            }

            // An occurrence has not been moved, so its start is its original start.
            if (type == AppointmentType.Occurrence && appointment.TryGetProperty(AppointmentSchema.Start, out DateTime start))
            {
                return ToUtc(start);
            }

            if (throwOnError)
            {
                throw new InvalidOperationException("The original start of the " + type + " was not loaded: " + appointment.GetSubject());
            }

            return null;
        }

        /// <summary>
        /// A single appointment whose global object id names one instance of a series: the
        /// mailbox got an invitation to that instance only, so no master exists here.
        /// </summary>
        public static bool IsOrphaned(this AppointmentBase appointment)
        {
            return GetAppointmentType(appointment) == AppointmentType.Single
                && appointment.TryGetProperty(PidLidGlobalObjectId, out byte[] globalObjectId)
                && globalObjectId != null
                && globalObjectId.Length >= 20
                && (globalObjectId[16] != 0 || globalObjectId[17] != 0 || globalObjectId[18] != 0 || globalObjectId[19] != 0);
        }

        /// <summary>
        /// True for a master, an occurrence or an exception of a series.
        /// </summary>
        public static bool IsRecurrence(this AppointmentBase appointment)
        {
            return GetAppointmentType(appointment) != AppointmentType.Single;
        }

        /// <summary>
        /// A meeting in an attendee's calendar, received from its organizer.
        /// </summary>
        public static bool IsMeetingInvitation(this AppointmentBase appointment)
        {
            var status = appointment.GetMeetingStatus();
            return status == MeetingStatus.MeetingReceived || status == MeetingStatus.MeetingReceivedAndCanceled;
        }

        public static EmailAddress GetOrganizer(this AppointmentBase appointment)
        {
            return appointment.TryGetProperty(AppointmentSchema.Organizer, out EmailAddress organizer) ? organizer : null;
        }

        public static string GetOrganizerAddress(this AppointmentBase appointment)
        {
            return appointment.GetOrganizer()?.Address;
        }

        public static string GetSubject(this AppointmentBase appointment)
        {
            return appointment.TryGetProperty(ItemSchema.Subject, out string subject) ? subject : null;
        }

        /// <summary>
        /// Built from the flags the MeetingStatus values combine: meeting (1), received from an
        /// organizer other than the mailbox (2) and cancelled (4).
        /// </summary>
        public static MeetingStatus GetMeetingStatus(this AppointmentBase appointment)
        {
            if (!appointment.TryGetProperty(AppointmentSchema.IsMeeting, out bool isMeeting) || !isMeeting)
            {
                return MeetingStatus.NonMeeting;
            }

            var isReceived = appointment.TryGetProperty(AppointmentSchema.MyResponseType, out MeetingResponseType responseType)
                && responseType != MeetingResponseType.Organizer;
            var isCancelled = appointment.TryGetProperty(AppointmentSchema.IsCancelled, out bool cancelled) && cancelled;
            return (MeetingStatus)((int)MeetingStatus.Meeting | (isReceived ? 2 : 0) | (isCancelled ? 4 : 0));
        }

        /// <summary>
        /// Required and optional attendees, then resources; lists that were not loaded are
        /// skipped.
        /// </summary>
        public static IEnumerable<Attendee> GetAllAttendees(this AppointmentBase appointment)
        {
            var result = new List<Attendee>();
            foreach (var property in new PropertyDefinitionBase[] { AppointmentSchema.RequiredAttendees, AppointmentSchema.OptionalAttendees, AppointmentSchema.Resources })
            {
                if (appointment.TryGetProperty(property, out AttendeeCollection attendees) && attendees != null)
                {
                    result.AddRange(attendees);
                }
            }

            return result;
        }

        /// <summary>
        /// The properties the item holds, as an IdOnly set with each loaded property added.
        /// </summary>
        public static PropertySet GetRequestedPropertySet(this ServiceObjectBase item)
        {
            return new PropertySet(BasePropertySet.IdOnly, item.GetLoadedPropertyDefinitions());
        }

        /// <summary>
        /// One line for logs: subject, period, type, organizer and item id; verbose adds the
        /// global id, original occurrence start and meeting status.
        /// </summary>
        public static string ToSummary(this AppointmentBase appointment, bool verbose = false)
        {
            if (appointment == null)
            {
                return "<null>";
            }

            var summary = new StringBuilder();
            summary.Append("Subject: '").Append(appointment.GetSubject()).Append("'");
            if (appointment.TryGetProperty(AppointmentSchema.Start, out DateTime start))
            {
                summary.Append(", Start: ").Append(start.ToString("u"));
            }
            if (appointment.TryGetProperty(AppointmentSchema.End, out DateTime end))
            {
                summary.Append(", End: ").Append(end.ToString("u"));
            }
            summary.Append(", Type: ").Append(GetAppointmentType(appointment));
            summary.Append(", Organizer: ").Append(appointment.GetOrganizerAddress() ?? "N/A");
            summary.Append(", EwsId: ").Append(appointment.TryGetProperty(ItemSchema.Id, out ItemId id) ? id?.UniqueId : "N/A");
            if (verbose)
            {
                summary.Append(", CleanGlobalObjectId: ").Append(appointment.GetCleanGlobalObjectId() ?? "N/A");
                summary.Append(", OriginalOccurrenceStartUtc: ").Append(appointment.GetOriginalOccurrenceStartUtc()?.ToString("u") ?? "N/A");
                summary.Append(", MeetingStatus: ").Append(appointment.GetMeetingStatus());
            }

            return summary.ToString();
        }

        private static AppointmentType GetAppointmentType(AppointmentBase appointment)
        {
            return appointment.TryGetProperty(AppointmentSchema.AppointmentType, out AppointmentType type) ? type : AppointmentType.Single;
        }

        private static DateTime ToUtc(DateTime time)
        {
            return time.Kind == DateTimeKind.Utc ? time : time.ToUniversalTime();
        }
    }
}
