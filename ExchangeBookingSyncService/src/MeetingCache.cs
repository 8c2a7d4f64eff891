/*
 * Holds meeting metadata in memory, keyed by meeting Id, and fills it from a loader delegate at
 * construction. Every public read and write first calls CheckForStaleness, so the cache refills
 * lazily once it is older than four hours. A refill merges the loader's results through Update and
 * does not clear the map, so entries the loader no longer returns stay. GetAppointmentDescriptor
 * matches cached meetings to an Exchange appointment change and turns the best match into an
 * appointment descriptor.
 */
using Tallerel;
using Tallerel.Interchange.Messaging;
using CalteRo;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ExchangeBookingSyncService
{
    public class MeetingCache
    {
        public int Count => _exchangeRelatedMeetings.Count;
        private readonly Func<IEnumerable<MeetingMetaData>> _loader;
        private readonly ConcurrentDictionary<int, MeetingMetaData> _exchangeRelatedMeetings;
        private DateTime _lastPopulatedAt;
        private static readonly TimeSpan Staleness = TimeSpan.FromHours(4);

        public MeetingCache(Func<IEnumerable<MeetingMetaData>> loader)
        {
            _loader = loader;
            _exchangeRelatedMeetings = new ConcurrentDictionary<int, MeetingMetaData>();
            PopulateCache();
        }

        private void PopulateCache()
        {
            var sw = Stopwatch.StartNew();
            // Cold means no population has happened yet, since the timestamp still holds its
            // default value.
            var cold = _lastPopulatedAt == default;
            Log.Info(UncategorizedLogEvents.Uncategorized_17, $"{(cold ? "P" : "Rep")}opulating TALLEREL BOOKING meeting cache...");
            // The timestamp is set before loading, so the Update calls in the loop see a fresh
            // cache and do not re-enter PopulateCache. After a failed refill, the next attempt
            // also waits another four hours.
            _lastPopulatedAt = SystemTime.UtcNow();

            // On the first population the exception escapes the constructor; later failures are
            // only logged, and the existing entries stay.
            try
            {
                var meetings = _loader().ToList();
                meetings.ForEach(m => Update(m));
                Log.Info(UncategorizedLogEvents.Uncategorized_18, $"Meeting cache was populated with {meetings.Count} Exchange related meetings and completed in {sw.ElapsedMilliseconds} ms.");
            }
            catch (Exception e) when (!cold)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_494, $"An error occurred while repopulating TALLEREL BOOKING meeting cache...",  e);
            }
        }

        public IEnumerable<MeetingMetaData> GetAllMeetings()
        {
            CheckForStaleness();
            // Returns a copied list, so callers are unaffected by later cache changes.
            return _exchangeRelatedMeetings.Values.ToList();
        }

        public IReadOnlyList<MeetingMetaData> GetTallerelRelatedMeetings(AppointmentChangedEventArgs args)
        {
            CheckForStaleness();
            // A meeting matches on its iCalUid, or, only when it has no iCalUid, on its EWS id.
            // Results are ordered by original occurrence start, so the first entry is the earliest
            // occurrence.
            return _exchangeRelatedMeetings.Values
                .Where(x => x.ICalUid == args.CleanGlobalObjectId.Id || (x.ICalUid == null && x.EwsId != null && x.EwsId == args.Id.UniqueId))
                .OrderBy(x => x.OriginalOccurenceStartUtc)
                .ToList();
        }

        public QuabeLio.Descriptors.AppointmentDescriptor GetAppointmentDescriptor(AppointmentChangedEventArgs args)
        {
            var contexts = GetTallerelRelatedMeetings(args);

            if (contexts.Count == 0)
            {
                return null;
            }

            // Prefers the occurrence whose original start equals the one in the global object id,
            // and falls back to the earliest one.
            var context = contexts.SingleOrDefault(m => m.OriginalOccurenceStartUtc == args.CleanGlobalObjectId.OriginalOccurrenceStartTime) ?? contexts.First();

            var organizerSmtpAddress = context.OrganizerSmtpAddress;
            if (string.IsNullOrEmpty(organizerSmtpAddress))
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_19, $"SMTP address for meeting organizer is not set for meeting with ID {context.Id}. Will assume calendar SMTP address: {args.CalendarOwnerSmtpAddress}");
                // Falling back to the calendar owner makes IsMeetingInvitation below come out
                // false.
                organizerSmtpAddress = args.CalendarOwnerSmtpAddress;
            }

            // More than one matching cached meeting marks the appointment as recurring with an
            // empty recurrence descriptor; the owner is always recorded as Accepted.
            var descriptor = new QuabeLio.Descriptors.AppointmentDescriptor
            {
                Id = new QuabeLio.Descriptors.AppointmentId
                {
                    GlobalAppointmentId = args.CleanGlobalObjectId.Id
                },
                Definition = new QuabeLio.Descriptors.AppointmentDefinition
                {
                    Period = DateTimeRangeWithZone.FromUtc(context.StartUtc, context.EndUtc, TimeZoneInfo.Utc),
                    Subject = context.Subject,
                },
                Recurrence = contexts.Count == 1 ? null : new QuabeLio.Descriptors.RecurrenceDescriptor(),
                Owner = new QuabeLio.Descriptors.ParticipantDescriptor
                {
                    SmtpAddress = organizerSmtpAddress,
                    ResponseType = QuabeLio.Descriptors.ParticipantResponseType.Accepted,
                }
            };

            // The check ignores case, so the same address in different case does not count as an
            // invitation.
            descriptor.IsMeetingInvitation = !descriptor.Owner.SmtpAddress.Equals(args.CalendarOwnerSmtpAddress, StringComparison.OrdinalIgnoreCase);
            return descriptor;
        }

        public void Remove(MeetingMetaData meeting)
        {
            CheckForStaleness();
            // Removing an Id that is not cached does nothing.
            _exchangeRelatedMeetings.TryRemove(meeting.Id);
        }

        public void Update(MeetingMetaData meeting)
        {
            CheckForStaleness();
            // The indexer adds a new entry or overwrites the one with the same Id.
            _exchangeRelatedMeetings[meeting.Id] = meeting;
        }

        private void CheckForStaleness()
        {
            // With a load at 08:00, a call at 12:01 triggers a refill. This first check takes no
            // lock, so most calls stay cheap.
            if (_lastPopulatedAt.Add(Staleness) < SystemTime.UtcNow())
            {
                // Locking the dictionary lets only one thread refill at a time.
                lock (_exchangeRelatedMeetings)
                {
                    // check again now that we are in the lock since the cache may have refreshed in the meantime
                    if (_lastPopulatedAt.Add(Staleness) < SystemTime.UtcNow())
                    {
                        PopulateCache();
                    }
                }
            }
        }
    }
}
