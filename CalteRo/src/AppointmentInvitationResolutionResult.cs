/*
 * Adds two read-only aliases that forward to the organizer and invitation appointment resolution
 * results of this partial class.
 */
using System;

namespace CalteRo
{
    public partial class AppointmentInvitationResolutionResult
    {
        public AppointmentResolutionResult OrganizerAppointment => OrganizerAppointmentResult;
        public AppointmentResolutionResult InviteeAppointment => InvitationAppointmentResult;
    }
}
