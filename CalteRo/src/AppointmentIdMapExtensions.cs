/*
 * Copies entries from an ESENT persistent dictionary on disk into an AppointmentIdMap, keyed by
 * EWS id. Each entry maps that id to a CleanGlobalObjectId. The public entry point logs any
 * exception instead of propagating it, so a failing store can leave the map partly filled or
 * untouched. The store may be in a legacy layout with string values. That layout is detected by
 * opening the store with the typed value and matching the error message. Legacy values are parsed
 * into CleanGlobalObjectId before entries are copied.
 */
using System;
using Microsoft.Isam.Esent.Collections.Generic;
using Tallerel;
using Tallerel.IO;
using TallerelSync;
using TallerelSync.SyncEngine.IO;

namespace CalteRo
{
    public static class AppointmentIdMapExtensions
    {
        public static void ImportFromPersistentDictionary(this AppointmentIdMap map, DirectoryPath path)
        {
            try
            {
                ImportFromPersistentDictionaryImpl(map, path);
            }
            catch (Exception ex)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_779,
                    $"An error occurred while attempting to import map entries from persistent dictionary: {(string)path}", ex);
            }
        }

        private static void ImportFromPersistentDictionaryImpl(AppointmentIdMap map, DirectoryPath path)
        {
            // A missing directory means there is nothing to import.
            if (!path.Exists)
                return;


            // Attempt to open the persistent dictionary as a legacy CleanGlobalObjectId dictionary.
            System.Collections.Generic.IDictionary<string, ExchangeBookingSyncService.CleanGlobalObjectId> idict =
                new System.Collections.Generic.Dictionary<string, ExchangeBookingSyncService.CleanGlobalObjectId>();
            // A legacy store is read fully into an in-memory dictionary first, and then each
            // string value is parsed by the CleanGlobalObjectId constructor.
            if (IsLegacyDictionary((string)path))
            {
                var dict = new AutoFlushingPersistentDictionary<string, string>((string)path);
                foreach (var item in new System.Collections.Generic.Dictionary<string, string>(dict))
                {
                    idict[item.Key] = new ExchangeBookingSyncService.CleanGlobalObjectId(item.Value);
                }
            }
            else
            {
                idict = new AutoFlushingPersistentDictionary<string, ExchangeBookingSyncService.CleanGlobalObjectId>((string)path);
            }

            // Add all items to the map.
            foreach (var item in idict)
            {
                // Entries with a null key or null Id are skipped. An existing map entry with the
                // same EWS id is overwritten.
                if (item.Key != null && item.Value.Id != null)
                {
                    map[item.Key] = new ExchangeAppointmentIdMapEntry
                    {
                        EwsId = item.Key,
                        CleanGlobalObjectId = new CleanGlobalObjectId
                        {
                            Id = item.Value.Id,
                            OriginalOccurrenceStartTime = item.Value.OriginalOccurrenceStartTime,
                        },
                    };
                }
            }
        }

        /// <summary>
        /// Probes the store by opening it with CleanGlobalObjectId values. Only an
        /// ArgumentException whose message names string/string types marks it as legacy. Other
        /// ArgumentExceptions give false, and other exception types propagate to the caller.
        /// </summary>
        private static bool IsLegacyDictionary(string database)
        {
            try
            {
                using (var dict = new PersistentDictionary<string, ExchangeBookingSyncService.CleanGlobalObjectId>(database))
                {
                    /* Do nothing to test if this is a legacy dictionary */
                }
            }
            catch (ArgumentException e)
            {
                if (e.Message.StartsWith("Database is of type <System.String, System.String>"))
                    return true;
            }

            return false;
        }
    }
}
