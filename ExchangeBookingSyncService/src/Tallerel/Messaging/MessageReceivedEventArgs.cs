/*
 * Carries one deserialized queue message to handlers of a receive event.
 */
using System;

namespace Tallerel.Messaging
{
    public class MessageReceivedEventArgs<T> : EventArgs
    {
        public T Message { get; set; }
    }
}
