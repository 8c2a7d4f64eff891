/*
 * Adapts one native EWS Appointment to the AppointmentBase members, whose base versions either
 * throw NotImplementedException or are getter-only auto-properties that never get a value. The
 * constructor fixes the appointment and the owning service wrapper. Nothing is cached, so each
 * getter reads the native object when it is called and each setter writes straight into it. Calls
 * that produce new EWS objects go through the service wrapper's CreateWrapperFor overloads, which
 * pick the wrapper class by runtime type. CalendarActionResults, attendee collections and
 * occurrence data are returned as the native objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Delegates every member to the wrapped Appointment; the items that Copy and Move return and
    /// the response messages it creates are wrapped through the service.
    /// </summary>
    public class AppointmentWrapper : AppointmentBase, IServiceObjectWrapper
    {
        /// <summary>
        /// The one native appointment behind every member. It is readonly and set only in the
        /// constructor, so a wrapper never switches to another item.
        /// </summary>
        private readonly Appointment _appointment;

        /// <summary>
        /// Kept as the concrete AbstractExchangeServiceWrapper rather than ExchangeBaseService,
        /// because the protected internal CreateWrapperFor overloads are declared on that class.
        /// </summary>
        private readonly AbstractExchangeServiceWrapper _service;

        public AppointmentWrapper(Appointment appointment, AbstractExchangeServiceWrapper service)
        {
            // Both checks run before either field is assigned, so a null argument fails here
            // instead of as a NullReferenceException on the first delegated call.
            if (appointment == null) throw new ArgumentNullException(nameof(appointment));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _appointment = appointment;
            _service = service;
        }

        /// <summary>
        /// Hands out the wrapping service, not the native ExchangeService. A caller can pass it
        /// back to the static Bind helpers in AppointmentBase, which need an ExchangeBaseService.
        /// </summary>
        public override ExchangeBaseService Service => _service;

        /// <summary>
        /// Explicit interface implementation: the native object can be reached only through an
        /// IServiceObjectWrapper reference, never through an AppointmentWrapper or AppointmentBase
        /// variable.
        /// </summary>
        ServiceObject IServiceObjectWrapper.ServiceObject => _appointment;

        public override void Load() { _appointment.Load(); }

        public override void Load(PropertySet propertySet) { _appointment.Load(propertySet); }

        public override bool TryGetProperty(PropertyDefinitionBase propertyDefinition, out object propertyValue)
        {
            return _appointment.TryGetProperty(propertyDefinition, out propertyValue);
        }

        public override bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue)
        {
            // The out parameter is typed T, so this resolves to the native generic TryGetProperty
            // and not to the object overload.
            return _appointment.TryGetProperty(propertyDefinition, out propertyValue);
        }

        public override Collection<PropertyDefinitionBase> GetLoadedPropertyDefinitions()
        {
            // ToList copies the native definitions into a new list, and the Collection wraps that
            // copy. Adding to or removing from the returned collection therefore leaves the
            // appointment's own list untouched.
            return new Collection<PropertyDefinitionBase>(_appointment.GetLoadedPropertyDefinitions().ToList());
        }

        public override ItemId Id => _appointment.Id;

        public override FolderId ParentFolderId => _appointment.ParentFolderId;

        public override string ItemClass => _appointment.ItemClass;

        public override string Subject
        {
            get => _appointment.Subject;
            set => _appointment.Subject = value;
        }

        public override Sensitivity Sensitivity
        {
            get => _appointment.Sensitivity;
            set => _appointment.Sensitivity = value;
        }

        public override DateTime DateTimeCreated => _appointment.DateTimeCreated;

        public override DateTime LastModifiedTime => _appointment.LastModifiedTime;

        /// <summary>
        /// In EWS a property set through this wrapper stays local to the native object until one of
        /// these Save or Update calls sends it to the server.
        /// </summary>
        public override void Save() { _appointment.Save(); }

        public override void Save(FolderId parentFolderId) { _appointment.Save(parentFolderId); }

        public override void Save(WellKnownFolderName parentFolderName) { _appointment.Save(parentFolderName); }

        public override void Update(ConflictResolutionMode conflictResolutionMode) { _appointment.Update(conflictResolutionMode); }

        public override void Update(ConflictResolutionMode conflictResolutionMode, bool suppressReadReceipts) { _appointment.Update(conflictResolutionMode, suppressReadReceipts); }

        public override void Delete(DeleteMode deleteMode) { _appointment.Delete(deleteMode); }

        public override void Delete(DeleteMode deleteMode, bool suppressReadReceipts) { _appointment.Delete(deleteMode, suppressReadReceipts); }

        /// <summary>
        /// The copy goes through CreateWrapperFor(Item). For example, a copied Appointment matches
        /// the first as-cast and comes back as a new AppointmentWrapper typed as ItemBase, and a
        /// null copy stays null. Callers that need appointment members must cast the result.
        /// </summary>
        public override ItemBase Copy(FolderId destinationFolderId) => _service.CreateWrapperFor(_appointment.Copy(destinationFolderId));

        public override ItemBase Copy(WellKnownFolderName destinationFolderName) => _service.CreateWrapperFor(_appointment.Copy(destinationFolderName));

        /// <summary>
        /// Same dispatch as Copy. The returned wrapper holds the native object that Move returns,
        /// not this wrapper's _appointment.
        /// </summary>
        public override ItemBase Move(FolderId destinationFolderId) => _service.CreateWrapperFor(_appointment.Move(destinationFolderId));

        public override ItemBase Move(WellKnownFolderName destinationFolderName) => _service.CreateWrapperFor(_appointment.Move(destinationFolderName));

        public override void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            _appointment.SetExtendedProperty(extendedPropertyDefinition, value);
        }

        public override bool RemoveExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition)
        {
            return _appointment.RemoveExtendedProperty(extendedPropertyDefinition);
        }

        /// <summary>
        /// Setting Start or End changes only the local object. Duration, read through the native
        /// Duration property, reflects the server values once the appointment is loaded again.
        /// </summary>
        public override DateTime Start
        {
            get => _appointment.Start;
            set => _appointment.Start = value;
        }

        public override DateTime End
        {
            get => _appointment.End;
            set => _appointment.End = value;
        }

        public override TimeZoneInfo StartTimeZone
        {
            get => _appointment.StartTimeZone;
            set => _appointment.StartTimeZone = value;
        }

        public override TimeZoneInfo EndTimeZone
        {
            get => _appointment.EndTimeZone;
            set => _appointment.EndTimeZone = value;
        }

        public override string TimeZone => _appointment.TimeZone;

        public override TimeSpan Duration => _appointment.Duration;

        public override AppointmentType AppointmentType => _appointment.AppointmentType;

        public override int AppointmentSequenceNumber => _appointment.AppointmentSequenceNumber;

        public override bool IsMeeting => _appointment.IsMeeting;

        public override bool IsRecurring => _appointment.IsRecurring;

        public override bool IsCancelled => _appointment.IsCancelled;

        public override MeetingResponseType? MyResponseType => _appointment.MyResponseType;

        public override EmailAddress Organizer => _appointment.Organizer;

        public override AttendeeCollection RequiredAttendees => _appointment.RequiredAttendees;

        public override AttendeeCollection OptionalAttendees => _appointment.OptionalAttendees;

        public override AttendeeCollection Resources => _appointment.Resources;

        /// <summary>
        /// Replacing the recurrence on the native object takes effect on the server only through a
        /// later Update or Save.
        /// </summary>
        public override Recurrence Recurrence
        {
            get => _appointment.Recurrence;
            set => _appointment.Recurrence = value;
        }

        public override OccurrenceInfo FirstOccurrence => _appointment.FirstOccurrence;

        public override OccurrenceInfo LastOccurrence => _appointment.LastOccurrence;

        public override OccurrenceInfoCollection ModifiedOccurrences => _appointment.ModifiedOccurrences;

        public override DeletedOccurrenceInfoCollection DeletedOccurrences => _appointment.DeletedOccurrences;

        public override DateTime OriginalStart => _appointment.OriginalStart;

        public override string Location
        {
            get => _appointment.Location;
            set => _appointment.Location = value;
        }

        public override EnhancedLocation EnhancedLocation
        {
            get => _appointment.EnhancedLocation;
            set => _appointment.EnhancedLocation = value;
        }

        /// <summary>
        /// These overloads come from AppointmentBase and take a SendInvitationsMode, which decides
        /// whether attendees receive invitations. The Save overloads above without a mode are the
        /// ItemBase ones.
        /// </summary>
        public override void Save(SendInvitationsMode sendInvitationsMode) { _appointment.Save(sendInvitationsMode); }

        public override void Save(FolderId destinationFolderId, SendInvitationsMode sendInvitationsMode) { _appointment.Save(destinationFolderId, sendInvitationsMode); }

        public override void Save(WellKnownFolderName destinationFolderName, SendInvitationsMode sendInvitationsMode) { _appointment.Save(destinationFolderName, sendInvitationsMode); }

        /// <summary>
        /// The mode decides whether attendees get updates or cancellations when the changes are
        /// written.
        /// </summary>
        public override void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            _appointment.Update(conflictResolutionMode, sendInvitationsOrCancellationsMode);
        }

        /// <summary>
        /// Delete with a SendCancellationsMode; the two Delete overloads above take only a
        /// DeleteMode and optionally suppressReadReceipts.
        /// </summary>
        public override void Delete(DeleteMode deleteMode, SendCancellationsMode sendCancellationsMode) { _appointment.Delete(deleteMode, sendCancellationsMode); }

        /// <summary>
        /// Accept, AcceptTentatively and Decline act at once on the native appointment and return
        /// the native CalendarActionResults unwrapped.
        /// </summary>
        public override CalendarActionResults Accept(bool sendResponse) => _appointment.Accept(sendResponse);

        public override CalendarActionResults AcceptTentatively(bool sendResponse) => _appointment.AcceptTentatively(sendResponse);

        public override CalendarActionResults Decline(bool sendResponse) => _appointment.Decline(sendResponse);

        /// <summary>
        /// The generic CreateWrapperFor receives the native DeclineMeetingInvitationMessage, whose
        /// as-cast matches, and returns a DeclineMeetingInvitationMessageWrapper typed as
        /// CalendarResponseMessageBase&lt;MeetingResponseBase&gt;. The decline goes out only when
        /// Send or Save is called on that result.
        /// </summary>
        public override CalendarResponseMessageBase<MeetingResponseBase> CreateDeclineMessage() => _service.CreateWrapperFor(_appointment.CreateDeclineMessage());

        public override CalendarActionResults CancelMeeting() => _appointment.CancelMeeting();

        public override CalendarActionResults CancelMeeting(string cancellationMessageText) => _appointment.CancelMeeting(cancellationMessageText);

        public override void Forward(MessageBody bodyPrefix, IEnumerable<EmailAddress> toRecipients) { _appointment.Forward(bodyPrefix, toRecipients); }

        /// <summary>
        /// The params array is passed to the native params overload as the same array.
        /// </summary>
        public override void Forward(MessageBody bodyPrefix, params EmailAddress[] toRecipients) { _appointment.Forward(bodyPrefix, toRecipients); }

        public override void Reply(MessageBody bodyPrefix, bool replyAll) { _appointment.Reply(bodyPrefix, replyAll); }
    }
}
