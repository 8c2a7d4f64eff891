/*
 * Identifies an Exchange appointment in one of two forms: an EWS ItemId, or a clean global object
 * id with an optional original occurrence start in UTC. Static factories and an implicit
 * conversion from ItemId create the concrete forms. The non-abstract Bind and BindAll overloads
 * fill in the default property set and the impersonated user's calendar, then call the abstract
 * overloads. The ItemId form binds directly and retries on not-found errors. The global-object-id
 * form searches a folder with a prebuilt filter, with a retry budget that depends on the id's age,
 * on Sent Items and on Deleted Items, and turns a recurring master into the requested occurrence.
 * HasId and GetIdMappings match the id against loaded appointments and map entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using CalteRo.Internal;

namespace CalteRo
{
    public abstract class ExchangeAppointmentId
    {
        /// <summary>
        /// Property set used by every overload that takes none.
        /// </summary>
        public static readonly PropertySet DefaultPropertySet = AppointmentProperties.DefaultProperties;
        

        /// <summary>
        /// With assumeExists set, the implementations wait and retry longer before giving up on an
        /// item they cannot find.
        /// </summary>
        public abstract AppointmentBase Bind(ExchangeBaseService service, FolderId folderId, PropertySet propertySet, bool assumeExists = false);
        public abstract IEnumerable<AppointmentBase> BindAll(ExchangeBaseService service, FolderId folderId, PropertySet propertySet);

        public abstract bool HasId(AppointmentBase appointment);

        public abstract IEnumerable<ExchangeAppointmentIdMapEntry> GetIdMappings(AppointmentIdMap map);

        

        public static ExchangeAppointmentId CreateFromItemId(ItemId id)
        {
            return new EwsAppointmentId(id);
        }

        public static ExchangeAppointmentId CreateFromCleanGlobalObjectId(CleanGlobalObjectId objectId)
        {
            return CreateFromCleanGlobalObjectId(objectId.Id, objectId.OriginalOccurrenceStartTime);
        }

        /// <summary>
        /// Only UTC start times are accepted. A null start means the id refers to the master or to
        /// a non-recurring item rather than to one occurrence.
        /// </summary>
        public static ExchangeAppointmentId CreateFromCleanGlobalObjectId(string id, DateTime? iCalOriginalStartTime = null)
        {
            if (iCalOriginalStartTime.HasValue)
            {
                if (iCalOriginalStartTime.Value.Kind != DateTimeKind.Utc)
                {
                    throw new ArgumentException("Must be a UTC DateTime", nameof(iCalOriginalStartTime));
                }
            }
            return new CleanGlobalObjectIdAppointmentId(id, iCalOriginalStartTime);
        }

        public static bool IsValidCleanGlobalObjectId(string id)
        {
            // Null and empty strings are rejected here, before the parser is called.
            if (string.IsNullOrEmpty(id)) return false;

            return GlobalObjectId.IsValid(id);
        }

        /// <summary>
        /// A null ItemId still fails, because the EwsAppointmentId constructor throws
        /// ArgumentNullException.
        /// </summary>
        public static implicit operator ExchangeAppointmentId(ItemId itemId) => CreateFromItemId(itemId);

        public AppointmentBase Bind(ExchangeBaseService service)
        {
            return Bind(service, DefaultPropertySet);
        }
        public AppointmentBase Bind(ExchangeBaseService service, PropertySet propertySet, bool assumeExists = false)
        {
            var userId = service.ImpersonatedUserId;
            // Under impersonation, the calendar of the impersonated mailbox is used. Otherwise the
            // service's own default calendar is used.
            var mailbox = userId != null ? new FolderId(WellKnownFolderName.Calendar, userId.Id) : new FolderId(WellKnownFolderName.Calendar);
            return Bind(service, mailbox, propertySet, assumeExists);
        }
        public AppointmentBase Bind(ExchangeBaseService service, FolderId folderId, bool assumeExists = false)
        {
            return Bind(service, folderId, DefaultPropertySet, assumeExists);
        }
        public IEnumerable<AppointmentBase> BindAll(ExchangeBaseService service)
        {
            return BindAll(service, DefaultPropertySet);
        }
        public IEnumerable<AppointmentBase> BindAll(ExchangeBaseService service, PropertySet propertySet)
        {
            var userId = service.ImpersonatedUserId;
            var mailbox = userId != null ? new FolderId(WellKnownFolderName.Calendar, userId.Id) : new FolderId(WellKnownFolderName.Calendar);
            return BindAll(service, mailbox, propertySet);
        }
        public IEnumerable<AppointmentBase> BindAll(ExchangeBaseService service, FolderId folderId)
        {
            return BindAll(service, folderId, DefaultPropertySet);
        }

        class EwsAppointmentId : ExchangeAppointmentId
        {
            private readonly ItemId _itemId;

            public EwsAppointmentId(ItemId itemId)
            {
                if (itemId == null)
                {
                    throw new ArgumentNullException(nameof(itemId));
                }
                _itemId = itemId;
            }

            public override AppointmentBase Bind(ExchangeBaseService service, FolderId folderId, PropertySet propertySet, bool assumeExists = false)
            {
                if (service == null)
                {
                    throw new ArgumentNullException(nameof(service));
                }
                if (propertySet == null)
                {
                    throw new ArgumentNullException(nameof(propertySet));
                }
                // With assumeExists there are 20 binds with a 2-second wait between them, so up to
                // 19 waits or about 38 seconds. Otherwise the first not-found error is rethrown at
                // once.
                int maxTries = assumeExists ? 20 : 1;
                var tries = 0;
                Exception lastError = null;
                do
                {
                    try
                    {
                        var apptBase = AppointmentBase.Bind(service, _itemId, propertySet);
                        return AppointmentBinder.Bind(service, apptBase, propertySet);
                    }
                    catch (ServiceResponseException e)
                    {
                        // Only ErrorItemNotFound is retried; any other service error propagates
                        // immediately.
                        if (e.ErrorCode != ServiceError.ErrorItemNotFound) throw;
                        tries++;
                        // On the last attempt the failure is logged with the impersonated mailbox,
                        // or "N/A" when there is none, and the original exception is rethrown.
                        if (tries == maxTries)
                        {
                            var impersonatedUserSmtpAddress = "N/A";
                            if (service.ImpersonatedUserId != null) impersonatedUserSmtpAddress = service.ImpersonatedUserId.Id;
                            Tallerel.Log.Info(UncategorizedLogEvents.Uncategorized_196, $"Bind (with {maxTries} attempts): Exchange was unable to find appointment with ItemId: {_itemId}. Impersonated user: {impersonatedUserSmtpAddress}");
                            throw;
                        }

                        lastError = e;
                        Tallerel.Threading.Delay.Wait(2000);
                    }
                } while (tries < maxTries);
                throw lastError;
            }
            public override IEnumerable<AppointmentBase> BindAll(ExchangeBaseService service, FolderId folderId, PropertySet propertySet)
            {
                if (service == null)
                {
                    throw new ArgumentNullException(nameof(service));
                }
                if (propertySet == null)
                {
                    throw new ArgumentNullException(nameof(propertySet));
                }
                // Goes through the overload that derives the calendar folder from the service, so
                // the result is a single bound appointment wrapped in a sequence.
                return Bind(service, propertySet).ToEnumerable();
            }
            public override bool HasId(AppointmentBase appointment)
            {
                if (appointment == null)
                {
                    throw new ArgumentNullException(nameof(appointment));
                }
                return _itemId.Equals(appointment.Id);
            }
            public override string ToString()
            {
                return $"[EwsId:{_itemId.UniqueId}]";
            }
            public override IEnumerable<ExchangeAppointmentIdMapEntry> GetIdMappings(AppointmentIdMap map)
            {
                if (map == null)
                {
                    throw new ArgumentNullException(nameof(map));
                }
                // The lookup uses UniqueId only, so the sequence holds zero or one entry.
                if (map.TryGetByEwsId(_itemId.UniqueId, out var entry))
                {
                    yield return entry;
                }
            }
        }

        class CleanGlobalObjectIdAppointmentId : ExchangeAppointmentId
        {
            private readonly string _id;
            private readonly DateTime? _originalOccurrenceStartTime;
            private readonly GlobalObjectId _globalObjectId;
            private readonly SearchFilter _searchFilter;

            /// <summary>
            /// The id is parsed once here. A parse FormatException is rethrown as
            /// ArgumentException, and ids that carry an exception replace time are rejected because
            /// they name one modified occurrence. The search filter is built once and reused by
            /// every search.
            /// </summary>
            public CleanGlobalObjectIdAppointmentId(string id, DateTime? originalOccurrenceStartTime)
            {
                if (id == null) throw new ArgumentNullException(nameof(id));
                _id = id;
                _originalOccurrenceStartTime = originalOccurrenceStartTime;
                try
                {
                    _globalObjectId = GlobalObjectId.Parse(id);
                    if (_globalObjectId.ExceptionReplaceTime.HasValue)
                    {
                        throw new ArgumentException("The provided object id is not a CleanGlobalObjectId, as it represents an Exception in a meeting recurrence: " + id, nameof(id));
                    }
                }
                catch (FormatException e)
                {
                    throw new ArgumentException("CleanGlobalObjectId has wrong format: " + id, nameof(id), e);
                }
                _searchFilter = SearchFilterBuilder.SearchByCleanGlobalObjectId(id);
            }

            public override AppointmentBase Bind(ExchangeBaseService service, FolderId folderId, PropertySet propertySet, bool assumeExists = false)
            {
                if (service == null)
                {
                    throw new ArgumentNullException(nameof(service));
                }
                if (propertySet == null)
                {
                    throw new ArgumentNullException(nameof(propertySet));
                }

                var matchingAppointments = BindImpl(service, folderId, propertySet, assumeExists).ToList();
                // Unlike the ItemId form, a missing appointment yields null here rather than an
                // exception.
                if (matchingAppointments.Count == 0) return null;
                if (matchingAppointments.Count == 1) return matchingAppointments.Single();
                if (!_originalOccurrenceStartTime.HasValue)
                {
                    // With no requested start, any item that has an original occurrence start is
                    // dropped, and the item with the highest sequence number wins. If every match
                    // has such a start, the result is null.
                    return matchingAppointments.Where(x=>!x.GetOriginalOccurrenceStartUtc().HasValue).OrderByDescending(x=>x.AppointmentSequenceNumber).FirstOrDefault();
                }
                // SingleOrDefault throws if more than one match carries the requested start.
                return matchingAppointments.SingleOrDefault(appt => appt.GetOriginalOccurrenceStartUtc() == _originalOccurrenceStartTime);
            }
            public override IEnumerable<AppointmentBase> BindAll(ExchangeBaseService service, FolderId folderId, PropertySet propertySet)
            {
                if (service == null)
                {
                    throw new ArgumentNullException(nameof(service));
                }
                if (propertySet == null)
                {
                    throw new ArgumentNullException(nameof(propertySet));
                }
                if (_originalOccurrenceStartTime.HasValue)
                {
                    // A specific occurrence resolves to at most one item, so it is only served
                    // through Bind.
                    throw new InvalidOperationException("Use Bind instead of BindAll if requesting a single instance");
                }
                return BindImpl(service, folderId, propertySet, false);
            }
            private IEnumerable<AppointmentBase> BindImpl(ExchangeBaseService service, FolderId folderId, PropertySet propertySet, bool assumeExists)
            {
                // A FolderId without a mailbox needs impersonation. Well-known folder names are
                // rewritten into the impersonated mailbox, while a folder given by id is kept
                // unchanged.
                if (folderId.Mailbox == null)
                {
                    var userId = service.ImpersonatedUserId;
                    if (userId == null)
                    {
                        throw new InvalidOperationException("Cannot bind to item using CleanGlobalObjectId without knowing the mail box address. Use impersonation to fix this.");
                    }
                    if (folderId.FolderName.HasValue)
                    {
                        folderId = new FolderId(folderId.FolderName.Value, userId.Id);
                    }
                }
                // Ids created within the last day start with 10 retries, older ones with 1. The
                // first miss may change this budget below.
                var maxTries = WasCreatedWithin(TimeSpan.FromDays(1)) ? 10 : 1;
                var tries = 0;
                ICollection<AppointmentBase> result;
                do
                {
                    result = AppointmentSearcher.Search(service, folderId, _searchFilter, propertySet).ToList();
                    if (result.Count == 0)
                    {
                        // The diagnosis runs only after the first empty search, so Sent Items and
                        // Deleted Items are queried at most once per call.
                        if (tries == 0)
                        {
                            var mostRecentEmail = GetMostRecentRelatedMeetingRequest(service, folderId.Mailbox);
                            bool isMissingInCalendar = false;
                            if (IsRecentlyCreated())
                            {
                                // For ids under 15 minutes old, the item counts as missing from
                                // the calendar unless the fetched Sent Items entry is a meeting
                                // request. Retries rise to 180 with assumeExists, otherwise to 60,
                                // which is roughly 3 minutes or 1 minute at one second per retry.
                                isMissingInCalendar = mostRecentEmail == null || mostRecentEmail.ItemClass != "IPM.Schedule.Meeting.Request";
                                maxTries = assumeExists ? 180 : 60;
                            }
                            else
                            {
                                isMissingInCalendar = true;
                                // For older ids, a cancellation in Sent Items cuts the budget to
                                // 1. Trace: search, miss, wait 1s, tries becomes 1, search again,
                                // miss, 1 equals maxTries, give up. That is two searches in total.
                                if (mostRecentEmail?.ItemClass == "IPM.Schedule.Meeting.Canceled")
                                {
                                    maxTries = 1;
                                }
                            }

                            if (isMissingInCalendar)
                            {
                                try
                                {
                                    var foundInDeleted = AppointmentSearcher.Search(service, new FolderId(WellKnownFolderName.DeletedItems, folderId.Mailbox), _searchFilter, PropertySet.IdOnly).ToList();
                                    // Exactly one match in Deleted Items ends the call with an
                                    // empty result. Errors from this check are logged and
                                    // swallowed so that the retry loop still runs.
                                    if (foundInDeleted.Count == 1)
                                    {
                                        Log.Info(UncategorizedLogEvents.Uncategorized_197, $"{ToString()} could not be found in the calendar, but was found in deleted items of {folderId.Mailbox?.Address ?? "N/A"}, so it is assumed to have been deleted.");
                                        return Enumerable.Empty<AppointmentBase>();
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.Error(UncategorizedLogEvents.Uncategorized_558, $"An error while attempting to check deleted items folder for: {ToString()}", e);
                                }
                            }
                        }
                        // With maxTries N, the loop makes N+1 searches and N one-second waits
                        // before returning an empty sequence. The log event differs with
                        // assumeExists.
                        if (tries == maxTries)
                        {
                            var message = $"Gave up finding appointment with CleanGlobalObjectId: {ToString()} in calendar: {folderId.Mailbox?.Address ?? "N/A"} after {tries} retries.";
                            if (assumeExists)
                            {
                                Log.Info(UncategorizedLogEvents.Uncategorized_198, message);
                            }
                            else
                            {
                                Log.Info(UncategorizedLogEvents.Uncategorized_199, message);
                            }
                            return Enumerable.Empty<AppointmentBase>();
                        }
                        Tallerel.Threading.Delay.Wait(1000);
                    }
                    tries++;
                } while (result.Count == 0);
                // tries is incremented after every search, including the successful one, so the
                // number of retries is tries minus 1.
                if (tries > 1)
                {
                    Log.Info(UncategorizedLogEvents.Uncategorized_200, $"{ToString()} in calendar: {folderId.Mailbox?.Address ?? "N/A"} was found after {tries - 1} retries.");
                }
                switch (result.Count)
                {
                    case 1:
                        var apptOrException = result.Single();
                        // When the search returns a single recurring master and a start was
                        // requested, the occurrence is bound by its index. A negative index or an
                        // out-of-range index error gives an empty result.
                        if (apptOrException.AppointmentType == AppointmentType.RecurringMaster)
                        {
                            if (!_originalOccurrenceStartTime.HasValue)
                            {
                                // We want the master and we have the master
                                return apptOrException.ToEnumerable();
                            }
                            // We want a specific occurence
                            try
                            {
                                var occurenceIndex = GetOccurenceIndex(apptOrException);
                                if (occurenceIndex < 0) return Enumerable.Empty<AppointmentBase>();
                                return AppointmentBase.BindToOccurrence(service, apptOrException.Id, occurenceIndex, propertySet).ToEnumerable();
                            }
                            catch (ServiceResponseException e)
                            {
                                if (e.ErrorCode == ServiceError.ErrorCalendarOccurrenceIndexIsOutOfRecurrenceRange)
                                {
                                    return Enumerable.Empty<AppointmentBase>();
                                }
                                throw;
                            }
                        }
                        // An orphaned single item only counts when its own original occurrence
                        // start equals the requested one.
                        if (apptOrException.IsOrphaned() && _originalOccurrenceStartTime.HasValue)
                        {
                            var originalOccurrenceStartUtc = apptOrException.GetOriginalOccurrenceStartUtc();
                            if (originalOccurrenceStartUtc != _originalOccurrenceStartTime)
                            {
                                return Enumerable.Empty<AppointmentBase>();
                            }
                        }
                        // it's a single or an occurrence, and it has been bound already, proceed
                        return apptOrException.ToEnumerable();
                    // Several matches are returned as they are. Bind then narrows them by start
                    // time or by sequence number.
                    default:
                        return result;
                }
            }

            private bool IsRecentlyCreated()
            {
                return WasCreatedWithin(TimeSpan.FromMinutes(15));
            }
            private bool WasCreatedWithin(TimeSpan timeSpan)
            {
                // Duration makes the age absolute, so a creation time in the future also counts as
                // recent.
                var age = (SystemTime.UtcNow() - _globalObjectId.CreationTime).Duration();
                return age < timeSpan;
            }

            private EmailMessageBase GetMostRecentRelatedMeetingRequest(ExchangeBaseService service, Mailbox mailbox)
            {
                // The view fetches at most one matching item from Sent Items, with only its item
                // class loaded. Any failure is logged and returns null, which BindImpl treats as
                // having no meeting request.
                var view = new ItemView(1) { PropertySet = new PropertySet(BasePropertySet.IdOnly) { ItemSchema.ItemClass } };
                try
                {
                    var sentItems = service.FindItems(mailbox != null ? new FolderId(WellKnownFolderName.SentItems, mailbox) : new FolderId(WellKnownFolderName.SentItems), _searchFilter, view);
                    return sentItems.OfType<EmailMessageBase>().SingleOrDefault();
                }
                catch (Exception e)
                {
                    Log.Error(UncategorizedLogEvents.Uncategorized_559, $"An error occurred while attempting to retrieve the most recent related meeting request for: {ToString()}", e);
                    return null;
                }
            }

            public override string ToString()
            {
                var val = $"[CleanGlobalObjectId:{_id}";
                if (_originalOccurrenceStartTime.HasValue)
                {
                    // The start is written in the "u" universal sortable format so that log lines
                    // show it unambiguously.
                    val += $", OriginalOccurrenceStartTime:{_originalOccurrenceStartTime.Value.ToString("u")}";
                }
                val += "]";
                return val;
            }
            private int GetOccurenceIndex(AppointmentBase masterAppointment)
            {
                // Value is only read on the path where BindImpl has already checked that a start
                // was requested. A negative index means the master has no occurrence at that
                // start.
                var occurrenceIndex = masterAppointment.GetOccurrenceIndex(_originalOccurrenceStartTime.Value);
                if (occurrenceIndex < 0)
                {
                    Log.Info(UncategorizedLogEvents.Uncategorized_201, $"There is no occurence with CleanGlobalObjectId: {_id} and original start time: {_originalOccurrenceStartTime.Value}");
                }
                return occurrenceIndex;
            }
            public override bool HasId(AppointmentBase appointment)
            {
                if (appointment == null)
                {
                    throw new ArgumentNullException(nameof(appointment));
                }
                // Ids are compared case-insensitively against the appointment's own clean global
                // object id.
                if (!_id.Equals(appointment.GetCleanGlobalObjectId(), StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                // For recurring items, both original starts must be equal, and two nulls also
                // count as equal. A non-recurring item only matches when no start was requested.
                if (appointment.IsRecurring)
                {
                    var originalOccurrenceStartTime = _originalOccurrenceStartTime;
                    var createdOccurrenceStartTime = appointment.GetOriginalOccurrenceStartUtc();
                    return originalOccurrenceStartTime == createdOccurrenceStartTime;
                }
                return !_originalOccurrenceStartTime.HasValue;
            }

            public override IEnumerable<ExchangeAppointmentIdMapEntry> GetIdMappings(AppointmentIdMap map)
            {
                var matches = map.GetByCleanGlobalObjectId(_id);
                if (_originalOccurrenceStartTime.HasValue)
                {
                    // With a requested start, only map entries whose stored original occurrence
                    // start is equal are kept. Otherwise every entry for the id is returned.
                    return matches.Where(x => x.CleanGlobalObjectId.OriginalOccurrenceStartTime == _originalOccurrenceStartTime.Value);
                }
                return matches;
            }
        }

        /// <summary>
        /// Instances are created through the static factories and the ItemId conversion, which
        /// return the nested implementations.
        /// </summary>
        protected ExchangeAppointmentId()
        {
        }
    }
}
