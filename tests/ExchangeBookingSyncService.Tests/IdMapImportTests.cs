/*
 * Checks that App's non-public CopyFileBasedIdMapToDatabase step moves a file-based
 * PersistentDictionary id map into DatabaseAppointmentIdMap. It covers two layouts: the legacy one
 * with string values and the one with CleanGlobalObjectId values. Each case starts from an empty
 * booking database, writes the map folder and invokes the step by reflection. It then checks the
 * imported rows, that the map folder is gone and that a JSON backup exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CalteRo;
using ExchangeBookingSyncService.Ews;
using Microsoft.Isam.Esent.Collections.Generic;
using Xunit;

namespace ExchangeBookingSyncService.Tests
{
    [Collection("SQL Server stand-in")]
    public class IdMapImportTests
    {
        private readonly SqlServerStandIn _standIn;

        public IdMapImportTests(SqlServerStandIn standIn)
        {
            _standIn = standIn;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Start_up_imports_the_file_based_id_map_into_the_database_backs_it_up_and_deletes_it(bool legacy)
        {
            // Dropping and then re-creating the database gives each theory case an empty table, so
            // rows from the other case can't show up among the imported ones.
            _standIn.DropBookingDatabase();
            _standIn.CreateBookingDatabase();
            var idMapFolder = Path.Combine(Paths.StoragePath, "IdMap");
            var backupFolder = Path.Combine(Paths.StoragePath, "Backup_IdMap");
            var occurrenceStart = new DateTime(2026, 3, 5, 9, 0, 0, DateTimeKind.Utc);
            if (legacy)
            {
                // Disposing the store before the import closes the folder that the import reads
                // and then removes.
                using (var store = new PersistentDictionary<string, string>(idMapFolder))
                {
                    store["AAMkSeries"] = "0400SERIES";
                }
            }
            else
            {
                using (var store = new PersistentDictionary<string, ExchangeBookingSyncService.CleanGlobalObjectId>(idMapFolder))
                {
                    store["AAMkSeries"] = new ExchangeBookingSyncService.CleanGlobalObjectId("0400SERIES");
                    store["AAMkOccurrence"] = new ExchangeBookingSyncService.CleanGlobalObjectId("0400SERIES") { OriginalOccurrenceStartTime = occurrenceStart };
                }
            }

            // The method is non-public, so it is reached by reflection and called on a fresh App.
            typeof(App).GetMethod("CopyFileBasedIdMapToDatabase", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new App(), null);

            var imported = new DatabaseAppointmentIdMap().OrderBy(x => x.Key).Select(x => x.Value.EwsId + " " + x.Value.CleanGlobalObjectId).ToArray();
            // Rows are sorted by key, so AAMkOccurrence comes before AAMkSeries. An occurrence
            // carries its original start in its id text, as in 0400SERIES(2026-03-05 09:00:00).
            Assert.Equal(legacy ? new[] { "AAMkSeries 0400SERIES" } : new[] { "AAMkOccurrence 0400SERIES(2026-03-05 09:00:00)", "AAMkSeries 0400SERIES" }, imported);
            Assert.False(Directory.Exists(idMapFolder));
            Assert.True(File.Exists(Path.Combine(backupFolder, "PersistentDictionary.json")));
            // The backup folder is removed so the next case starts without it.
            Directory.Delete(backupFolder, true);
        }
    }
}
