/*
 * Tells the booking application whether to update or delete its meeting.
 */
namespace Tallerel.Interchange.Messaging
{
    public enum SyncAction
    {
        Update,
        Delete
    }
}
