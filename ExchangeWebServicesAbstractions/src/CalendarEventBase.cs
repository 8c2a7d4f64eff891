using System;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents the base of a CalendarEvent. Use the <see cref="CalendarEventWrapper"/> class to wrap a real implementation of CalendarEvent.
    /// </summary>
    public abstract class CalendarEventBase
    {
        /// <summary>
        /// Gets the start time of the event.
        /// </summary>
        public virtual DateTime StartTime { get; }

        /// <summary>
        /// Gets the end time of the event.
        /// </summary>
        public virtual DateTime EndTime { get; }

        /// <summary>
        /// Gets the status of the calendar event.
        /// </summary>
        public virtual LegacyFreeBusyStatus FreeBusyStatus { get; }

        /// <summary>
        /// Gets the details associated with the calendar event of the attendee for which the availability is requested.
        /// 
        /// The CalendarEventDetails object is only returned for attendees in the same organization as the requestor if the requestor has one of the following permission levels in the target user's calendar:
        /// * The requestor is the organizer of the meeting.
        /// * The requestor is a delegate and has the rights to read all meeting details.
        /// * The requestor has the permission level Reviewer or higher.
        /// 
        /// If the requestor's permissions are not sufficient to read the details, but the requestor is in the same organization as the attendee, no CalendarEventDetails are returned. Instead, the LegacyFreeBusyStatus contains a value of InternalTrap, and the details are stored in the Microsoft Exchange InternalTrap folder.
        /// 
        /// If the attendee is not in the same organization, the values of ID and IsPrivate are still returned, but the Subject and Location members are Null, and Attachments is empty.
        /// </summary>
        public virtual CalendarEventDetails Details { get; }

    }
}
