/*
 * Event data for one published appointment change: its place in its change set, the calendar
 * owner, the EWS and clean global ids, the change type and, where there is one, the appointment.
 * ToString renders it for logs.
 */
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using System;
using ChangeType = Microsoft.Exchange.WebServices.Data.ChangeType;
 
namespace CalteRo
{
    public class AppointmentChangedEventArgs : EventArgs
    {
        public string ChangeSetId { get; internal set; }
        public int ChangeSetSize { get; internal set; }
        public int ChangeSequenceNumber { get; internal set; }

        public string CalendarOwnerSmtpAddress { get; set; }
        public ItemId Id { get; set; }
        public CleanGlobalObjectId CleanGlobalObjectId { get; set; } 
        public ChangeType ChangeType { get; set; }

        public AppointmentBase Appointment { get; set; }        
 
        public override string ToString()
        {
            var changeSetDetails = $"{ChangeSequenceNumber}/{ChangeSetSize} ({ChangeSetId})";

            // Deletes print the ids instead of an appointment summary, because a delete can be
            // published without an Appointment, e.g. "[2/3 (setId), Type:Delete, EwsId: …,
            // CleanGlobalObjectId: …]".
            return ChangeType != ChangeType.Delete
                ? $"[{changeSetDetails}, Type:{ChangeType}, {Appointment.ToSummary(true)}]"
                : $"[{changeSetDetails}, Type:{ChangeType}, EwsId: {Id}, CleanGlobalObjectId: {CleanGlobalObjectId}]";
        }
    }
}
