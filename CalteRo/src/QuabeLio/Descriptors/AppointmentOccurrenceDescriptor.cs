using CalteRo;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// One occurrence of a series, named by its original start; an exception when it was modified
    /// or deleted.
    /// </summary>
    public class AppointmentOccurrenceDescriptor : IAppointmentData
    {
        public DateTimeWithZone OriginalStartTime { get; set; }
        public bool IsException { get; set; }
        public bool IsDeleted { get; set; }
        public string Subject { get; set; }
        public DateTimeRangeWithZone Period { get; set; }
        public bool IsPublic { get; set; }
        public ParticipantDescriptor[] Participants { get; set; }
        /// <summary>
        /// Null when the occurrence has no number of its own; the master's then applies.
        /// </summary>
        public int? SequenceNumber { get; set; }

        /// <summary>
        /// The series' id narrowed to this occurrence by its original start.
        /// </summary>
        public AppointmentId GetAppointmentId(AppointmentDescriptor parent)
        {
            return new AppointmentId
            {
                ApplicationGuid = parent.Id.ApplicationGuid,
                EntryId = parent.Id.EntryId,
                GlobalAppointmentId = parent.Id.GlobalAppointmentId,
                OriginalOccurrenceStartTime = OriginalStartTime
            };
        }
    }
}
