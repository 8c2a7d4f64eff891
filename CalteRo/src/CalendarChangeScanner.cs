using System;
using System.Collections.Generic;
using ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions.Helpers;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    /// <summary>
    /// Collects the changes of a mailbox's calendar since a sync state with SyncFolderItems, page
    /// by page until the server has no more.
    /// </summary>
    public class CalendarChangeScanner
    {
        /// <summary>
        /// The most changes SyncFolderItems returns in one response.
        /// </summary>
        public const int MaxChangesReturned = 512;

        private readonly ExchangeBaseService _service;
        private readonly string _smtpAddress;
        private readonly PropertySet _propertySet;
        private readonly DateTime _initialSyncCutOff;

        public ILogger Logger { get; set; } = NullLogger.Instance;

        public CalendarChangeScanner(ExchangeBaseService service, string smtpAddress, PropertySet propertySet, DateTime initialSyncCutOff)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));
            if (smtpAddress == null) throw new ArgumentNullException(nameof(smtpAddress));
            if (propertySet == null) throw new ArgumentNullException(nameof(propertySet));

            _service = service;
            _smtpAddress = smtpAddress;
            _propertySet = propertySet;
            _initialSyncCutOff = initialSyncCutOff;
        }

        /// <summary>
        /// A null or empty sync state starts an initial sync, which skips appointments that ended
        /// before the initial-sync cut-off (recurring masters are kept, as later occurrences may
        /// follow). The result's sync state is the one of the last page.
        /// </summary>
        public ItemChangeResult GetItemChanges(string syncState)
        {
            var isInitialSync = string.IsNullOrEmpty(syncState);
            var folderId = new FolderId(WellKnownFolderName.Calendar, new Mailbox(_smtpAddress));
            var result = new ItemChangeResult { SyncState = syncState };
            var skipped = 0;
            var page = 0;

            while (true)
            {
                var changes = _service.SyncFolderItems(folderId, _propertySet, null, MaxChangesReturned, SyncFolderItemsScope.NormalItems, result.SyncState);
                page++;
                foreach (var change in changes)
                {
                    if (isInitialSync && EndedBeforeCutOff(change))
                    {
                        skipped++;
                        continue;
                    }

                    result.Changes.Add(change);
                }

                result.SyncState = changes.SyncState;
                Logger.Debug(this, "Retrieved page " + page + " of calendar changes for " + _smtpAddress + ": " + changes.Count + " changes" + (changes.MoreChangesAvailable ? ", more available" : ""));
                if (!changes.MoreChangesAvailable)
                {
                    break;
                }
            }

            if (skipped > 0)
            {
                Logger.Debug(this, "Skipped " + skipped + " appointments of " + _smtpAddress + " that ended before the initial sync cut-off " + _initialSyncCutOff.ToString("u"));
            }

            return result;
        }

        private bool EndedBeforeCutOff(ItemChangeBase change)
        {
            if (!(change.Item is AppointmentBase appointment))
            {
                return false;
            }

            if (appointment.TryGetProperty(AppointmentSchema.AppointmentType, out AppointmentType type) && type == AppointmentType.RecurringMaster)
            {
                return false;
            }

            return appointment.TryGetProperty(AppointmentSchema.End, out DateTime end)
                && (end.Kind == DateTimeKind.Utc ? end : end.ToUniversalTime()) < _initialSyncCutOff;
        }
    }
}
