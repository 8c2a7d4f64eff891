/*
 * Event argument types: one carries the ExchangeAccount whose calendar items changed, the other an
 * item's new and previous ItemId.
 */
using System;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    public class CalendarItemsChangedEventArgs : EventArgs
    {
        public ExchangeAccount Account { get; set; }
    }

    public class CalendarItemIdChangedEventArgs : EventArgs
    {
        public ItemId ItemId { get; set; }
        public ItemId OldItemId { get; set; }
    }
}
