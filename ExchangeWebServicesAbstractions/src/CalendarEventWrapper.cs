/*
 * Exposes an EWS CalendarEvent through CalendarEventBase, reading each property from the wrapped
 * event on every access.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    public class CalendarEventWrapper : CalendarEventBase
    {
        private readonly CalendarEvent _evt;

        public override DateTime StartTime => _evt.StartTime;

        public override DateTime EndTime => _evt.EndTime;

        public override LegacyFreeBusyStatus FreeBusyStatus => _evt.FreeBusyStatus;

        public override CalendarEventDetails Details => _evt.Details;

        public CalendarEventWrapper(CalendarEvent evt)
        {
            // Rejecting null here keeps the property getters from failing later.
            if (evt == null) throw new ArgumentNullException(nameof(evt));

            _evt = evt;
        }
    }
}
