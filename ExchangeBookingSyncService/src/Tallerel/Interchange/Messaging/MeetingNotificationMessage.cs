namespace Tallerel.Interchange.Messaging
{
    /// <summary>
    /// Sent by the booking application when one of its meetings was created, changed or deleted.
    /// </summary>
    public class MeetingNotificationMessage
    {
        public MeetingMetaData Meeting { get; set; }
        public MessageChangeType ChangeType { get; set; }
    }
}
