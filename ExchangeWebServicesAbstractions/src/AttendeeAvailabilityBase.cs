using System.Collections.ObjectModel;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents a response to a request to get the availability of a specific attendee.
    /// </summary>
    public abstract class AttendeeAvailabilityBase : ServiceResponseBase
    {
        /// <summary>
        /// Gets the calendar events of the attendee for which the availability is requested.
        /// 
        /// CalendarEvent objects are always returned for attendees in the same organization as the requestor. CalendarEvent objects are also returned for attendees not in the same organization as the requester if the attendee has set availability to be public.
        /// </summary>
        public virtual Collection<CalendarEventBase> CalendarEvents { get; }

        /// <summary>
        /// Gets the type of view that was used to request the availability of the attendee.
        /// </summary>
        public virtual FreeBusyViewType ViewType { get; }

		/// <summary>
		/// Gets the merged status of the calendar events of the attendee for which the availability is requested.
		/// </summary>
        public virtual Collection<LegacyFreeBusyStatus> MergedFreeBusyStatus { get; }

        /// <summary>
        /// Gets the working hours of the attendee for which the availability is requested.
        /// 
        /// WorkingHours a read-only property.
        /// </summary>
        public virtual WorkingHours WorkingHours { get; }
    }
}
