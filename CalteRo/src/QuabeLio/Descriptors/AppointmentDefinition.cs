using CalteRo;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// The content of an appointment; for a series, the content of its master.
    /// </summary>
    public class AppointmentDefinition
    {
        public string Subject { get; set; }
        public DateTimeRangeWithZone Period { get; set; }
        public bool IsPublic { get; set; }
        public ParticipantDescriptor[] Participants { get; set; }
        /// <summary>
        /// The iCalendar/iTIP SEQUENCE number; null for plain appointments.
        /// </summary>
        public int? SequenceNumber { get; set; }
    }
}
