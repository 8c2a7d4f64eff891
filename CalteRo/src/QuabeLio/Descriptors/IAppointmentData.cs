using CalteRo;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// What a single appointment, a series or one of its occurrences tells about itself.
    /// </summary>
    public interface IAppointmentData
    {
        string Subject { get; }
        DateTimeRangeWithZone Period { get; }
        bool IsPublic { get; }
        ParticipantDescriptor[] Participants { get; }
        bool IsDeleted { get; }
        int? SequenceNumber { get; }

        AppointmentId GetAppointmentId(AppointmentDescriptor descriptor);
    }
}
