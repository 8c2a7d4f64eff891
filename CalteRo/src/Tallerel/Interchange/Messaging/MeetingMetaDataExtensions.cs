/*
 * Checks a meeting record against the current state of its appointment on the server, returning
 * false at the first mismatch in deletion state, participants, times, subject or privacy.
 */
using System;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using CalteRo;
using QuabeLio;
using QuabeLio.Descriptors;

namespace Tallerel.Interchange.Messaging
{
    public static class MeetingMetaDataExtensions
    {
        /// <summary>
        /// True when both are deleted (a deleted appointment or occurrence keeps no participants to
        /// compare); otherwise only when participants, times, subject and privacy all agree with the
        /// server appointment.
        /// </summary>
        public static bool IsInSyncWith(this Tallerel.Interchange.Messaging.MeetingMetaData meeting, CalteRo.AppointmentInstance appointment)
        {
            if (meeting.IsDeleted != appointment.IsDeleted)
            {
                return false;
            }

            if (meeting.IsDeleted) return true;

            // A meeting with no participants checked against an appointment with exactly one is
            // treated as organizer-only: that participant's SMTP address, else its Exchange
            // address, must equal the meeting's organizer address, compared case-sensitively.
            if (meeting.Participants.Count == 0 && appointment.Participants.Length == 1) {
                var organizer = appointment.Participants.Single();
                if (!(organizer.SmtpAddress ?? organizer.ExchangeAddress ?? string.Empty).Equals(meeting.OrganizerSmtpAddress)) {
                    return false;
                }
            } else {
                // In every other case, both the participant counts and the declined counts must
                // match.
                if (meeting.Participants.Count != appointment.Participants.Length) {
                    return false;
                }

                if (meeting.Participants.Count(x=> x.ResponseType == ParticipantResponseType.Declined) != appointment.Participants.Count(x=> x.ResponseType == ParticipantResponseType.Declined)) {
                    return false;
                }
            }

            // Every meeting participant must match some appointment participant by SMTP or
            // Exchange address, case-sensitively; a missing address on the appointment side counts
            // as empty and so never matches a non-empty one.
            if (meeting.Participants.Any(meetingParticipant => !appointment.Participants.Any(p =>
                (p.SmtpAddress ?? string.Empty).Equals(meetingParticipant.SmtpAddress)
                || (p.ExchangeAddress ?? string.Empty).Equals(meetingParticipant.ExchangeAddress))))
            {
                return false;
            }

            // Privacy is inverted between the two models: a private meeting must be a non-public
            // appointment.
            return
                meeting.StartUtc == appointment.Period.StartUtc &&
                meeting.EndUtc == appointment.Period.EndUtc &&
                meeting.Subject == appointment.Subject &&
                meeting.IsPrivate == !appointment.IsPublic;
        }
    }
}
