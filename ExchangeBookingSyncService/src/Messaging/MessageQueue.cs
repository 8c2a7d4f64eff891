/*
 * Pairs two queues named by a common prefix: one sends synchronization requests, the other
 * receives meeting notifications and republishes them as a .NET event. Enable opens both. If
 * either fails to open, it rethrows, unless the synchronization configuration is in dry-run mode;
 * then it logs the failure and leaves that queue null. IssueSyncSyncRequest turns an appointment
 * change into a request on the sending queue and skips sending in dry-run mode. Dispose releases
 * whichever queues were created.
 */
using System;
using System.Diagnostics;
using Tallerel;
using Tallerel.Interchange.Messaging;
using Tallerel.Messaging;
using CalteRo;
using QuabeLio.Descriptors;
using Microsoft.Exchange.WebServices.Data;
using ExchangeBookingSyncService.Configuration;

namespace ExchangeBookingSyncService.Messaging
{
	public class MessageQueue : IDisposable
	{
		#region Instance Constructors

		private MessageQueue(SendingMessageQueue<SyncRequestMessage> sendingQueue, ReceivingMessageQueue<MeetingNotificationMessage> receivingQueue)
		{
			_sendingQueue = sendingQueue;
			_receivingQueue = receivingQueue;
		}

		#endregion

		#region Static Fields / Constants

		/// <summary>
		/// Enable does not assign this field; it returns a new instance, so whoever calls Enable
		/// must store the result here if the static is to be used.
		/// </summary>
		public static MessageQueue Instance;

		#endregion

		#region Fields

		private readonly SendingMessageQueue<SyncRequestMessage> _sendingQueue;
		private readonly ReceivingMessageQueue<MeetingNotificationMessage> _receivingQueue;

		#endregion

		#region Events

		public event EventHandler<MeetingNotificationReceivedEventArgs> MeetingNotificationReceived;

		#endregion

		#region Methods

		private void PublishNotification(MeetingNotificationMessage message)
		{
			// The sender passed to handlers is the MessageQueue type object, not this instance, so
			// handlers cannot tell queue instances apart by sender.
			MeetingNotificationReceived?.Invoke(typeof(MessageQueue), new MeetingNotificationReceivedEventArgs { Message = message });
		}

		#endregion

		#region Static Methods

		public static MessageQueue Enable(string queuePrefix)
		{
			var stopwatch = Stopwatch.StartNew();

			Log.Info(UncategorizedLogEvents.Uncategorized_816, string.Format("Initializing message queues (prefix='{0}')....", queuePrefix));

			// Set to false by either catch block; it only chooses which summary log line is
			// written and does not stop construction.
			var synchronizationQueueSuccessfullyInitialized = true;
			ReceivingMessageQueue<MeetingNotificationMessage> receivingQueue = null;

			try
			{
				receivingQueue = SimpleMessageQueue.MessagesFor<MeetingNotificationMessage>(queuePrefix);
			}
			catch(Exception exception)
			{
				// The dry-run flag is read from configuration at the moment of failure; outside
				// dry run the exception propagates and no MessageQueue is returned.
				if(Configuration.Config.ReadSynchronizationConfiguration().DryRun == false)
				{
					Log.Error(UncategorizedLogEvents.Uncategorized_756, "Creation of message queue for receiving updates from TALLEREL BOOKING failed!! Error message: " + exception.Message);

					throw;
				}

				synchronizationQueueSuccessfullyInitialized = false;

				Log.Info(UncategorizedLogEvents.Uncategorized_817, "Creation of message queue for receiving updates from TALLEREL BOOKING failed!! Ignoring since running in dry-mode. Error message: " +
				         exception.Message);
			}

			SendingMessageQueue<SyncRequestMessage> sendingQueue = null;

			try
			{
				sendingQueue = SimpleMessageQueue.SenderFor<SyncRequestMessage>(queuePrefix);
			}
			catch(Exception exception)
			{
				if(Configuration.Config.ReadSynchronizationConfiguration().DryRun == false)
				{
					Log.Error(UncategorizedLogEvents.Uncategorized_757, "Creation of message queue for sending synchronization requests failed!! Error message: " + exception.Message);
					// The receiving queue was already opened but will never be owned by a
					// MessageQueue because of the rethrow, so it is released here to avoid leaking
					// it.
					receivingQueue?.Dispose();

					throw;
				}

				synchronizationQueueSuccessfullyInitialized = false;

				Log.Info(UncategorizedLogEvents.Uncategorized_818, "Creation of message queue for sending synchronization requests failed!! Ignoring since running in dry-mode. Error message: " +
				         exception.Message);
			}

			if(synchronizationQueueSuccessfullyInitialized)
			{
				Log.Info(UncategorizedLogEvents.Uncategorized_819, "Message queues were successfully initialized in " + stopwatch.ElapsedMilliseconds + " ms.");
			}
			else
			{
				Log.Info(UncategorizedLogEvents.Uncategorized_820, "Message queues were not properly initialized.");
			}

			// In dry run either queue may be null; Dispose tolerates this through its
			// null-conditional calls.
			var queues = new MessageQueue(sendingQueue, receivingQueue);

			if(receivingQueue != null)
			{
				// The lambda captures the new instance, so every message from the receiving queue
				// is forwarded through that instance's MeetingNotificationReceived event.
				receivingQueue.MessageReceived += (sender, args) => queues.PublishNotification(args.Message);
			}

			return queues;
		}

		public void IssueSyncSyncRequest(int tallerelPrincipalId, ChangeType changeType, AppointmentDescriptor descriptor, ExchangeAccount account)
		{
			// Dry run is checked before the sending queue is touched, which matters because Enable
			// may have left that queue null in dry run.
			if(Configuration.Config.ReadSynchronizationConfiguration().DryRun)
			{
				Log.Info(UncategorizedLogEvents.Uncategorized_821, account.FormatLogMessage("DryRun: Sync request skipped for: " + descriptor.ToString(TimeZoneInfo.Utc)));

				return;
			}

			var message = new SyncRequestMessage
				{
					PrincipalId = tallerelPrincipalId,
					Request = new SyncRequest { Appointment = descriptor, Action = changeType == ChangeType.Delete ? SyncAction.Delete : SyncAction.Update }
				};

			try
			{
				Log.Info(UncategorizedLogEvents.Uncategorized_822, account.FormatLogMessage(string.Format("Issuing {0} sync request for: {1}", message.Request.Action, descriptor.ToString(TimeZoneInfo.Utc))));

				_sendingQueue.Send(message);
			}
			catch(Exception exception)
			{
				// Send failures are logged and swallowed, so callers get no signal that the
				// request was not queued.
				Log.Error(UncategorizedLogEvents.Uncategorized_758, account.FormatLogMessage("An exception occur while issuing sync request for " + descriptor.ToString(TimeZoneInfo.Utc)), exception);
			}
		}

		#endregion

		#region Disposable Implementation

		public void Dispose()
		{
			_sendingQueue?.Dispose();
			_receivingQueue?.Dispose();
		}

		#endregion
	}
}
