/*
 * Event payload that carries one received meeting notification to handlers of MessageQueue's
 * notification event.
 */
using System;
using Tallerel.Interchange.Messaging;

namespace ExchangeBookingSyncService.Messaging
{
	public class MeetingNotificationReceivedEventArgs : EventArgs
	{
		#region Properties

		public MeetingNotificationMessage Message { get; set; }

		#endregion
	}
}
