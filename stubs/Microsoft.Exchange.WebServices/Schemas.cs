// Stand-in for the EWS Managed API: property definitions, property sets and schemas.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    // Same values as ExchangeWebServicesAbstractions.PropertyDefinitionFlags, which reads
    // PropertyDefinition.Flags by reflection.
    [Flags]
    internal enum PropertyDefinitionFlags
    {
        None = 0x0, AutoInstantiateOnRead = 0x1, ReuseInstance = 0x2, CanSet = 0x4, CanUpdate = 0x8,
        CanDelete = 0x10, CanFind = 0x20, MustBeExplicitlyLoaded = 0x40, UpdateCollectionItems = 0x80
    }

    public abstract class PropertyDefinitionBase
    {
        public abstract ExchangeVersion Version { get; }
        public abstract Type Type { get; }
    }

    public class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(string name, Type type, ExchangeVersion version, PropertyDefinitionFlags flags = PropertyDefinitionFlags.None)
        {
            Name = name;
            Type = type;
            Version = version;
            Flags = flags;
        }

        public string Name { get; }
        public override Type Type { get; }
        public override ExchangeVersion Version { get; }
        internal PropertyDefinitionFlags Flags { get; }

        public override string ToString() => Name;
    }

    public sealed class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType) { Tag = tag; MapiType = mapiType; }
        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, int id, MapiPropertyType mapiType) { PropertySet = propertySet; Id = id; MapiType = mapiType; }
        public ExtendedPropertyDefinition(Guid propertySetId, string name, MapiPropertyType mapiType) { PropertySetId = propertySetId; Name = name; MapiType = mapiType; }

        public int? Tag { get; }
        public DefaultExtendedPropertySet? PropertySet { get; }
        public Guid? PropertySetId { get; }
        public string Name { get; }
        public int? Id { get; }
        public MapiPropertyType MapiType { get; }
        public override ExchangeVersion Version => ExchangeVersion.Exchange2007_SP1;

        public override Type Type
        {
            get
            {
                switch (MapiType)
                {
                    case MapiPropertyType.Binary: return typeof(byte[]);
                    case MapiPropertyType.Boolean: return typeof(bool);
                    case MapiPropertyType.Integer: return typeof(int);
                    case MapiPropertyType.Long: return typeof(long);
                    case MapiPropertyType.SystemTime: return typeof(DateTime);
                    case MapiPropertyType.StringArray: return typeof(string[]);
                    case MapiPropertyType.Double: return typeof(double);
                    default: return typeof(string);
                }
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as ExtendedPropertyDefinition;
            return other != null && Tag == other.Tag && PropertySet == other.PropertySet && PropertySetId == other.PropertySetId
                && Name == other.Name && Id == other.Id && MapiType == other.MapiType;
        }

        public override int GetHashCode() => (Tag ?? 0) ^ (Id ?? 0) ^ (Name?.GetHashCode() ?? 0) ^ (PropertySetId?.GetHashCode() ?? 0) ^ ((int?)PropertySet ?? -1) ^ ((int)MapiType << 16);

        public override string ToString()
            => Tag != null ? "0x" + Tag.Value.ToString("X4") + " (" + MapiType + ")"
            : (PropertySet?.ToString() ?? PropertySetId?.ToString()) + ":" + (Name ?? "0x" + Id?.ToString("X4")) + " (" + MapiType + ")";
    }

    public sealed class PropertySet : IEnumerable<PropertyDefinitionBase>
    {
        // Read and set by name through reflection (CalteRo.Extensions.AsReadOnly).
        private bool isReadOnly;
        private readonly List<PropertyDefinitionBase> additionalProperties = new List<PropertyDefinitionBase>();

        public static readonly PropertySet IdOnly = CreateReadOnly(BasePropertySet.IdOnly);
        public static readonly PropertySet FirstClassProperties = CreateReadOnly(BasePropertySet.FirstClassProperties);

        public PropertySet(BasePropertySet basePropertySet) { BasePropertySet = basePropertySet; }
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties) : this(basePropertySet, (IEnumerable<PropertyDefinitionBase>)additionalProperties) { }
        public PropertySet(BasePropertySet basePropertySet, IEnumerable<PropertyDefinitionBase> additionalProperties) : this(basePropertySet) { AddRange(additionalProperties); }

        private static PropertySet CreateReadOnly(BasePropertySet basePropertySet) => new PropertySet(basePropertySet) { isReadOnly = true };

        public BasePropertySet BasePropertySet
        {
            get => basePropertySet;
            set { ThrowIfReadOnly(); basePropertySet = value; }
        }
        private BasePropertySet basePropertySet;

        public int Count => additionalProperties.Count;

        public void Add(PropertyDefinitionBase property)
        {
            ThrowIfReadOnly();
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (!additionalProperties.Contains(property)) additionalProperties.Add(property);
        }

        public void AddRange(IEnumerable<PropertyDefinitionBase> properties)
        {
            if (properties == null) throw new ArgumentNullException(nameof(properties));
            foreach (var property in properties) Add(property);
        }

        public bool Contains(PropertyDefinitionBase property) => additionalProperties.Contains(property);

        private void ThrowIfReadOnly()
        {
            if (isReadOnly) throw new InvalidOperationException("This PropertySet is read-only and can't be modified.");
        }

        public IEnumerator<PropertyDefinitionBase> GetEnumerator() => additionalProperties.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => BasePropertySet + (Count == 0 ? string.Empty : " + " + string.Join(", ", additionalProperties));
    }

    public abstract class ServiceObjectSchema
    {
        internal static PropertyDefinition Define<T>(string name, ExchangeVersion version = ExchangeVersion.Exchange2007_SP1, PropertyDefinitionFlags flags = PropertyDefinitionFlags.None)
            => new PropertyDefinition(name, typeof(T), version, flags);
    }

    public class ItemSchema : ServiceObjectSchema
    {
        public static readonly PropertyDefinition Id = Define<ItemId>("Id");
        public static readonly PropertyDefinition ParentFolderId = Define<FolderId>("ParentFolderId");
        public static readonly PropertyDefinition ItemClass = Define<string>("ItemClass");
        public static readonly PropertyDefinition Subject = Define<string>("Subject");
        public static readonly PropertyDefinition Sensitivity = Define<Sensitivity>("Sensitivity");
        public static readonly PropertyDefinition DateTimeCreated = Define<DateTime>("DateTimeCreated");
        public static readonly PropertyDefinition LastModifiedTime = Define<DateTime>("LastModifiedTime");
        public static readonly PropertyDefinition IconIndex = Define<int>("IconIndex", ExchangeVersion.Exchange2013);
        public static readonly PropertyDefinition StoreEntryId = Define<byte[]>("StoreEntryId", ExchangeVersion.Exchange2010_SP2);
        public static readonly PropertyDefinition ArchiveTag = Define<string>("ArchiveTag", ExchangeVersion.Exchange2010_SP1);
        public static readonly PropertyDefinition InReplyTo = Define<string>("InReplyTo");
        public static readonly PropertyDefinition InternetMessageHeaders = Define<string>("InternetMessageHeaders");
        public static readonly PropertyDefinition PolicyTag = Define<string>("PolicyTag", ExchangeVersion.Exchange2010_SP1);
        public static readonly PropertyDefinition Preview = Define<string>("Preview", ExchangeVersion.Exchange2013);
        public static readonly PropertyDefinition RetentionDate = Define<DateTime>("RetentionDate", ExchangeVersion.Exchange2010_SP1);
    }

    public class AppointmentSchema : ItemSchema
    {
        public static readonly PropertyDefinition AppointmentType = Define<AppointmentType>("AppointmentType");
        public static readonly PropertyDefinition Start = Define<DateTime>("Start");
        public static readonly PropertyDefinition End = Define<DateTime>("End");
        public static readonly PropertyDefinition Duration = Define<TimeSpan>("Duration");
        public static readonly PropertyDefinition TimeZone = Define<string>("TimeZone");
        public static readonly PropertyDefinition StartTimeZone = Define<TimeZoneInfo>("StartTimeZone", ExchangeVersion.Exchange2010);
        public static readonly PropertyDefinition EndTimeZone = Define<TimeZoneInfo>("EndTimeZone", ExchangeVersion.Exchange2010);
        public static readonly PropertyDefinition Location = Define<string>("Location");
        public static readonly PropertyDefinition EnhancedLocation = Define<EnhancedLocation>("EnhancedLocation", ExchangeVersion.Exchange2013);
        public static readonly PropertyDefinition When = Define<string>("When");
        public static readonly PropertyDefinition IsMeeting = Define<bool>("IsMeeting");
        public static readonly PropertyDefinition IsRecurring = Define<bool>("IsRecurring");
        public static readonly PropertyDefinition IsCancelled = Define<bool>("IsCancelled");
        public static readonly PropertyDefinition MyResponseType = Define<MeetingResponseType>("MyResponseType");
        public static readonly PropertyDefinition Organizer = Define<EmailAddress>("Organizer");
        public static readonly PropertyDefinition RequiredAttendees = Define<AttendeeCollection>("RequiredAttendees");
        public static readonly PropertyDefinition OptionalAttendees = Define<AttendeeCollection>("OptionalAttendees");
        public static readonly PropertyDefinition Resources = Define<AttendeeCollection>("Resources");
        public static readonly PropertyDefinition AppointmentSequenceNumber = Define<int>("AppointmentSequenceNumber");
        public static readonly PropertyDefinition AppointmentReplyTime = Define<DateTime>("AppointmentReplyTime");
        public static readonly PropertyDefinition ICalUid = Define<string>("ICalUid");
        public static readonly PropertyDefinition OriginalStart = Define<DateTime>("OriginalStart");
        public static readonly PropertyDefinition Recurrence = Define<Recurrence>("Recurrence");
        public static readonly PropertyDefinition FirstOccurrence = Define<OccurrenceInfo>("FirstOccurrence");
        public static readonly PropertyDefinition LastOccurrence = Define<OccurrenceInfo>("LastOccurrence");
        public static readonly PropertyDefinition ModifiedOccurrences = Define<OccurrenceInfoCollection>("ModifiedOccurrences");
        public static readonly PropertyDefinition DeletedOccurrences = Define<DeletedOccurrenceInfoCollection>("DeletedOccurrences");
        public static readonly PropertyDefinition AdjacentMeetings = Define<ItemCollection<Appointment>>("AdjacentMeetings");
        public static readonly PropertyDefinition AdjacentMeetingCount = Define<int>("AdjacentMeetingCount");
        public static readonly PropertyDefinition ConflictingMeetings = Define<ItemCollection<Appointment>>("ConflictingMeetings");
        public static readonly PropertyDefinition ConflictingMeetingCount = Define<int>("ConflictingMeetingCount");
        public static readonly PropertyDefinition IsOnlineMeeting = Define<bool>("IsOnlineMeeting", ExchangeVersion.Exchange2013);
        public static readonly PropertyDefinition JoinOnlineMeetingUrl = Define<string>("JoinOnlineMeetingUrl", ExchangeVersion.Exchange2013);
        public static readonly PropertyDefinition OnlineMeetingSettings = Define<string>("OnlineMeetingSettings", ExchangeVersion.Exchange2013);
        public static readonly PropertyDefinition MeetingWorkspaceUrl = Define<string>("MeetingWorkspaceUrl");
        public static readonly PropertyDefinition NetShowUrl = Define<string>("NetShowUrl");
    }

    public class FolderSchema : ServiceObjectSchema
    {
        public static readonly PropertyDefinition Id = Define<FolderId>("Id");
        public static readonly PropertyDefinition DisplayName = Define<string>("DisplayName");
        public static readonly PropertyDefinition Permissions = Define<FolderPermissionCollection>("Permissions");
    }
}
