namespace Tallerel.Interchange.Messaging
{
    /// <summary>
    /// A sync request on behalf of the booking system user that owns the meeting.
    /// </summary>
    public class SyncRequestMessage
    {
        public int PrincipalId { get; set; }
        public SyncRequest Request { get; set; }
    }
}
