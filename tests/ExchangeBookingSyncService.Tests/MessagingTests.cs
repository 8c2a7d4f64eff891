using System;
using System.Collections.Concurrent;
using Tallerel.Messaging;
using Xunit;

namespace ExchangeBookingSyncService.Tests
{
    /// <summary>Needs RabbitMQ on localhost (.ci/rabbitmq), the broker behind Mono's System.Messaging.</summary>
    public class MessagingTests
    {
        public class Ping
        {
            public int Number { get; set; }
            public string Text { get; set; }
        }

        [Fact]
        public void A_message_sent_before_anyone_listens_arrives_on_the_queue_named_from_prefix_and_type()
        {
            var prefix = "tests" + Guid.NewGuid().ToString("N");
            var path = @".\private$\" + prefix + ".Ping";
            try
            {
                using (var receiver = SimpleMessageQueue.MessagesFor<Ping>(prefix))
                using (var sender = SimpleMessageQueue.SenderFor<Ping>(prefix))
                {
                    Assert.True(System.Messaging.MessageQueue.Exists(path));
                    sender.Send(new Ping { Number = 42, Text = "Grüße" });

                    var received = new BlockingCollection<Ping>();
                    receiver.MessageReceived += (o, args) => received.Add(args.Message);

                    Assert.True(received.TryTake(out var ping, TimeSpan.FromSeconds(20)), "no message arrived");
                    Assert.Equal(42, ping.Number);
                    Assert.Equal("Grüße", ping.Text);
                }
            }
            finally
            {
                System.Messaging.MessageQueue.Delete(path);
            }
        }
    }
}
