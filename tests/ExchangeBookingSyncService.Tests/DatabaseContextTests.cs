/*
 * Checks DatabaseContext against a booking database that SqlServerStandIn drops and recreates at
 * the start of each test. The tests cover the existence and schema-version checks, rewriting the
 * port of the stored sync API endpoint, loading Exchange-related meetings with their participants,
 * storing and looking up appointment id entries, and deleting monitor state. Rows are seeded with
 * raw SQL through the same fixture, so each result depends only on what that test inserted. Every
 * class in the collection shares one database, and xUnit runs the tests of one collection one
 * after another, so they never touch it at the same time.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalteRo;
using Dapper;
using Microsoft.Exchange.WebServices.Autodiscover;
using ExchangeBookingSyncService.Configuration;
using Xunit;

namespace ExchangeBookingSyncService.Tests
{
    [Collection("SQL Server stand-in")]
    public class DatabaseContextTests
    {
        private readonly SqlServerStandIn _standIn;

        public DatabaseContextTests(SqlServerStandIn standIn)
        {
            _standIn = standIn;
        }

        /// <summary>
        /// Dropping before creating gives each test an empty schema, whatever an earlier test left
        /// behind.
        /// </summary>
        private void FreshBookingDatabase()
        {
            _standIn.DropBookingDatabase();
            _standIn.CreateBookingDatabase();
        }

        [Fact]
        public async Task Exists_only_once_created_and_compatible_from_schema_version_134()
        {
            // With no database at all, ExistsAsync returns false; it does not throw.
            _standIn.DropBookingDatabase();
            Assert.False(await DatabaseContext.ExistsAsync(CancellationToken.None));

            _standIn.CreateBookingDatabase();
            // SqlClient's pool answers with the failed login for a while (its blocking period).
            SqlConnection.ClearAllPools();
            // A freshly created schema must already count as compatible, so its version is at
            // least 134.
            Assert.True(await DatabaseContext.ExistsAsync(CancellationToken.None));
            Assert.True(await DatabaseContext.IsCompatibleVersionAsync(CancellationToken.None));

            // Lowering the version to 133 makes the check fail, so 134 is the lowest version this
            // test shows being accepted.
            _standIn.Execute("UPDATE [SchemaInfo] SET [Version] = 133;");
            Assert.False(await DatabaseContext.IsCompatibleVersionAsync(CancellationToken.None));

            // With the version table gone, the check still returns false; it does not throw.
            _standIn.Execute("DROP TABLE [SchemaInfo];");
            Assert.False(await DatabaseContext.IsCompatibleVersionAsync(CancellationToken.None));
        }

        [Fact]
        public async Task Api_endpoint_port_is_inserted_when_missing_then_replaced_in_the_stored_address()
        {
            FreshBookingDatabase();
            using (var db = DatabaseContext.Create())
            {
                await db.UpdateSyncApiEndpointPortAsync(8123, CancellationToken.None);
                Assert.Equal(new[] { "http://localhost:8123/" }, StoredEndpoints());

                // An address with a path and no port shows how the update treats an existing
                // value.
                _standIn.Execute("UPDATE [configuration] SET [fieldvalue] = 'http://booking.example/sync/' WHERE [fieldname] = 'ExchangeSyncApiEndpoint';");
                await db.UpdateSyncApiEndpointPortAsync(8124, CancellationToken.None);
                Assert.Equal(new[] { "http://booking.example:8124/sync/" }, StoredEndpoints());
                // The getter reads the port back out of the stored address.
                Assert.Equal(8124, await db.GetCurrentSyncApiEndpointPortAsync(CancellationToken.None));
            }
        }

        /// <summary>
        /// Reads the rows on its own connection, outside DatabaseContext, and returns an array so
        /// that a duplicated row would show up in the assertions.
        /// </summary>
        private static string[] StoredEndpoints()
        {
            using (var connection = new SqlConnection(Config.DbConnectionString))
            {
                return connection.Query<string>("SELECT [fieldvalue] FROM [configuration] WHERE [fieldname] = 'ExchangeSyncApiEndpoint'").ToArray();
            }
        }

        [Fact]
        public void Exchange_related_meetings_that_have_not_ended_carry_their_outlook_participants()
        {
            FreshBookingDatabase();
            // Reservation 1 is in the future with an iCal uid, 2 has only an EWS id and no
            // participants, 3 has ended and 4 has neither id. Participant 3 is not an outlook
            // participant, and participant 2's address is in the resource table.
            _standIn.Execute(@"
INSERT INTO [reservation] ([reservation_id], [outlook_entry_id], [TemporaryAppointmentId], [owner_user_id], [start_time], [end_time], [name], [is_private], [ExchangeOrganizerSmtpAddress]) VALUES
 (1, 'uid1', NULL, 7, '2099-01-01 10:00:00', '2099-01-01 11:00:00', 'Planning', 1, 'org@example.com'),
 (2, NULL, 'ews2', 7, '2099-01-02 10:00:00', '2099-01-02 11:00:00', 'Alone', 0, 'org@example.com'),
 (3, 'uid3', NULL, 7, '2000-01-01 10:00:00', '2000-01-01 11:00:00', 'Ended', 0, 'org@example.com'),
 (4, NULL, NULL, 7, '2099-01-03 10:00:00', '2099-01-03 11:00:00', 'Not in Exchange', 0, 'org@example.com');
INSERT INTO [participant] ([participant_id], [email], [exchange_mail], [is_outlook_participant]) VALUES
 (1, 'ann@example.com', '/o=ann', 1), (2, 'room@example.com', NULL, 1), (3, 'bob@example.com', NULL, 0);
INSERT INTO [resource] ([ExchangeEmailAddress]) VALUES ('room@example.com');
INSERT INTO [reservationparticipant] ([reservation_id], [participant_id]) VALUES (1, 1), (1, 2), (1, 3), (3, 1), (4, 1);");

            using (var db = DatabaseContext.Create())
            {
                var meetings = db.LoadExchangeRelatedMeetings().OrderBy(m => m.Id).ToList();

                // Reservation 3 drops out because it has ended, and reservation 4 because it has
                // no Exchange id.
                Assert.Equal(new[] { 1, 2 }, meetings.Select(m => m.Id));
                var planning = meetings[0];
                Assert.Equal(("uid1", 7, "org@example.com", true, "Planning"), (planning.ICalUid, planning.OwnerId, planning.OrganizerSmtpAddress, planning.IsPrivate, planning.Subject));
                // The stored time comes back unchanged, marked as UTC.
                Assert.Equal(new DateTime(2099, 1, 1, 10, 0, 0, DateTimeKind.Utc), planning.StartUtc);
                Assert.Equal(DateTimeKind.Utc, planning.EndUtc.Kind);
                // The non-outlook participant is left out; the one whose address matches a
                // resource gets true, the other gets false.
                Assert.Equal(new[] { ("ann@example.com", "/o=ann", (bool?)false), ("room@example.com", null, true) },
                    planning.Participants.Select(p => (p.SmtpAddress, p.ExchangeAddress, p.IsExchangeResource)).OrderBy(p => p.SmtpAddress));
                Assert.Equal("ews2", meetings[1].EwsId);
                // A meeting without participant rows gets an empty list, not null, because
                // Assert.Empty would throw on null.
                Assert.Empty(meetings[1].Participants);
            }
        }

        [Fact]
        public void Appointment_ids_round_trip_and_are_found_by_clean_global_object_id()
        {
            FreshBookingDatabase();
            // The occurrence and the master share one id string and differ only in the occurrence
            // start time.
            var occurrence = new ExchangeAppointmentIdMapEntry
            {
                EwsId = "ews-1",
                CleanGlobalObjectId = new CalteRo.CleanGlobalObjectId("040000008200E0") { OriginalOccurrenceStartTime = new DateTime(2099, 3, 4, 9, 30, 0, DateTimeKind.Utc) },
                MailboxSmtpAddress = "org@example.com"
            };
            var master = new ExchangeAppointmentIdMapEntry { EwsId = "ews-2", CleanGlobalObjectId = new CalteRo.CleanGlobalObjectId("040000008200E0"), MailboxSmtpAddress = "org@example.com" };

            using (var db = DatabaseContext.Create())
            {
                // In an empty database the lookup reports false.
                Assert.False(db.TryGetExchangeAppointmentId("ews-1", out _));

                db.SaveExchangeAppointmentId("ews-1", occurrence);
                db.SaveExchangeAppointmentId("ews-2", master);
                occurrence.IsDeleted = true;
                // Saving under an existing key replaces the entry, so the read-back entry carries
                // IsDeleted.
                db.SaveExchangeAppointmentId("ews-1", occurrence);

                Assert.True(db.TryGetExchangeAppointmentId("ews-1", out var stored));
                Assert.Equal(occurrence, stored);
                // The occurrence time is read back marked as UTC.
                Assert.Equal(DateTimeKind.Utc, stored.CleanGlobalObjectId.OriginalOccurrenceStartTime.Value.Kind);
                // A lookup by id string returns both the occurrence and the master, because it
                // does not filter on occurrence time.
                Assert.Equal(new[] { occurrence, master }, db.GetExchangeAppointmentIdBy("040000008200E0").OrderBy(e => e.EwsId));
                // An id string with no rows gives an empty sequence.
                Assert.Empty(db.GetExchangeAppointmentIdBy("0400000082FFFF"));
                // Each entry is keyed by the EWS id it was saved under.
                Assert.Equal(new[] { ("ews-1", occurrence), ("ews-2", master) }, db.LoadAllExchangeAppointmentIds().Select(p => (p.Key, p.Value)).OrderBy(p => p.Key));
            }
        }

        [Fact]
        public void A_monitor_state_stored_under_an_alias_is_deleted_once_the_alias_resolves_to_another_primary_address()
        {
            FreshBookingDatabase();
            // The repository opens its own connections through the factory it is given.
            var repository = new DefaultCalendarMonitorStateRepository("UserCalendarMonitor", DatabaseContext.CreateOpenedDbConnection);
            // The state is stored under the alias, as given, without resolution.
            repository.Save(new CalendarMonitorState(ExchangeAccount.AssumeResolved("ann.alias@example.com")));

            var resolved = ExchangeAccount.AssumeResolved("ann.alias@example.com");
            // The same alias now resolves to a different primary address, but deleting that state
            // must still remove the row that was stored under the alias.
            resolved.Settings.Settings[UserSettingName.AutoDiscoverSMTPAddress] = "ann@example.com";
            repository.Delete(new CalendarMonitorState(resolved));
            Assert.Empty(repository.GetAll());
        }
    }
}
