using System;
using System.Collections.Generic;
using QuabeLio.Descriptors;

namespace Tallerel.Interchange.Messaging
{
    /// <summary>
    /// A meeting as the booking system stores it: one reservation, or one occurrence of a
    /// recurring reservation, with its Exchange ids and its Outlook participants.
    /// </summary>
    public class MeetingMetaData
    {
        /// <summary>
        /// The reservation id.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// The clean global object id of the Exchange appointment.
        /// </summary>
        public string ICalUid { get; set; }
        public string EwsId { get; set; }
        public DateTime? OriginalOccurenceStartUtc { get; set; }
        public int OwnerId { get; set; }
        public string OrganizerSmtpAddress { get; set; }
        public bool IsPrivate { get; set; }
        public DateTime StartUtc { get; set; }
        public DateTime EndUtc { get; set; }
        public string Subject { get; set; }
        public bool IsDeleted { get; set; }
        public List<ParticipantDescriptor> Participants { get; set; } = new List<ParticipantDescriptor>();

        public override string ToString()
        {
            return string.Format("meeting #{0} '{1}' ({2:yyyy-MM-dd HH:mm}-{3:yyyy-MM-dd HH:mm} UTC{4})",
                Id, Subject, StartUtc, EndUtc, IsDeleted ? ", deleted" : string.Empty);
        }
    }
}
