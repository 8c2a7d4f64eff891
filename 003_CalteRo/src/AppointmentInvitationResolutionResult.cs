using System;

namespace CalteRo
{
    /// <summary>
    /// Pairs the organizer's and the invitee's resolution of the same invitation; both parts are
    /// required, though either may itself be a failure or not found.
    /// </summary>
    public class AppointmentInvitationResolutionResult
    {
        public AppointmentResolutionResult OrganizerAppointment { get; }
        public AppointmentResolutionResult InviteeAppointment { get; }

        public AppointmentInvitationResolutionResult(AppointmentResolutionResult organizerAppointmentResolutionResult, AppointmentResolutionResult inviteeAppointmentResolutionResult)
        {
            OrganizerAppointment = organizerAppointmentResolutionResult ?? throw new ArgumentNullException(nameof(organizerAppointmentResolutionResult));
            InviteeAppointment = inviteeAppointmentResolutionResult ?? throw new ArgumentNullException(nameof(inviteeAppointmentResolutionResult));
        }
    }
}
