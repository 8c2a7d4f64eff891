/*
 * Decides whether a change to an Exchange appointment that relates to cached meetings needs a sync
 * request. Handle skips meeting invitations, looks up the associated meetings in the MeetingCache,
 * and builds a descriptor. The descriptor comes from the live appointment or, when the event
 * carries none, from the cache, marked as deleted. It then logs a summary and asks IsSyncRequired
 * to compare the descriptor with the cached meetings. When a sync is needed, it queues a request
 * through the message queue under the owner of the first associated meeting.
 */
using System;
using Microsoft.Exchange.WebServices.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ExchangeWebServicesAbstractions;
using Nancy.Extensions;
using Tallerel;
using Tallerel.Composition;
using Tallerel.Exchange.Events;
using Tallerel.Interchange.Messaging;
using CalteRo;
using QuabeLio.Descriptors;

namespace ExchangeBookingSyncService
{
    class OrganizerAppointmentChangedHandler : EventResponder<ExchangeAccount, AppointmentChangedEventArgs>
    {
        /// <summary>
        /// The shared cache serves every step: the invitation check, finding related meetings, and
        /// the fallback descriptor for deleted items.
        /// </summary>
        readonly MeetingCache _cachedMeetings;

        public OrganizerAppointmentChangedHandler(MeetingCache meetingCache) { _cachedMeetings = meetingCache; }

        protected override void Handle(ExchangeAccount account, AppointmentChangedEventArgs args)
        {
            // On a delete, this check also marks the cached descriptor as deleted, before any
            // related meetings are looked up.
            if (IsMeetingInvitation(args)) return;

            var associatedMeetings = _cachedMeetings.GetTallerelRelatedMeetings(args);

            // Appointments with no associated meeting are dropped without logging.
            if (associatedMeetings.Count > 0)
            {
                var descriptor = Resolve(account, args);

                var summary = new StringBuilder();
                summary.AppendLine("PNB related Appointment was changed:");

                // The descriptor is null when a deleted item has no cached descriptor, or when
                // resolution threw InvalidOperationException.
                if (descriptor == null)
                {
                    summary.AppendLine("But appointment resolution failed. Ignoring.");
                    Log.Error(UncategorizedLogEvents.Uncategorized_495, summary.ToString());
                    return;
                }

                summary.AppendLine("----------------------------------");
                summary.Append("Action:   ").Append(args.ChangeType).AppendLine();
                // A non-recurring appointment is Single, a recurring occurrence is
                // Occurrence/Exception, and any other recurring one is RecurrenceMaster.
                summary.Append("Kind:     ").AppendLine(!descriptor.IsRecurring ? "Single" : (descriptor.IsOccurrence ? "Occurrence/Exception" : "RecurrenceMaster"));
                summary.Append("Id:       ").AppendLine(args.Id.ToDebugString());
                summary.Append("CleanGlobalObjectId: ").Append(args.CleanGlobalObjectId).AppendLine();
                summary.AppendLine("Subject:  " + descriptor.Subject);
                summary.Append("Start:    ").AppendLine(descriptor.Period.StartUtc.ToString("u"));
                summary.Append("End:      ").AppendLine(descriptor.Period.EndUtc.ToString("u"));
                // Attendees are skipped for deletes. Each one is shown as its SMTP address, else
                // its Exchange address, else empty, with its response type, on its own
                // tab-indented line.
                if (args.ChangeType != ChangeType.Delete) summary.Append("Attendees:").AppendLine(descriptor.Participants == null ? string.Empty : Environment.NewLine + "\t" + string.Join(Environment.NewLine + "\t", descriptor.Participants.Select(x => (x.SmtpAddress ?? x.ExchangeAddress ?? string.Empty) + " (Response type: " + x.ResponseType + ")")));
                summary.AppendLine("----------------------------------");

                Log.Info(UncategorizedLogEvents.Uncategorized_22, account.FormatLogMessage(summary.ToString()));
                Log.Info(UncategorizedLogEvents.Uncategorized_23, account.FormatLogMessage("Determining if synchronization is required...."));

                if (IsSyncRequired(account, args.ChangeType, AppointmentInstance.Create(descriptor), associatedMeetings))
                {
                    Log.Info(UncategorizedLogEvents.Uncategorized_24, account.FormatLogMessage("Synchronization required for: " + descriptor.ToString(TimeZoneInfo.Utc)));

                    // Index 0 exists because the count was checked above; only the first meeting's
                    // owner is used.
                    var userId = associatedMeetings[0].OwnerId;
                    Messaging.MessageQueue.Instance.IssueSyncSyncRequest(userId, args.ChangeType, descriptor, account);
                }
                else
                {
                    Log.Info(UncategorizedLogEvents.Uncategorized_25, account.FormatLogMessage("Synchronization not required for: " + descriptor.ToString(TimeZoneInfo.Utc)));
                }
            }
        }

