// Stand-in Exchange store: GetUserAvailability (free/busy) from the attendees' calendar files: one
// calendar event per item or occurrence in the time window, with the item's LegacyFreeBusyStatus.
// Cancelled meetings and deleted occurrences give none.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace Microsoft.Exchange.WebServices.Store
{
    /// <summary>
    /// Answers free/busy from the attendees' calendar files on disk rather than from a server, one
    /// AttendeeAvailability per attendee in the order given.
    /// </summary>
    internal static class StoreAvailability
    {
        public static GetUserAvailabilityResults GetUserAvailability(ExchangeService service, IEnumerable<AttendeeInfo> attendees, TimeWindow timeWindow, AvailabilityData requestedData)
        {
            ExchangeStore.Served(service);
            // The library's service can also return meeting suggestions; here only FreeBusy is
            // served, so Suggestions and FreeBusyAndSuggestions throw.
            if (requestedData != AvailabilityData.FreeBusy) throw service.NotServedException("GetUserAvailability " + requestedData);
            var start = timeWindow.StartTime.ToUniversalTime();
            var end = timeWindow.EndTime.ToUniversalTime();
            var results = new GetUserAvailabilityResults();
            foreach (var attendee in attendees)
            {
                var availability = new AttendeeAvailability { ViewType = FreeBusyViewType.FreeBusy };
                var mailbox = ExchangeStore.FindMailbox(attendee.SmtpAddress);
                if (mailbox == null)
                {
                    availability.Result = ServiceResult.Error;
                    availability.ErrorCode = ServiceError.ErrorNonExistentMailbox;
                    availability.ErrorMessage = "The SMTP address has no mailbox associated with it: " + attendee.SmtpAddress;
                    availability.ViewType = FreeBusyViewType.None;
                }
                else
                {
                    foreach (var calendarEvent in Events(mailbox, start, end).OrderBy(e => e.StartTime)) availability.CalendarEvents.Add(calendarEvent);
                }
                results.AttendeesAvailability.Add(availability);
            }
            return results;
        }

        static IEnumerable<CalendarEvent> Events(StoreMailbox mailbox, DateTime start, DateTime end)
        {
            foreach (var entry in mailbox.Entries(WellKnownFolderName.Calendar).Where(e => e.Item != null && !e.IsMessage && !e.Item.IsCancelled))
            {
                var periods = entry.Item.Recurrence == null
                    ? new[] { Tuple.Create(entry.Item.Start.ToUniversalTime(), entry.Item.End.ToUniversalTime()) }
                    : StoreRecurrence.Occurrences(entry).Where(o => !o.IsDeleted).Select(o => Tuple.Create(o.Start, o.End));
                foreach (var period in periods.Where(p => p.Item1 < end && p.Item2 > start))
                    yield return new CalendarEvent { StartTime = period.Item1, EndTime = period.Item2, FreeBusyStatus = entry.Item.LegacyFreeBusyStatus };
            }
        }
    }
}
