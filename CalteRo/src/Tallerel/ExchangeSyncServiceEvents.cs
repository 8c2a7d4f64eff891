/*
 * Numbers the outcomes logged while resolving an invitee's appointment for a participant's period.
 */
namespace Tallerel
{
    /// <summary>
    /// Log events of the invitee resolution of an appointment period.
    /// </summary>
    public enum ExchangeSyncServiceEvents
    {
        /// <summary>
        /// Numbering starts at 1, and each later member takes the next number.
        /// </summary>
        ParticipantAppointmentPeriodAddInviteeAppointmentResolver = 1,
        ParticipantAppointmentPeriodAddInviteeIsRecurrenceMaster,
        ParticipantAppointmentPeriodAddInviteeInvitationNotSent,
        ParticipantAppointmentPeriodAddInviteeInvitationDeclined,
        ParticipantAppointmentPeriodAddInviteeCalendarNonExisting,
        ParticipantAppointmentPeriodAddInviteeUnknownResponseType,
        ParticipantAppointmentPeriodAddInviteeInviteeAppointmentNotFound,
        ParticipantAppointmentPeriodAddInviteeInviteeAppointmentFound,
        ParticipantAppointmentPeriodAddInviteeMailboxNonExisting,
        /// <summary>
        /// This is value 10; inserting or reordering members renumbers those after it.
        /// </summary>
        ParticipantAppointmentPeriodAddInviteeErrorOccurred
    }
}
