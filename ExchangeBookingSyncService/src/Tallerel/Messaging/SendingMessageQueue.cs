/*
 * Wraps one opened queue and sends each value as a serialized message.
 */
using System.Messaging;

namespace Tallerel.Messaging
{
    /// <summary>
    /// Puts messages of one type on their queue (see <see cref="SimpleMessageQueue.SenderFor{T}"/>).
    /// </summary>
    public class SendingMessageQueue<T> : DisposableObject
    {
        private readonly MessageQueue _queue;

        internal SendingMessageQueue(MessageQueue queue)
        {
            _queue = queue;
        }

        public void Send(T message)
        {
            // Locking on the queue sends concurrent Send calls one at a time through the same
            // MessageQueue instance.
            lock (_queue)
            {
                try
                {
                    _queue.Send(SimpleMessageQueue.ToMessage(message));
                }
                catch
                {
                    // Drops idle pooled broker connections before rethrowing, so the next Send
                    // connects anew instead of reusing a broken one.
                    SimpleMessageQueue.CloseIdleConnections();
                    throw;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _queue.Dispose();
                SimpleMessageQueue.CloseIdleConnections();
            }
        }
    }
}
