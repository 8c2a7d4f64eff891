// Puts a message on one of the service's message queues, or takes the waiting ones off and prints
// them, as the booking application does. A queue is named <prefix>.<message type>; the body is the
// message's JSON. Needs RabbitMQ running (.ci/rabbitmq).
//   csharp -s examples/queue.csx send <prefix>.MeetingNotificationMessage < examples/notification.json
//   csharp -s examples/queue.csx receive <prefix>.SyncRequestMessage
LoadAssembly("System.Messaging");
using System.IO;
using System.Messaging;
using System.Text;

var output = Console.Out;
Console.SetOut(TextWriter.Null); // Mono's RabbitMQ provider writes a debug line per call
var path = @".\private$\" + Args[1];
var queue = MessageQueue.Exists(path) ? new MessageQueue(path) : MessageQueue.Create(path);
if (Args[0] == "send") {
	queue.Send(new Message { BodyStream = new MemoryStream(Encoding.UTF8.GetBytes(Console.In.ReadToEnd())) });
} else {
	try {
		while (true) {
			var message = queue.Receive(TimeSpan.FromSeconds(1));
			message.BodyStream.Position = 0;
			output.WriteLine(new StreamReader(message.BodyStream, Encoding.UTF8).ReadToEnd());
		}
	} catch (MessageQueueException) {
	}
}
output.Flush();
Environment.Exit(0); // the provider's broker connections would keep the process alive