        bool IsMeetingInvitation(AppointmentChangedEventArgs args)
        {
            // If Appointment is null, the comparison is false rather than throwing, so the delete
            // path below still runs.
            if (args.Appointment?.IsMeetingInvitation() == true) return true;

            if (args.ChangeType == ChangeType.Delete)
            {
                var descriptor = _cachedMeetings.GetAppointmentDescriptor(args);
                // The cached descriptor is marked deleted even when it is not an invitation, so
                // Resolve later returns an already-marked object.
                if (descriptor != null) { descriptor.IsDeleted = true; if (descriptor.IsMeetingInvitation)  return true; }
            }

            return false;
        }

        AppointmentDescriptor Resolve(ExchangeAccount account, AppointmentChangedEventArgs args)
        {
            // With no appointment attached, the cache is the only source of the item's data.
            if (args.Appointment == null)
            {
                var descriptor = _cachedMeetings.GetAppointmentDescriptor(args); // Item was deleted and we thus loaded the cached item, but have to signal that it was deleted in our cache structure.
                if (descriptor != null) descriptor.IsDeleted = true;

                return descriptor;
            }
            try
            {
                var resolver = new AppointmentResolver();
                // Reading Result rethrows the error of a failed resolution; only
                // InvalidOperationException is caught and turned into a null result.
                return resolver.Resolve(args.Appointment).Result;
            }
            catch (InvalidOperationException ex) { Log.Error(UncategorizedLogEvents.Uncategorized_496, account.FormatLogMessage("An error occurred while resolving Appointment: " + args.Appointment.ToSummary()), ex); return null; }
        }

        static bool IsSyncRequired(ExchangeAccount account, ChangeType changeType, AppointmentInstance descriptor, IReadOnlyList<MeetingMetaData> associatedMeetings)
        {
            // A missing ICalUid on any associated meeting forces a sync before any other
            // comparison.
            if (associatedMeetings.Any(x => x.ICalUid == null)) return true;

            /* Delete handling... represents a change even if of appointments the change was not recognized. */
            if (changeType == ChangeType.Delete && associatedMeetings.Any(m => !m.IsDeleted)) return true;
            
            // Recurring appointments are compared occurrence by occurrence against the associated
            // meetings.
            if (descriptor.IsRecurring)
            {
                // An infinite series always requests a sync, without any occurrence comparison.
                if (descriptor.IsInfiniteRecurrence) return true;

                var occurences = descriptor.GetOccurrenceInstances();
                // For example, 5 occurrences against 4 cached meetings means a sync, even before
                // individual matching.
                if (occurences.Length != associatedMeetings.Count) return true;

                foreach (var occurence in occurences)
                {
                    // Meetings are matched by original occurrence start in UTC; SingleOrDefault
                    // throws if two meetings share that start.
                    var associatedMeeting = associatedMeetings.SingleOrDefault(m => m.OriginalOccurenceStartUtc == occurence.OriginalStartTime.UtcTime);
                    if (associatedMeeting == null && occurence.IsDeleted == false) return true; // A new occurrence appears to have been added.

                    // A deleted occurrence with no matching meeting falls through here, since the
                    // null-conditional gives null, not false.
                    if (associatedMeeting?.IsInSyncWith(occurence) == false) return true;
                }

                return false;
            }

            // A single appointment should map to one meeting, so several mean the cache and the
            // appointment disagree.
            if (associatedMeetings.Count > 1)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_26, account.FormatLogMessage("More than one meeting is associated with the appointment even though it's not recurring. Requesting sync to attempt a resolution. Appointment is: " + descriptor));
                return true;
            }

            // Exactly one meeting remains here, because the caller ensured at least one and more
            // than one returned above.
            var cachedDescriptor = associatedMeetings.Single();
            Log.Info(UncategorizedLogEvents.Uncategorized_27, account.FormatLogMessage("Cached description: " + cachedDescriptor));
            return cachedDescriptor.IsInSyncWith(descriptor) == false;
        }
    }
}
