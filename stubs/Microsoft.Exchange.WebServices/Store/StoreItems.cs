// Stand-in Exchange store: turns stored items into the EWS items a bind, find or sync returns,
// with only the requested properties loaded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Exchange.WebServices.Store
{
    internal static class StoreItems
    {
        const string cleanGlobalObjectIdHeader = "040000008200E00074C5B7101A82E008";

        internal static readonly ExtendedPropertyDefinition PidLidCleanGlobalObjectId = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Meeting, 0x23, MapiPropertyType.Binary);
        internal static readonly ExtendedPropertyDefinition PidLidGlobalObjectId = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Meeting, 0x3, MapiPropertyType.Binary);
        internal static readonly ExtendedPropertyDefinition PidLidAppointmentStateFlags = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, 0x8217, MapiPropertyType.Integer);
        internal static readonly ExtendedPropertyDefinition PidTagCreationTime = new ExtendedPropertyDefinition(0x3007, MapiPropertyType.SystemTime);
        internal static readonly ExtendedPropertyDefinition Locations = new ExtendedPropertyDefinition(new Guid("00020329-0000-0000-C000-000000000046"), "Locations", MapiPropertyType.String);

        /// <summary>
        /// Loaded only when asked for by name, as Exchange does.
        /// </summary>
        static readonly HashSet<PropertyDefinitionBase> notFirstClass = new HashSet<PropertyDefinitionBase>
        {
            AppointmentSchema.StartTimeZone, AppointmentSchema.EndTimeZone, AppointmentSchema.EnhancedLocation, AppointmentSchema.OriginalStart,
            PidLidCleanGlobalObjectId, PidLidGlobalObjectId, PidLidAppointmentStateFlags, PidTagCreationTime, Locations
        };

        static readonly HashSet<PropertyDefinitionBase> recurrenceProperties = new HashSet<PropertyDefinitionBase>
        {
            AppointmentSchema.Recurrence, AppointmentSchema.FirstOccurrence, AppointmentSchema.LastOccurrence,
            AppointmentSchema.ModifiedOccurrences, AppointmentSchema.DeletedOccurrences
        };

        /// <summary>
        /// The item behind an id in the given mailboxes: a stored item or an occurrence of one.
        /// Throws the ServiceResponseException Exchange answers with.
        /// </summary>
        public static Item Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            foreach (var mailbox in ExchangeStore.MailboxesFor(service))
            {
                if (StoreRecurrence.TryParseOccurrenceId(id.UniqueId, out var masterId, out var originalStart))
                {
                    var master = mailbox.Find(masterId, WellKnownFolderName.Calendar, WellKnownFolderName.DeletedItems);
                    if (master == null) continue;
                    var occurrence = StoreRecurrence.Occurrences(RequireItem(master)).FirstOrDefault(o => o.OriginalStart == originalStart);
                    if (occurrence == null) throw NotFound(id.UniqueId);
                    return ToOccurrence(service, occurrence, propertySet);
                }
                // This stub looks only in the Calendar, Deleted Items and Sent Items folders, and
                // for an occurrence's master only in the first two, so an item in any other folder
                // gives ErrorItemNotFound where Exchange would bind it.
                var entry = mailbox.Find(id.UniqueId, WellKnownFolderName.Calendar, WellKnownFolderName.DeletedItems, WellKnownFolderName.SentItems);
                if (entry != null) return ToItem(service, RequireItem(entry), propertySet);
            }
            throw NotFound(id.UniqueId);
        }

        public static Appointment BindAppointment(ExchangeService service, ItemId id, PropertySet propertySet)
            => Bind(service, id, propertySet) as Appointment
                ?? throw new ServiceLocalException("The item type returned by the service (EmailMessage) isn't compatible with the requested item type (Appointment).");

        public static Appointment BindToRecurringMaster(ExchangeService service, ItemId occurrenceId, PropertySet propertySet)
        {
            var item = Bind(service, occurrenceId, new PropertySet(BasePropertySet.IdOnly, AppointmentSchema.AppointmentType)) as Appointment;
            if (StoreRecurrence.TryParseOccurrenceId(occurrenceId.UniqueId, out var masterId, out _)) return (Appointment)Bind(service, new ItemId(masterId), propertySet);
            if (item?.AppointmentType == AppointmentType.RecurringMaster) return (Appointment)Bind(service, occurrenceId, propertySet);
            throw ExchangeStore.Error(ServiceError.ErrorInvalidOperation, "The item is not part of a recurring series: " + occurrenceId.UniqueId);
        }

        public static Appointment BindToOccurrence(ExchangeService service, ItemId masterId, int index, PropertySet propertySet)
        {
            var entry = ExchangeStore.MailboxesFor(service).Select(m => m.Find(masterId.UniqueId, WellKnownFolderName.Calendar, WellKnownFolderName.DeletedItems)).FirstOrDefault(e => e != null)
                ?? throw NotFound(masterId.UniqueId);
            if (RequireItem(entry).Item.Recurrence == null) throw ExchangeStore.Error(ServiceError.ErrorInvalidOperation, "The item is not a recurring master: " + masterId.UniqueId);
            var occurrence = index < 1 ? null : StoreRecurrence.Occurrences(entry).Skip(index - 1).FirstOrDefault();
            if (occurrence == null) throw ExchangeStore.Error(ServiceError.ErrorCalendarOccurrenceIndexIsOutOfRecurrenceRange, "Occurrence index is out of recurrence range.");
            return ToOccurrence(service, occurrence, propertySet);
        }

        public static ServiceResponseCollection<GetItemResponse> BindToItems(ExchangeService service, IEnumerable<ItemId> itemIds, PropertySet propertySet)
        {
            var responses = new ServiceResponseCollection<GetItemResponse>();
            foreach (var id in itemIds)
            {
                try
                {
                    responses.Add(new GetItemResponse(Bind(service, id, propertySet)));
                }
                catch (ServiceResponseException e) when (e.ErrorCode != ServiceError.ErrorNonExistentMailbox)
                {
                    responses.Add(new GetItemResponse(e.ErrorCode, e.Message));
                }
            }
            return responses;
        }

        public static StoreEntry RequireItem(StoreEntry entry)
        {
            if (entry.Item == null) throw ExchangeStore.Error(ServiceError.ErrorItemCorrupt, "The item is corrupt: " + entry.Id);
            return entry;
        }

        public static ServiceResponseException NotFound(string id)
            => ExchangeStore.Error(ServiceError.ErrorItemNotFound, "The specified object was not found in the store. " + id);

        public static Item ToItem(ExchangeService service, StoreEntry entry, PropertySet propertySet)
        {
            var item = entry.Item;
            if (entry.IsMessage)
            {
                var message = new EmailMessage(service);
                // A message carries only these few properties in this stub, so sender, recipients
                // and body, which Exchange returns for a message, are never set.
                Load(message, propertySet, false, new Dictionary<PropertyDefinitionBase, object>
                {
                    [ItemSchema.Id] = new ItemId(entry.Id),
                    [ItemSchema.ParentFolderId] = entry.Mailbox.FolderId(entry.FolderName),
                    [ItemSchema.ItemClass] = item.ItemClass,
                    [ItemSchema.Subject] = item.Subject,
                    [ItemSchema.DateTimeCreated] = item.DateTimeCreated ?? entry.LastModifiedTime,
                    [ItemSchema.LastModifiedTime] = entry.LastModifiedTime,
                    [PidLidCleanGlobalObjectId] = CleanGlobalObjectId(item)
                });
                return message;
            }
            var type = item.Recurrence == null ? AppointmentType.Single : AppointmentType.RecurringMaster;
            var values = AppointmentValues(entry, type, entry.Id, item.Start, item.End, item.Subject, item.Location);
            if (type == AppointmentType.RecurringMaster)
            {
                var timeZone = StoreRecurrence.FindTimeZone(item.StartTimeZone);
                var occurrences = StoreRecurrence.Occurrences(entry).ToList();
                var live = occurrences.Where(o => !o.IsDeleted).ToList();
                values[AppointmentSchema.Recurrence] = StoreRecurrence.ToRecurrence(item.Recurrence, TimeZoneInfo.ConvertTimeFromUtc(Utc(item.Start), timeZone));
                values[AppointmentSchema.ModifiedOccurrences] = new OccurrenceInfoCollection(live.Where(o => o.Modification != null).Select(ToInfo));
                values[AppointmentSchema.DeletedOccurrences] = new DeletedOccurrenceInfoCollection(occurrences.Where(o => o.IsDeleted).Select(o => new DeletedOccurrenceInfo(o.OriginalStart)));
                if (live.Count > 0)
                {
                    values[AppointmentSchema.FirstOccurrence] = ToInfo(live.First());
                    values[AppointmentSchema.LastOccurrence] = ToInfo(live.Last());
                }
            }
            var appointment = new Appointment(service);
            Load(appointment, propertySet, type == AppointmentType.Single, values);
            return appointment;
        }

        public static Appointment ToOccurrence(ExchangeService service, StoreOccurrence occurrence, PropertySet propertySet)
        {
            if (occurrence.IsDeleted) throw ExchangeStore.Error(ServiceError.ErrorCalendarOccurrenceIsDeletedFromRecurrence, "Occurrence with this index was previously deleted from the recurrence.");
            var type = occurrence.Modification == null ? AppointmentType.Occurrence : AppointmentType.Exception;
            var values = AppointmentValues(occurrence.Master, type, occurrence.Id, occurrence.Start, occurrence.End,
                occurrence.Modification?.Subject ?? occurrence.Master.Item.Subject, occurrence.Modification?.Location ?? occurrence.Master.Item.Location);
            values[AppointmentSchema.OriginalStart] = occurrence.OriginalStart;
            values[PidLidGlobalObjectId] = GlobalObjectId(occurrence.Master.Item, occurrence.OriginalStart);
            var appointment = new Appointment(service);
            Load(appointment, propertySet, false, values);
            return appointment;
        }

        static OccurrenceInfo ToInfo(StoreOccurrence o) => new OccurrenceInfo(new ItemId(o.Id), o.Start, o.End, o.OriginalStart);

        static Dictionary<PropertyDefinitionBase, object> AppointmentValues(StoreEntry entry, AppointmentType type, string id, DateTime start, DateTime end, string subject, string location)
        {
            var item = entry.Item;
            var owner = entry.Mailbox;
            var organizer = item.Organizer?.Address == null ? new StoredAddress { Name = owner.DisplayName, Address = owner.Address } : item.Organizer;
            var isOrganizer = owner.IsOwner(organizer.Address);
            var attendees = item.RequiredAttendees.Concat(item.OptionalAttendees).Concat(item.Resources).ToList();
            var isMeeting = attendees.Count > 0 || !isOrganizer;
            var startTimeZone = StoreRecurrence.FindTimeZone(item.StartTimeZone);
            var myResponse = isOrganizer ? MeetingResponseType.Organizer
                : attendees.FirstOrDefault(a => owner.IsOwner(a.Address))?.ResponseType ?? MeetingResponseType.NoResponseReceived;
            // Only the properties below are ever loaded, so first-class properties that Exchange
            // also returns for an appointment, such as Body, Categories or the reminder fields,
            // stay unset on appointments from this stub.
            var values = new Dictionary<PropertyDefinitionBase, object>
            {
                [ItemSchema.Id] = new ItemId(id),
                [ItemSchema.ParentFolderId] = owner.FolderId(entry.FolderName),
                [ItemSchema.ItemClass] = item.ItemClass ?? "IPM.Appointment",
                [ItemSchema.Subject] = subject,
                [ItemSchema.Sensitivity] = item.Sensitivity,
                [ItemSchema.DateTimeCreated] = Utc(item.DateTimeCreated ?? entry.LastModifiedTime),
                [ItemSchema.LastModifiedTime] = entry.LastModifiedTime,
                [AppointmentSchema.AppointmentType] = type,
                [AppointmentSchema.Start] = Utc(start),
                [AppointmentSchema.End] = Utc(end),
                [AppointmentSchema.Duration] = end - start,
                [AppointmentSchema.TimeZone] = startTimeZone.DisplayName,
                [AppointmentSchema.StartTimeZone] = startTimeZone,
                [AppointmentSchema.EndTimeZone] = string.IsNullOrEmpty(item.EndTimeZone) ? startTimeZone : StoreRecurrence.FindTimeZone(item.EndTimeZone),
                [AppointmentSchema.IsMeeting] = isMeeting,
                [AppointmentSchema.IsRecurring] = type == AppointmentType.Occurrence || type == AppointmentType.Exception,
                [AppointmentSchema.IsCancelled] = item.IsCancelled,
                [AppointmentSchema.MyResponseType] = myResponse,
                [AppointmentSchema.Organizer] = new EmailAddress(organizer.Name, organizer.Address, organizer.RoutingType ?? ExchangeStore.SmtpRoutingType) { MailboxType = MailboxType.Mailbox },
                [AppointmentSchema.RequiredAttendees] = Attendees(item.RequiredAttendees),
                [AppointmentSchema.OptionalAttendees] = Attendees(item.OptionalAttendees),
                [AppointmentSchema.Resources] = Attendees(item.Resources),
                [AppointmentSchema.AppointmentSequenceNumber] = item.AppointmentSequenceNumber,
                [PidLidAppointmentStateFlags] = (isMeeting ? 1 : 0) | (isOrganizer ? 0 : 2) | (item.IsCancelled ? 4 : 0),
                [PidTagCreationTime] = Utc(item.DateTimeCreated ?? entry.LastModifiedTime)
            };
            values[AppointmentSchema.Location] = location;
            // The stored enhanced location goes with the stored location; a location text alone (or an
            // occurrence's own) gives one whose address has no Uri.
            var enhancedLocation = item.EnhancedLocation != null && location == item.Location ? ExchangeStore.Copy(item.EnhancedLocation)
                : location == null ? null : new EnhancedLocation(location);
            if (enhancedLocation != null && enhancedLocation.PersonaPostalAddress == null) enhancedLocation.PersonaPostalAddress = new PersonaPostalAddress();
            values[AppointmentSchema.EnhancedLocation] = enhancedLocation;
            if (item.Locations != null)
                values[Locations] = item.Locations.Type == JTokenType.String ? (string)item.Locations : item.Locations.ToString(Formatting.None);
            values[AppointmentSchema.ICalUid] = item.CleanGlobalObjectId?.ToUpperInvariant();
            var cleanGlobalObjectId = CleanGlobalObjectId(item);
            if (cleanGlobalObjectId != null)
            {
                values[PidLidCleanGlobalObjectId] = cleanGlobalObjectId;
                values[PidLidGlobalObjectId] = cleanGlobalObjectId;
            }
            return values;
        }

        static AttendeeCollection Attendees(IEnumerable<StoredAttendee> attendees)
            => new AttendeeCollection(attendees.Select(a => new Attendee(new EmailAddress(a.Name, a.Address, a.RoutingType ?? ExchangeStore.SmtpRoutingType))
            {
                MailboxType = Data.MailboxType.Mailbox,
                ResponseType = a.ResponseType ?? MeetingResponseType.Unknown
            }).ToList());

        static byte[] CleanGlobalObjectId(StoredItem item)
        {
            var hex = item.CleanGlobalObjectId?.Replace(" ", string.Empty);
            if (string.IsNullOrEmpty(hex)) return null;
            return Enumerable.Range(0, hex.Length / 2).Select(i => byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber)).ToArray();
        }

        /// <summary>
        /// The global object id of an occurrence: the clean id with the instance date (year, month,
        /// day of the original start) at bytes 16-19.
        /// </summary>
        static byte[] GlobalObjectId(StoredItem item, DateTime originalStart)
        {
            var id = CleanGlobalObjectId(item);
            if (id == null || id.Length < 20 || !item.CleanGlobalObjectId.StartsWith(cleanGlobalObjectIdHeader, StringComparison.OrdinalIgnoreCase)) return id;
            id[16] = (byte)(originalStart.Year >> 8);
            id[17] = (byte)originalStart.Year;
            id[18] = (byte)originalStart.Month;
            id[19] = (byte)originalStart.Day;
            return id;
        }

        static DateTime Utc(DateTime value) => value.Kind == DateTimeKind.Utc ? value : value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);

        /// <summary>
        /// Loads the values the property set names: the Id always, the first-class ones for a
        /// FirstClassProperties base (no recurrence fields for a single item), and each one listed.
        /// </summary>
        public static void Load(ServiceObject item, PropertySet propertySet, bool isSingle, Dictionary<PropertyDefinitionBase, object> values)
        {
            propertySet = propertySet ?? PropertySet.FirstClassProperties;
            foreach (var pair in values)
            {
                var firstClass = propertySet.BasePropertySet == BasePropertySet.FirstClassProperties && !notFirstClass.Contains(pair.Key)
                    && !(isSingle && recurrenceProperties.Contains(pair.Key));
                if (pair.Key == ItemSchema.Id || pair.Key == FolderSchema.Id || firstClass || propertySet.Contains(pair.Key)) item.SetValue(pair.Key, pair.Value);
            }
            item.ChangedProperties.Clear();
        }
    }
}
