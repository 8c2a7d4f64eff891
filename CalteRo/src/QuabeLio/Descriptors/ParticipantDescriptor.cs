namespace QuabeLio.Descriptors
{
    /// <summary>
    /// An organizer or attendee, known by SMTP address, Exchange (EX) address or both.
    /// </summary>
    public class ParticipantDescriptor
    {
        public string SmtpAddress { get; set; }
        public string ExchangeAddress { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Company { get; set; }
        public ParticipantResponseType ResponseType { get; set; }
        public bool InvitationHasBeenSent { get; set; }
        /// <summary>
        /// Null when not known.
        /// </summary>
        public bool? IsExchangeResource { get; set; }

        public override string ToString()
        {
            return (SmtpAddress ?? ExchangeAddress) + " (" + ResponseType + ")";
        }
    }
}
