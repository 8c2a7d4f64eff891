/*
 * Raises CalendarItemsChanged, with empty arguments, for whatever sender is passed to Publish.
 */
using System;

namespace CalteRo
{
	internal class CalendarEventPublisher
	{

		public event EventHandler CalendarItemsChanged;

		internal void Publish(object sender)
		{
			var handlers = CalendarItemsChanged;
			handlers?.Invoke(sender, EventArgs.Empty);
		}
	}
}
