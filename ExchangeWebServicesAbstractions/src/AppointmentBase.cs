using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents an appointment or a meeting. Use the <see cref="AppointmentWrapper"/> class to wrap a real Appointment.
    /// </summary>
    public abstract class AppointmentBase : ItemBase
    {
        /// <summary>
        /// Binds to an existing appointment and loads its first class properties.
        /// </summary>
        /// <param name="service">The service to use to bind to the appointment.</param>
        /// <param name="id">The Id of the appointment to bind to.</param>
        public static AppointmentBase Bind(ExchangeBaseService service, ItemId id)
        {
            return service.BindAppointment(id);
        }

        /// <summary>
        /// Binds to an existing appointment and loads the specified set of properties.
        /// </summary>
        /// <param name="service">The service to use to bind to the appointment.</param>
        /// <param name="id">The Id of the appointment to bind to.</param>
        /// <param name="propertySet">The set of properties to load.</param>
        public static AppointmentBase Bind(ExchangeBaseService service, ItemId id, PropertySet propertySet)
        {
            return service.BindAppointment(id, propertySet);
        }

        /// <summary>
        /// Binds to an occurrence of a recurring appointment by its one-based index.
        /// </summary>
        /// <param name="service">The service to use to bind to the occurrence.</param>
        /// <param name="recurringMasterId">The Id of the recurring master.</param>
        /// <param name="occurenceIndex">The index of the occurrence, starting at 1.</param>
        public static AppointmentBase BindToOccurrence(ExchangeBaseService service, ItemId recurringMasterId, int occurenceIndex)
        {
            return service.BindAppointmentToOccurrence(recurringMasterId, occurenceIndex);
        }

        /// <summary>
        /// Binds to an occurrence of a recurring appointment by its one-based index and loads the specified set of properties.
        /// </summary>
        /// <param name="service">The service to use to bind to the occurrence.</param>
        /// <param name="recurringMasterId">The Id of the recurring master.</param>
        /// <param name="occurenceIndex">The index of the occurrence, starting at 1.</param>
        /// <param name="propertySet">The set of properties to load.</param>
        public static AppointmentBase BindToOccurrence(ExchangeBaseService service, ItemId recurringMasterId, int occurenceIndex, PropertySet propertySet)
        {
            return service.BindAppointmentToOccurrence(recurringMasterId, occurenceIndex, propertySet);
        }

        /// <summary>
        /// Binds to the recurring master of an occurrence or exception.
        /// </summary>
        /// <param name="service">The service to use to bind to the recurring master.</param>
        /// <param name="occurrenceId">The Id of an occurrence of the series.</param>
        public static AppointmentBase BindToRecurringMaster(ExchangeBaseService service, ItemId occurrenceId)
        {
            return service.BindAppointmentToRecurringMaster(occurrenceId);
        }

        /// <summary>
        /// Binds to the recurring master of an occurrence or exception and loads the specified set of properties.
        /// </summary>
        /// <param name="service">The service to use to bind to the recurring master.</param>
        /// <param name="occurrenceId">The Id of an occurrence of the series.</param>
        /// <param name="propertySet">The set of properties to load.</param>
        public static AppointmentBase BindToRecurringMaster(ExchangeBaseService service, ItemId occurrenceId, PropertySet propertySet)
        {
            return service.BindAppointmentToRecurringMaster(occurrenceId, propertySet);
        }

        /// <summary>
        /// Gets or sets the start time of the appointment.
        /// </summary>
        public virtual DateTime Start
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets the end time of the appointment.
        /// </summary>
        public virtual DateTime End
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets the time zone of the start time.
        /// </summary>
        public virtual TimeZoneInfo StartTimeZone
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets the time zone of the end time.
        /// </summary>
        public virtual TimeZoneInfo EndTimeZone
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets the name of the time zone the appointment is defined in.
        /// </summary>
        public virtual string TimeZone { get; }

        /// <summary>
        /// Gets the duration of the appointment.
        /// </summary>
        public virtual TimeSpan Duration { get; }

        /// <summary>
        /// Gets the type of the appointment: single, occurrence, exception or recurring master.
        /// </summary>
        public virtual AppointmentType AppointmentType { get; }

        /// <summary>
        /// Gets the sequence number of the meeting, raised by the organizer on each update.
        /// </summary>
        public virtual int AppointmentSequenceNumber { get; }

        /// <summary>
        /// Gets a value indicating whether the appointment is a meeting.
        /// </summary>
        public virtual bool IsMeeting { get; }

        /// <summary>
        /// Gets a value indicating whether the appointment is part of a recurring series.
        /// </summary>
        public virtual bool IsRecurring { get; }

        /// <summary>
        /// Gets a value indicating whether the meeting has been cancelled.
        /// </summary>
        public virtual bool IsCancelled { get; }

        /// <summary>
        /// Gets the response of the mailbox owner to the meeting.
        /// </summary>
        public virtual MeetingResponseType? MyResponseType { get; }

        /// <summary>
        /// Gets the organizer of the meeting.
        /// </summary>
        public virtual EmailAddress Organizer { get; }

        /// <summary>
        /// Gets the required attendees of the meeting.
        /// </summary>
        public virtual AttendeeCollection RequiredAttendees { get; }

        /// <summary>
        /// Gets the optional attendees of the meeting.
        /// </summary>
        public virtual AttendeeCollection OptionalAttendees { get; }

        /// <summary>
        /// Gets the resources of the meeting.
        /// </summary>
        public virtual AttendeeCollection Resources { get; }

        /// <summary>
        /// Gets or sets the recurrence pattern of a recurring master.
        /// </summary>
        public virtual Recurrence Recurrence
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets the first occurrence of a recurring master.
        /// </summary>
        public virtual OccurrenceInfo FirstOccurrence { get; }

        /// <summary>
        /// Gets the last occurrence of a recurring master.
        /// </summary>
        public virtual OccurrenceInfo LastOccurrence { get; }

        /// <summary>
        /// Gets the modified occurrences of a recurring master.
        /// </summary>
        public virtual OccurrenceInfoCollection ModifiedOccurrences { get; }

        /// <summary>
        /// Gets the deleted occurrences of a recurring master.
        /// </summary>
        public virtual DeletedOccurrenceInfoCollection DeletedOccurrences { get; }

        /// <summary>
        /// Gets the original start time of an occurrence or exception.
        /// </summary>
        public virtual DateTime OriginalStart { get; }

        /// <summary>
        /// Gets or sets the location text of the appointment.
        /// </summary>
        public virtual string Location
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets the enhanced location of the appointment.
        /// </summary>
        public virtual EnhancedLocation EnhancedLocation
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Saves a new appointment in the default calendar, sending invitations as specified.
        /// </summary>
        public virtual void Save(SendInvitationsMode sendInvitationsMode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves a new appointment in the specified folder, sending invitations as specified.
        /// </summary>
        public virtual void Save(FolderId destinationFolderId, SendInvitationsMode sendInvitationsMode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves a new appointment in the specified well-known folder, sending invitations as specified.
        /// </summary>
        public virtual void Save(WellKnownFolderName destinationFolderName, SendInvitationsMode sendInvitationsMode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Applies the local changes of the appointment, sending invitations or cancellations as specified.
        /// </summary>
        public virtual void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes the appointment, sending cancellations as specified.
        /// </summary>
        public virtual void Delete(DeleteMode deleteMode, SendCancellationsMode sendCancellationsMode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Accepts the meeting.
        /// </summary>
        /// <param name="sendResponse">Whether to send a response to the organizer.</param>
        public virtual CalendarActionResults Accept(bool sendResponse)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Tentatively accepts the meeting.
        /// </summary>
        /// <param name="sendResponse">Whether to send a response to the organizer.</param>
        public virtual CalendarActionResults AcceptTentatively(bool sendResponse)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Declines the meeting.
        /// </summary>
        /// <param name="sendResponse">Whether to send a response to the organizer.</param>
        public virtual CalendarActionResults Decline(bool sendResponse)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Creates a decline response to the meeting, to be sent or saved.
        /// </summary>
        public virtual CalendarResponseMessageBase<MeetingResponseBase> CreateDeclineMessage()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Cancels the meeting and sends cancellations to the attendees.
        /// </summary>
        public virtual CalendarActionResults CancelMeeting()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Cancels the meeting and sends cancellations with the specified text to the attendees.
        /// </summary>
        public virtual CalendarActionResults CancelMeeting(string cancellationMessageText)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Forwards the appointment to the specified recipients.
        /// </summary>
        public virtual void Forward(MessageBody bodyPrefix, IEnumerable<EmailAddress> toRecipients)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Forwards the appointment to the specified recipients.
        /// </summary>
        public virtual void Forward(MessageBody bodyPrefix, params EmailAddress[] toRecipients)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Replies to the organizer, or to the organizer and all attendees.
        /// </summary>
        public virtual void Reply(MessageBody bodyPrefix, bool replyAll)
        {
            throw new NotImplementedException();
        }
    }
}
