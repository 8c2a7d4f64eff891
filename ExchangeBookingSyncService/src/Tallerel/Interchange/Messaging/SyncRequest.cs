using QuabeLio.Descriptors;

namespace Tallerel.Interchange.Messaging
{
    /// <summary>
    /// Asks the booking application to bring its meeting in line with the Exchange appointment.
    /// </summary>
    public class SyncRequest
    {
        public AppointmentDescriptor Appointment { get; set; }
        public SyncAction Action { get; set; }
    }
}
