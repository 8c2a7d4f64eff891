/*
 * Kinds of change a meeting notification reports about a meeting.
 */
namespace Tallerel.Interchange.Messaging
{
    public enum MessageChangeType
    {
        Created,
        Updated,
        Deleted
    }
}
