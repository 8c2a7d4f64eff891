// Stand-in for the EWS Managed API: service objects (items, appointments, folders), their
// property bags, recurrence and occurrence information.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class ServiceObject
    {
        // What the server returned (or the caller set), keyed by definition; the stand-in
        // store fills it when it answers a bind.
        internal readonly Dictionary<PropertyDefinitionBase, object> PropertyBag = new Dictionary<PropertyDefinitionBase, object>();

        // The properties set or removed since the store loaded the object: what an update writes.
        internal readonly HashSet<PropertyDefinitionBase> ChangedProperties = new HashSet<PropertyDefinitionBase>();

        internal ServiceObject(ExchangeService service)
        {
            Service = service ?? throw new ArgumentNullException(nameof(service));
        }

        public ExchangeService Service { get; internal set; }

        public object this[PropertyDefinitionBase propertyDefinition] => GetValue<object>(propertyDefinition);

        internal T GetValue<T>(PropertyDefinitionBase propertyDefinition)
        {
            if (!PropertyBag.TryGetValue(propertyDefinition, out var value))
                throw new ServiceObjectPropertyException("This property was requested, but it wasn't returned by the server.", propertyDefinition);
            return (T)value;
        }

        internal T GetValueOrDefault<T>(PropertyDefinitionBase propertyDefinition)
            => PropertyBag.TryGetValue(propertyDefinition, out var value) ? (T)value : default(T);

        internal void SetValue(PropertyDefinitionBase propertyDefinition, object value)
        {
            PropertyBag[propertyDefinition] = value;
            ChangedProperties.Add(propertyDefinition);
        }

        public bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue)
        {
            if (PropertyBag.TryGetValue(propertyDefinition, out var value) && value is T typed)
            {
                propertyValue = typed;
                return true;
            }
            propertyValue = default(T);
            return false;
        }

        public IEnumerable<PropertyDefinitionBase> GetLoadedPropertyDefinitions() => PropertyBag.Keys.ToList();

        /// <summary>
        /// Load in this stub sends no request and goes to Service.NotServed, whereas in EWS it
        /// fetches the object's properties from the server into the property bag.
        /// </summary>
        public void Load() => Service.NotServed("Load");
        public void Load(PropertySet propertySet) => Service.NotServed("Load");
    }

    public class Item : ServiceObject
    {
        public Item(ExchangeService service) : base(service) { }

        public static Item Bind(ExchangeService service, ItemId id) => Bind(service, id, PropertySet.FirstClassProperties);
        public static Item Bind(ExchangeService service, ItemId id, PropertySet propertySet) => Store.StoreTrace.Call(service, "GetItem", new { ItemId = id, PropertySet = propertySet }, () => Store.StoreItems.Bind(service, id, propertySet));

        public ItemId Id => GetValueOrDefault<ItemId>(ItemSchema.Id);
        public FolderId ParentFolderId => GetValue<FolderId>(ItemSchema.ParentFolderId);
        public string ItemClass { get => GetValue<string>(ItemSchema.ItemClass); set => SetValue(ItemSchema.ItemClass, value); }
        public string Subject { get => GetValue<string>(ItemSchema.Subject); set => SetValue(ItemSchema.Subject, value); }
        public Sensitivity Sensitivity { get => GetValue<Sensitivity>(ItemSchema.Sensitivity); set => SetValue(ItemSchema.Sensitivity, value); }
        public DateTime DateTimeCreated => GetValue<DateTime>(ItemSchema.DateTimeCreated);
        public DateTime LastModifiedTime => GetValue<DateTime>(ItemSchema.LastModifiedTime);
        public bool IsNew => Id == null;

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value) => SetValue(extendedPropertyDefinition, value);
        public bool RemoveExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition)
        {
            ChangedProperties.Add(extendedPropertyDefinition);
            return PropertyBag.Remove(extendedPropertyDefinition);
        }

        public void Update(ConflictResolutionMode conflictResolutionMode) => Store.StoreTrace.Call(Service, "UpdateItem", new { ItemId = Id, ConflictResolution = conflictResolutionMode }, () => Store.StoreUpdates.UpdateItem(this));
        public void Update(ConflictResolutionMode conflictResolutionMode, bool suppressReadReceipts) => Service.NotServed("UpdateItem");
        /// <summary>
        /// Save, Delete, Copy and Move go to NotServed in this stub, where EWS would send
        /// CreateItem, DeleteItem, CopyItem or MoveItem; no item is created or changed and no Id is
        /// assigned.
        /// </summary>
        public void Save() => Service.NotServed("CreateItem");
        public void Save(FolderId parentFolderId) => Service.NotServed("CreateItem");
        public void Save(WellKnownFolderName parentFolderName) => Service.NotServed("CreateItem");
        public void Delete(DeleteMode deleteMode) => Service.NotServed("DeleteItem");
        public void Delete(DeleteMode deleteMode, bool suppressReadReceipts) => Service.NotServed("DeleteItem");
        public Item Copy(FolderId destinationFolderId) => Service.NotServed<Item>("CopyItem");
        public Item Copy(WellKnownFolderName destinationFolderName) => Service.NotServed<Item>("CopyItem");
        public Item Move(FolderId destinationFolderId) => Service.NotServed<Item>("MoveItem");
        public Item Move(WellKnownFolderName destinationFolderName) => Service.NotServed<Item>("MoveItem");

        public override string ToString() => GetType().Name + " " + Id;
    }

    public class Appointment : Item
    {
        public Appointment(ExchangeService service) : base(service) { }

        public static new Appointment Bind(ExchangeService service, ItemId id) => Bind(service, id, PropertySet.FirstClassProperties);
        public static new Appointment Bind(ExchangeService service, ItemId id, PropertySet propertySet) => Store.StoreTrace.Call(service, "GetItem", new { ItemId = id, PropertySet = propertySet }, () => Store.StoreItems.BindAppointment(service, id, propertySet));
        public static Appointment BindToOccurrence(ExchangeService service, ItemId recurringMasterId, int occurenceIndex) => BindToOccurrence(service, recurringMasterId, occurenceIndex, PropertySet.FirstClassProperties);
        public static Appointment BindToOccurrence(ExchangeService service, ItemId recurringMasterId, int occurenceIndex, PropertySet propertySet) => Store.StoreTrace.Call(service, "GetItem", new { RecurringMasterId = recurringMasterId, OccurrenceIndex = occurenceIndex, PropertySet = propertySet }, () => Store.StoreItems.BindToOccurrence(service, recurringMasterId, occurenceIndex, propertySet));
        public static Appointment BindToRecurringMaster(ExchangeService service, ItemId occurrenceId) => BindToRecurringMaster(service, occurrenceId, PropertySet.FirstClassProperties);
        public static Appointment BindToRecurringMaster(ExchangeService service, ItemId occurrenceId, PropertySet propertySet) => Store.StoreTrace.Call(service, "GetItem", new { OccurrenceId = occurrenceId, PropertySet = propertySet }, () => Store.StoreItems.BindToRecurringMaster(service, occurrenceId, propertySet));

        public AppointmentType AppointmentType => GetValue<AppointmentType>(AppointmentSchema.AppointmentType);
        public DateTime Start { get => GetValue<DateTime>(AppointmentSchema.Start); set => SetValue(AppointmentSchema.Start, value); }
        public DateTime End { get => GetValue<DateTime>(AppointmentSchema.End); set => SetValue(AppointmentSchema.End, value); }
        public TimeSpan Duration => GetValue<TimeSpan>(AppointmentSchema.Duration);
        public string TimeZone => GetValue<string>(AppointmentSchema.TimeZone);
        public TimeZoneInfo StartTimeZone { get => GetValue<TimeZoneInfo>(AppointmentSchema.StartTimeZone); set => SetValue(AppointmentSchema.StartTimeZone, value); }
        public TimeZoneInfo EndTimeZone { get => GetValue<TimeZoneInfo>(AppointmentSchema.EndTimeZone); set => SetValue(AppointmentSchema.EndTimeZone, value); }
        public string Location { get => GetValue<string>(AppointmentSchema.Location); set => SetValue(AppointmentSchema.Location, value); }
        public EnhancedLocation EnhancedLocation { get => GetValue<EnhancedLocation>(AppointmentSchema.EnhancedLocation); set => SetValue(AppointmentSchema.EnhancedLocation, value); }
        public bool IsMeeting => GetValue<bool>(AppointmentSchema.IsMeeting);
        public bool IsRecurring => GetValue<bool>(AppointmentSchema.IsRecurring);
        public bool IsCancelled => GetValue<bool>(AppointmentSchema.IsCancelled);
        public MeetingResponseType MyResponseType => GetValue<MeetingResponseType>(AppointmentSchema.MyResponseType);
        public EmailAddress Organizer => GetValue<EmailAddress>(AppointmentSchema.Organizer);
        public AttendeeCollection RequiredAttendees => GetValue<AttendeeCollection>(AppointmentSchema.RequiredAttendees);
        public AttendeeCollection OptionalAttendees => GetValue<AttendeeCollection>(AppointmentSchema.OptionalAttendees);
        public AttendeeCollection Resources => GetValue<AttendeeCollection>(AppointmentSchema.Resources);
        public int AppointmentSequenceNumber => GetValue<int>(AppointmentSchema.AppointmentSequenceNumber);
        public string ICalUid => GetValue<string>(AppointmentSchema.ICalUid);
        public DateTime OriginalStart => GetValue<DateTime>(AppointmentSchema.OriginalStart);
        public Recurrence Recurrence { get => GetValue<Recurrence>(AppointmentSchema.Recurrence); set => SetValue(AppointmentSchema.Recurrence, value); }
        public OccurrenceInfo FirstOccurrence => GetValue<OccurrenceInfo>(AppointmentSchema.FirstOccurrence);
        public OccurrenceInfo LastOccurrence => GetValue<OccurrenceInfo>(AppointmentSchema.LastOccurrence);
        public OccurrenceInfoCollection ModifiedOccurrences => GetValue<OccurrenceInfoCollection>(AppointmentSchema.ModifiedOccurrences);
        public DeletedOccurrenceInfoCollection DeletedOccurrences => GetValue<DeletedOccurrenceInfoCollection>(AppointmentSchema.DeletedOccurrences);

        /// <summary>
        /// Saving an appointment goes to NotServed here, unlike EWS, which creates it with
        /// CreateItem and sends invitations according to the mode.
        /// </summary>
        public void Save(SendInvitationsMode sendInvitationsMode) => Service.NotServed("CreateItem");
        public void Save(FolderId destinationFolderId, SendInvitationsMode sendInvitationsMode) => Service.NotServed("CreateItem");
        public void Save(WellKnownFolderName destinationFolderName, SendInvitationsMode sendInvitationsMode) => Service.NotServed("CreateItem");
        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode) => Store.StoreTrace.Call(Service, "UpdateItem", new { ItemId = Id, ConflictResolution = conflictResolutionMode, SendMeetingInvitationsOrCancellations = sendInvitationsOrCancellationsMode }, () => Store.StoreUpdates.UpdateItem(this));
        public void Delete(DeleteMode deleteMode, SendCancellationsMode sendCancellationsMode) => Service.NotServed("DeleteItem");
        /// <summary>
        /// Accept, tentative accept, decline, cancel, forward and reply all go to NotServed in this
        /// stub, while in EWS each sends a response or message to the server.
        /// </summary>
        public CalendarActionResults Accept(bool sendResponse) => Service.NotServed<CalendarActionResults>("Accept");
        public CalendarActionResults AcceptTentatively(bool sendResponse) => Service.NotServed<CalendarActionResults>("AcceptTentatively");
        public CalendarActionResults Decline(bool sendResponse) => Service.NotServed<CalendarActionResults>("Decline");
        public DeclineMeetingInvitationMessage CreateDeclineMessage() => new DeclineMeetingInvitationMessage(this);
        public CalendarActionResults CancelMeeting() => Service.NotServed<CalendarActionResults>("CancelMeeting");
        public CalendarActionResults CancelMeeting(string cancellationMessageText) => Service.NotServed<CalendarActionResults>("CancelMeeting");
        public void Forward(MessageBody bodyPrefix, params EmailAddress[] toRecipients) => Service.NotServed("Forward");
        public void Forward(MessageBody bodyPrefix, IEnumerable<EmailAddress> toRecipients) => Service.NotServed("Forward");
        public void Reply(MessageBody bodyPrefix, bool replyAll) => Service.NotServed("Reply");
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service) { }

        public static new EmailMessage Bind(ExchangeService service, ItemId id) => service.NotServed<EmailMessage>("EmailMessage.Bind");
        public static new EmailMessage Bind(ExchangeService service, ItemId id, PropertySet propertySet) => service.NotServed<EmailMessage>("EmailMessage.Bind");
    }

    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service) { }

        /// <summary>
        /// Contact.Bind goes to NotServed in this stub rather than issuing GetItem as in EWS.
        /// </summary>
        public static new Contact Bind(ExchangeService service, ItemId id, PropertySet propertySet) => service.NotServed<Contact>("Contact.Bind");
    }

    public class Persona : Item
    {
        public Persona(ExchangeService service) : base(service) { }

        /// <summary>
        /// Persona.Bind goes to NotServed in this stub rather than fetching the persona as in EWS.
        /// </summary>
        public static new Persona Bind(ExchangeService service, ItemId id) => service.NotServed<Persona>("Persona.Bind");
        public static new Persona Bind(ExchangeService service, ItemId id, PropertySet propertySet) => service.NotServed<Persona>("Persona.Bind");

        public string PersonaType { get; internal set; }
    }

    public sealed class ItemCollection<TItem> : IEnumerable<TItem> where TItem : Item
    {
        private readonly List<TItem> items = new List<TItem>();

        internal ItemCollection() { }
        internal ItemCollection(IEnumerable<TItem> items) { this.items.AddRange(items); }

        public int Count => items.Count;
        public TItem this[int index] => items[index];
        public IEnumerator<TItem> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Folder : ServiceObject
    {
        public Folder(ExchangeService service) : base(service) { }

        public static Folder Bind(ExchangeService service, FolderId id) => Bind(service, id, PropertySet.FirstClassProperties);
        public static Folder Bind(ExchangeService service, WellKnownFolderName name) => Bind(service, new FolderId(name), PropertySet.FirstClassProperties);
        public static Folder Bind(ExchangeService service, FolderId id, PropertySet propertySet) => Store.StoreTrace.Call(service, "GetFolder", new { FolderId = id, PropertySet = propertySet }, () => Store.StoreFolders.Bind(service, id, propertySet));
        public static Folder Bind(ExchangeService service, WellKnownFolderName name, PropertySet propertySet) => Bind(service, new FolderId(name), propertySet);

        public FolderId Id => GetValueOrDefault<FolderId>(FolderSchema.Id);
        public string DisplayName { get => GetValue<string>(FolderSchema.DisplayName); set => SetValue(FolderSchema.DisplayName, value); }
        public FolderPermissionCollection Permissions => GetValue<FolderPermissionCollection>(FolderSchema.Permissions);

        /// <summary>
        /// Folder.Update goes to NotServed here; in EWS it writes changed folder properties with
        /// UpdateFolder.
        /// </summary>
        public void Update() => Service.NotServed("UpdateFolder");
    }

    public class CalendarFolder : Folder
    {
        public CalendarFolder(ExchangeService service) : base(service) { }

        public FindItemsResults<Appointment> FindAppointments(CalendarView view) => Service.FindAppointments(Id, view);
    }

    public class FolderPermission
    {
        public FolderPermission() { }
        public FolderPermission(UserId userId, FolderPermissionLevel permissionLevel) { UserId = userId; PermissionLevel = permissionLevel; }

        public UserId UserId { get; set; }
        public FolderPermissionLevel PermissionLevel { get; set; }
    }

    public sealed class FolderPermissionCollection : Collection<FolderPermission>
    {
    }

    public class UserConfiguration
    {
        public UserConfiguration(ExchangeService service)
        {
            Service = service ?? throw new ArgumentNullException(nameof(service));
        }

        internal ExchangeService Service { get; }

        public static UserConfiguration Bind(ExchangeService service, string name, FolderId parentFolderId, UserConfigurationProperties properties) => Store.StoreTrace.Call(service, "GetUserConfiguration", new { UserConfigurationName = name, FolderId = parentFolderId, UserConfigurationProperties = properties }, () => Store.StoreFolders.BindUserConfiguration(service, name, parentFolderId, properties));
        public static UserConfiguration Bind(ExchangeService service, string name, WellKnownFolderName parentFolderName, UserConfigurationProperties properties) => Bind(service, name, new FolderId(parentFolderName), properties);

        public string Name { get; internal set; }
        public FolderId ParentFolderId { get; internal set; }
        public ItemId ItemId { get; internal set; }
        public UserConfigurationDictionary Dictionary { get; } = new UserConfigurationDictionary();

        public void Save(string name, FolderId parentFolderId) => Store.StoreTrace.Call(Service, "CreateUserConfiguration", new { UserConfigurationName = name, FolderId = parentFolderId }, () => Store.StoreFolders.SaveUserConfiguration(this, name, parentFolderId));
        public void Save(string name, WellKnownFolderName parentFolderName) => Save(name, new FolderId(parentFolderName));
        public void Update() => Store.StoreTrace.Call(Service, "UpdateUserConfiguration", new { UserConfigurationName = Name, FolderId = ParentFolderId }, () => Store.StoreFolders.UpdateUserConfiguration(this));
        /// <summary>
        /// Delete goes to NotServed in this stub, while the EWS method removes the configuration
        /// with DeleteUserConfiguration.
        /// </summary>
        public void Delete() => Service.NotServed("DeleteUserConfiguration");
    }

    public sealed class UserConfigurationDictionary : IEnumerable<KeyValuePair<object, object>>
    {
        private readonly Dictionary<object, object> dictionary = new Dictionary<object, object>();

        /// <summary>
        /// The stub stores a value of any type under any key; the EWS dictionary accepts only a
        /// fixed set of entry types and throws for others.
        /// </summary>
        public object this[object key] { get => dictionary[key]; set => dictionary[key] = value; }
        public bool Remove(object key) => dictionary.Remove(key);
        public IEnumerator<KeyValuePair<object, object>> GetEnumerator() => dictionary.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class EnhancedLocation
    {
        public EnhancedLocation() { }
        public EnhancedLocation(string displayName) { DisplayName = displayName; }
        public EnhancedLocation(string displayName, string annotation) : this(displayName) { Annotation = annotation; }
        public EnhancedLocation(string displayName, string annotation, PersonaPostalAddress personaPostalAddress) : this(displayName, annotation) { PersonaPostalAddress = personaPostalAddress; }

        public string DisplayName { get; set; }
        public string Annotation { get; set; }
        public PersonaPostalAddress PersonaPostalAddress { get; set; }
    }

    public class PersonaPostalAddress
    {
        // The coordinates are nullable fields: ManagedEwsTypeActivator clears them by name through reflection.
        private double? latitude;
        private double? longitude;
        private double? accuracy;
        private double? altitude;
        private double? altitudeAccuracy;

        public PersonaPostalAddress() { }

        public PersonaPostalAddress(string street, string city, string state, string country, string postalCode, string postOfficeBox,
            LocationSource locationSource, string locationUri, string formattedAddress,
            double latitude, double longitude, double accuracy, double altitude, double altitudeAccuracy)
        {
            Street = street;
            City = city;
            State = state;
            Country = country;
            PostalCode = postalCode;
            PostOfficeBox = postOfficeBox;
            Source = locationSource;
            Uri = locationUri;
            FormattedAddress = formattedAddress;
            this.latitude = latitude;
            this.longitude = longitude;
            this.accuracy = accuracy;
            this.altitude = altitude;
            this.altitudeAccuracy = altitudeAccuracy;
        }

        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
        public string PostOfficeBox { get; set; }
        public LocationSource Source { get; set; }
        public string Uri { get; set; }
        public string FormattedAddress { get; set; }
        public double? Latitude { get => latitude; set => latitude = value; }
        public double? Longitude { get => longitude; set => longitude = value; }
        public double? Accuracy { get => accuracy; set => accuracy = value; }
        public double? Altitude { get => altitude; set => altitude = value; }
        public double? AltitudeAccuracy { get => altitudeAccuracy; set => altitudeAccuracy = value; }
    }

    public abstract class Recurrence
    {
        internal Recurrence() { }

        public DateTime StartDate { get; set; }
        /// <summary>
        /// In this stub EndDate and NumberOfOccurrences are independent, so both can be set at
        /// once; in EWS setting either one clears the other.
        /// </summary>
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// The stub accepts zero or negative counts, which the EWS setter rejects with an
        /// ArgumentException.
        /// </summary>
        public int? NumberOfOccurrences { get; set; }
        public bool HasEnd => EndDate.HasValue || NumberOfOccurrences.HasValue;

        public abstract class IntervalPattern : Recurrence
        {
            internal IntervalPattern() { }

            /// <summary>
            /// The stub accepts any interval, while the EWS setter throws an ArgumentException for
            /// values below 1.
            /// </summary>
            public int Interval { get; set; } = 1;
        }

        public sealed class DailyPattern : IntervalPattern { }

        public sealed class WeeklyPattern : IntervalPattern
        {
            public DayOfTheWeekCollection DaysOfTheWeek { get; } = new DayOfTheWeekCollection();
        }

        public sealed class MonthlyPattern : IntervalPattern
        {
            public int DayOfMonth { get; set; }
        }

        public sealed class RelativeMonthlyPattern : IntervalPattern
        {
            public DayOfTheWeek DayOfTheWeek { get; set; }
            public DayOfTheWeekIndex DayOfTheWeekIndex { get; set; }
        }

        public sealed class YearlyPattern : Recurrence
        {
            public Month Month { get; set; }
            public int DayOfMonth { get; set; }
        }

        public sealed class RelativeYearlyPattern : Recurrence
        {
            public Month Month { get; set; }
            public DayOfTheWeek DayOfTheWeek { get; set; }
            public DayOfTheWeekIndex DayOfTheWeekIndex { get; set; }
        }

        public sealed class DailyRegenerationPattern : IntervalPattern { }

        public sealed class WeeklyRegenerationPattern : IntervalPattern { }

        public sealed class MonthlyRegenerationPattern : IntervalPattern { }

        public sealed class YearlyRegenerationPattern : IntervalPattern { }
    }

    public sealed class DayOfTheWeekCollection : IEnumerable<DayOfTheWeek>
    {
        private readonly List<DayOfTheWeek> days = new List<DayOfTheWeek>();

        public void Add(DayOfTheWeek dayOfTheWeek) { if (!days.Contains(dayOfTheWeek)) days.Add(dayOfTheWeek); }
        public IEnumerator<DayOfTheWeek> GetEnumerator() => days.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class OccurrenceInfo
    {
        internal OccurrenceInfo(ItemId itemId, DateTime start, DateTime end, DateTime originalStart)
        {
            ItemId = itemId;
            Start = start;
            End = end;
            OriginalStart = originalStart;
        }

        public ItemId ItemId { get; }
        public DateTime Start { get; }
        public DateTime End { get; }
        public DateTime OriginalStart { get; }
    }

    public sealed class OccurrenceInfoCollection : IEnumerable<OccurrenceInfo>
    {
        private readonly List<OccurrenceInfo> items;

        internal OccurrenceInfoCollection(IEnumerable<OccurrenceInfo> items) { this.items = items.ToList(); }

        public int Count => items.Count;
        public OccurrenceInfo this[int index] => items[index];
        public IEnumerator<OccurrenceInfo> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class DeletedOccurrenceInfo
    {
        internal DeletedOccurrenceInfo(DateTime originalStart) { OriginalStart = originalStart; }

        public DateTime OriginalStart { get; }
    }

    public sealed class DeletedOccurrenceInfoCollection : IEnumerable<DeletedOccurrenceInfo>
    {
        private readonly List<DeletedOccurrenceInfo> items;

        internal DeletedOccurrenceInfoCollection(IEnumerable<DeletedOccurrenceInfo> items) { this.items = items.ToList(); }

        public int Count => items.Count;
        public DeletedOccurrenceInfo this[int index] => items[index];
        public IEnumerator<DeletedOccurrenceInfo> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class MessageBody
    {
        public MessageBody() { }
        public MessageBody(BodyType bodyType, string text) { BodyType = bodyType; Text = text; }

        public BodyType BodyType { get; set; }
        public string Text { get; set; }
    }

    public sealed class CalendarActionResults
    {
        internal CalendarActionResults(Appointment appointment) { Appointment = appointment; }

        public Appointment Appointment { get; }
    }

    public abstract class CalendarResponseMessage<TMessage>
    {
        internal CalendarResponseMessage(Item referenceItem) { ReferenceItem = referenceItem; }

        internal Item ReferenceItem { get; }

        /// <summary>
        /// Every save or send of a response message goes to NotServed through the reference item's
        /// service in this stub, whereas in EWS they create the response with CreateItem.
        /// </summary>
        public CalendarActionResults Save() => ReferenceItem.Service.NotServed<CalendarActionResults>("CreateItem");
        public CalendarActionResults Save(FolderId destinationFolderId) => ReferenceItem.Service.NotServed<CalendarActionResults>("CreateItem");
        public CalendarActionResults Save(WellKnownFolderName destinationFolderName) => ReferenceItem.Service.NotServed<CalendarActionResults>("CreateItem");
        public CalendarActionResults Send() => ReferenceItem.Service.NotServed<CalendarActionResults>("CreateItem");
        public CalendarActionResults SendAndSaveCopy() => ReferenceItem.Service.NotServed<CalendarActionResults>("CreateItem");
        public CalendarActionResults SendAndSaveCopy(FolderId destinationFolderId) => ReferenceItem.Service.NotServed<CalendarActionResults>("CreateItem");
        public CalendarActionResults SendAndSaveCopy(WellKnownFolderName destinationFolderName) => ReferenceItem.Service.NotServed<CalendarActionResults>("CreateItem");

        public MessageBody Body { get; set; }
    }

    public sealed class DeclineMeetingInvitationMessage : CalendarResponseMessage<MeetingResponse>
    {
        internal DeclineMeetingInvitationMessage(Item referenceItem) : base(referenceItem) { }
    }

    public class MeetingResponse : EmailMessage
    {
        public MeetingResponse(ExchangeService service) : base(service) { }
    }

    public abstract class Attachment
    {
        public string Id { get; internal set; }
        public string Name { get; set; }
    }
}
