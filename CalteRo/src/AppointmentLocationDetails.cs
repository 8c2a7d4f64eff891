/*
 * Mutable holder for a location's email address and display name.
 */
namespace CalteRo
{
    public class AppointmentLocationDetails
    {
        public AppointmentLocationDetails()
        {
        }

        public string EmailAddress { get; set; }

        public string DisplayName { get; set; }
    }
}
