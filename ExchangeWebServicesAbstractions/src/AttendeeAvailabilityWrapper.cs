/*
 * Adapts an EWS AttendeeAvailability response to AttendeeAvailabilityBase: every member reads
 * straight through to the wrapped response, except CalendarEvents, which is rebuilt once as a
 * collection of CalendarEventWrapper objects.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    public class AttendeeAvailabilityWrapper : AttendeeAvailabilityBase
    {
        private readonly AttendeeAvailability _response;

        /// <summary>
        /// Built at most once; later reads return the same collection, so changes to the response's
        /// events after the first access are not seen through this property.
        /// </summary>
        private readonly Lazy<Collection<CalendarEventBase>> _calendarEvents;

        public AttendeeAvailabilityWrapper(AttendeeAvailability response)
        {
            if (response == null) throw new ArgumentNullException(nameof(response));
            _response = response;
            
            // Each CalendarEvent is wrapped, in order, into a new list; a response with three
            // events yields a three-item collection of wrappers.
            _calendarEvents = new Lazy<Collection<CalendarEventBase>>(() => new Collection<CalendarEventBase>(_response.CalendarEvents.Select(x => (CalendarEventBase)new CalendarEventWrapper(x)).ToList()));
        }

        public override Collection<CalendarEventBase> CalendarEvents => _calendarEvents.Value;

        public override Collection<LegacyFreeBusyStatus> MergedFreeBusyStatus => _response.MergedFreeBusyStatus;

        public override FreeBusyViewType ViewType => _response.ViewType;

        public override WorkingHours WorkingHours => _response.WorkingHours;

        public override ServiceResult Result => _response.Result;

        public override ServiceError ErrorCode => _response.ErrorCode;

        public override string ErrorMessage => _response.ErrorMessage;

        public override System.Collections.Generic.IDictionary<string, string> ErrorDetails => _response.ErrorDetails;

        public override Collection<PropertyDefinitionBase> ErrorProperties => _response.ErrorProperties;
    }

}
