using System;
using System.IO;
using System.Messaging;
using System.Reflection;
using System.Text;
using Tallerel.Serialization;

namespace Tallerel.Messaging
{
    /// <summary>
    /// Opens the message queues shared by the applications of one installation: one private queue per
    /// message type, named "&lt;prefix&gt;.&lt;message type name&gt;" and created when missing. A message
    /// travels as its JSON (UTF-8) in the message body.
    /// </summary>
    public static class SimpleMessageQueue
    {
        public static ReceivingMessageQueue<T> MessagesFor<T>(string queuePrefix)
        {
            return new ReceivingMessageQueue<T>(Open<T>(queuePrefix));
        }

        public static SendingMessageQueue<T> SenderFor<T>(string queuePrefix)
        {
            return new SendingMessageQueue<T>(Open<T>(queuePrefix));
        }

        private static MessageQueue Open<T>(string queuePrefix)
        {
            var path = @".\private$\" + queuePrefix + "." + typeof(T).Name;

            return MessageQueue.Exists(path) ? new MessageQueue(path) : MessageQueue.Create(path);
        }

        internal static Message ToMessage<T>(T message)
        {
            return new Message { BodyStream = new MemoryStream(Encoding.UTF8.GetBytes(Serializer.JsonSerialize(message))) };
        }

        internal static T FromMessage<T>(Message message)
        {
            var body = message.BodyStream;
            body.Position = 0;
            using (var reader = new StreamReader(body, Encoding.UTF8))
            {
                return Serializer.JsonDeserialize<T>(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// Under Mono, System.Messaging runs over RabbitMQ (Mono's default messaging provider), which keeps
        /// every broker connection it opened in a pool and never closes or renews it: the connection threads
        /// are foreground threads and would keep the process alive after the service stops, and a connection
        /// the broker dropped (e.g. on restart) would fail every later call. Closes the connections that are
        /// idle in that pool, so the next call connects anew; elsewhere does nothing.
        /// </summary>
        internal static void CloseIdleConnections()
        {
            const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

            var locator = Type.GetType("Mono.Messaging.MessagingProviderLocator, Mono.Messaging");
            var provider = locator?.GetMethod("GetProvider")?.Invoke(null, null);
            var contextPool = provider?.GetType().GetField("contextPool", Private)?.GetValue(provider);
            var pool = contextPool?.GetType().GetField("pool", Private)?.GetValue(contextPool);
            var dequeue = pool?.GetType().GetMethod("Dequeue");
            if (dequeue == null)
            {
                return;
            }

            object context;
            while ((context = dequeue.Invoke(pool, null)) != null)
            {
                try
                {
                    context.GetType().GetMethod("Dispose", Private, null, new[] { typeof(bool) }, null)?.Invoke(context, new object[] { true });
                }
                catch (TargetInvocationException)
                {
                    // The broker had already dropped the connection.
                }
            }
        }
    }
}
