/*
 * Wraps one open SQL Server connection and uses Dapper to read bookings linked to Exchange, read
 * and write values in the configuration table, and keep a table that maps Exchange Web Services
 * item IDs to clean global object IDs. A context can only be built by the static factories, which
 * open the connection first. The caller owns the instance and must dispose it to close that
 * connection. The static probes open a short-lived context just to check reachability or schema
 * version. Every statement runs through the private helpers at the end, which log the failing SQL
 * and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using ExchangeBookingSyncService.Configuration;
using CalteRo;
using Tallerel;
using Tallerel.Interchange.Messaging;
using Tallerel.Logging;

namespace ExchangeBookingSyncService
{
    public sealed partial class DatabaseContext : IDbAppointmentIdMapping, IDisposable
    {
        private const string ConfigurationSql = "SELECT [fieldvalue] FROM [configuration] WHERE [fieldname] = @FieldName;";

        /// <summary>
        /// Opened before the constructor runs and released only by Dispose; every query and command
        /// in this class runs on it.
        /// </summary>
        private readonly IDbConnection _connection;

        /// <summary>
        /// Private so that a context never exists without an already opened connection.
        /// </summary>
        private DatabaseContext(IDbConnection connection)
        {
            _connection = connection;
        }

        public static async Task<DatabaseContext> CreateAsync(CancellationToken cancellationToken)
        {
            return new DatabaseContext(await CreateOpenedDbConnectionAsync(cancellationToken));
        }

        public static DatabaseContext Create()
        {
            return new DatabaseContext(CreateOpenedDbConnection());
        }

        private static async Task<IDbConnection> CreateOpenedDbConnectionAsync(CancellationToken cancellationToken)
        {
            var connection = new SqlConnection(Config.DbConnectionString);
            await connection.OpenAsync(cancellationToken);
            return connection;
        }

        /// <summary>
        /// Public and returns a bare opened connection; whoever calls it owns the connection and
        /// must dispose it.
        /// </summary>
        public static IDbConnection CreateOpenedDbConnection()
        {
            var connection = new SqlConnection(Config.DbConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Opens and at once disposes a context. It completes silently on success or lets the
        /// connection exception propagate.
        /// </summary>
        public static async Task TestConnectionAsync(CancellationToken cancellationToken)
        {
            using (await CreateAsync(cancellationToken))
            {
            }
        }

        public static void TestConnection()
        {
            using (Create())
            {
            }
        }

        /// <summary>
        /// Returns whether or not it is possible to connect to the database.
        /// </summary>
        public static async Task<bool> ExistsAsync(CancellationToken cancellationToken)
        {
            // Only "cannot open database" (4060) maps to false. Login failures, network errors and
            // cancellation still throw.
            try
            {
                await TestConnectionAsync(cancellationToken);
                return true;
            }
            catch (SqlException ex)
            {
                // SQL Server error #4060: can't open the database (not created).
                if (ex.Number == 4060)
                    return false;
                else
                    throw;
            }
        }

        /// <summary>
        /// Returns whether or not the database connection exists, and if true the schema version is satisfactory.
        /// </summary>
        public static async Task<bool> IsCompatibleVersionAsync(CancellationToken cancellationToken)
        {
            // Schema version 134 is the minimum. A database without a SchemaInfo table reports 0
            // and so counts as incompatible. A failure to connect propagates from CreateAsync
            // rather than returning false.
            using (var db = await CreateAsync(cancellationToken))
                return await db.GetLatestMigrationVersionAsync(cancellationToken) >= 134;
        }

        /// <summary>
        /// Returns the configured message queue prefix, or null if none is configured.
        /// </summary>
        public async Task<string> LoadMessageQueuePrefixConfigurationAsync(CancellationToken cancellationToken)
        {
            // A null or absent row yields null. Cast<string> throws if the stored value is not a
            // string.
            return (await QueryAsync(ConfigurationSql, new { FieldName = "MessageQueuePrefix" }, cancellationToken)).Select(c => c.fieldvalue).Cast<string>().SingleOrDefault();
        }

        /// <summary>
        /// The left joins return one row per participant, or a single row with null participant
        /// columns when there is none. GroupBy folds them back to one meeting per reservation_id.
        /// For example, reservation 7 with three participants gives three rows, one group and one
        /// MeetingMetaData.
        /// </summary>
        public IEnumerable<MeetingMetaData> LoadExchangeRelatedMeetings()
        {
            var meetings = new List<MeetingMetaData>();

            IEnumerable<IGrouping<dynamic, dynamic>> bookings = Query(@"SELECT
 [reservation].[reservation_id]
,[reservation].[outlook_entry_id]
,[reservation].[TemporaryAppointmentId]
,[reservation].[outlook_org_start_date]
,[reservation].[owner_user_id]
,[reservation].[start_time]
,[reservation].[end_time]
,[reservation].[name]
,[reservation].[is_private]
,[reservation].[deleted]
,[reservation].[ExchangeOrganizerSmtpAddress]
,[participant].[participant_id]
,[participant].[email]
,[participant].[exchange_mail]
,[participant].[is_outlook_participant]
,[resource].[ExchangeEmailAddress]
 FROM [reservation]
 LEFT JOIN [reservationparticipant] ON [reservationparticipant].[reservation_id] = [reservation].[reservation_id]
 LEFT JOIN [participant] ON [participant].[participant_id] = [reservationparticipant].[participant_id]
 LEFT JOIN [resource] ON [resource].[ExchangeEmailAddress] = [participant].[email]
 WHERE ([outlook_entry_id] IS NOT NULL OR [TemporaryAppointmentId] IS NOT NULL) AND [reservation].[end_time] > getdate()", null).GroupBy(r => r.reservation_id).ToList();

            foreach (var booking in bookings)
            {
                // Reservation columns repeat on every row of a group, so the first row supplies
                // them all.
                var row = booking.First();

                // Date columns pass through ToUtcDateTime, which relabels them as UTC without
                // shifting the clock value.
                var result = new MeetingMetaData
                {
                    Id = row.reservation_id,
                    ICalUid = row.outlook_entry_id,
                    EwsId = row.TemporaryAppointmentId,
                    OriginalOccurenceStartUtc = ToUtcDateTime(row.outlook_org_start_date),
                    OwnerId = row.owner_user_id,
                    OrganizerSmtpAddress = row.ExchangeOrganizerSmtpAddress,
                    IsPrivate = row.is_private,
                    StartUtc = ToUtcDateTime(row.start_time),
                    EndUtc = ToUtcDateTime(row.end_time),
                    Subject = row.name,
                    IsDeleted = row.deleted
                };


                // Skips the phantom participant produced by a reservation with no participants.
                // Only rows flagged is_outlook_participant = 1 are added. IsExchangeResource is
                // true when the participant's email matched a resource's ExchangeEmailAddress in
                // the join.
                if (row.participant_id != null)
                {
                    foreach (var x in booking.Where(x => x.is_outlook_participant == 1))
                    {
                        result.Participants.Add(new QuabeLio.Descriptors.ParticipantDescriptor
                        {
                            SmtpAddress = x.email,
                            ExchangeAddress = x.exchange_mail,
                            IsExchangeResource = x.ExchangeEmailAddress != null
                        });
                    }
                }

                meetings.Add(result);
            }

            return meetings;
        }

        /// <summary>
        /// Delegates to EwsConfiguration and reuses this context's open connection.
        /// </summary>
        public IReadOnlyList<EwsConfiguration> LoadEwsConfiguration()
        {
            return EwsConfiguration.LoadFromDatabase(_connection);
        }

        public async Task<int> GetCurrentSyncApiEndpointPortAsync(CancellationToken cancellationToken)
        {
            return Uri.TryCreate(await GetCurrentSyncApiEndpointAsync(cancellationToken), UriKind.Absolute, out var endpoint) ? endpoint.Port : 0;
        }

        public async Task UpdateSyncApiEndpointPortAsync(int port, CancellationToken cancellationToken)
        {
            var current = await GetCurrentSyncApiEndpointAsync(cancellationToken);
            // An INSERT is chosen only when no row exists (null). An existing empty or unparsable
            // value is overwritten by UPDATE.
            var updateNeeded = current is null;
            var newEndpoint = current;
            if (string.IsNullOrEmpty(newEndpoint) || !Uri.TryCreate(newEndpoint, UriKind.Absolute, out var endpoint))
            {
                // A value that is empty or cannot be parsed is replaced by a localhost endpoint on
                // the given port.
                newEndpoint = $"http://localhost:{port}/";
            }
            else
            {
                newEndpoint = new UriBuilder(endpoint) { Port = port }.Uri.AbsoluteUri;
            }

            if (newEndpoint != current)
            {
                var sql = updateNeeded
                    ? "INSERT INTO [configuration] ([fieldname], [fieldvalue], [description]) VALUES ('ExchangeSyncApiEndpoint', @EndPoint,'The API endpoint for the Exchange<->Booking synchronization service');"
                    : "UPDATE [configuration] SET [fieldvalue] = @EndPoint WHERE [fieldname] = 'ExchangeSyncApiEndpoint';";

                await ExecuteAsync(sql, new { EndPoint = newEndpoint }, cancellationToken);
            }
        }

        private async Task<string> GetCurrentSyncApiEndpointAsync(CancellationToken cancellationToken)
        {
            return (await QueryAsync(ConfigurationSql, new { FieldName = "ExchangeSyncApiEndpoint" }, cancellationToken)).Select(c => c.fieldvalue).Cast<string>().SingleOrDefault();
        }

        /// <summary>
        /// Closes the connection held since construction.
        /// </summary>
        public void Dispose()
        {
            _connection.Dispose();
        }

        #region Appointment ID mapping

        /// <summary>
        /// Null and UTC values pass through, and Unspecified values (as SqlClient returns datetime
        /// columns) keep their clock value but are marked UTC. Local values are rejected with
        /// ArgumentException.
        /// </summary>
        private static DateTime? ToUtcDateTime(DateTime? value)
        {
            if (!value.HasValue || value.Value.Kind == DateTimeKind.Utc) return value;
            if (value.Value.Kind == DateTimeKind.Local) throw new ArgumentException("Cannot be a local DateTime", nameof(value));
            return DateTime.SpecifyKind(value.Value, DateTimeKind.Utc);
        }

        public bool RemoveExchangeAppointmentId(string ewsId)
        {
            return true;
        }

        /// <summary>
        /// Returns false with a null entry when no row matches. SingleOrDefault throws if two rows
        /// share the EwsId. The entry's EwsId is taken from the argument, not from the column.
        /// </summary>
        public bool TryGetExchangeAppointmentId(string ewsId, out ExchangeAppointmentIdMapEntry entry)
        {
            entry = Query("SELECT [EwsId], [CleanGlobalObjectId], [OriginalOccurrenceStartTime], [MailboxSmtpAddress], [IsDeleted] FROM [ExchangeAppointmentId] WHERE [EwsId] = CAST(@EwsId as VARCHAR(512))", new { EwsId = ewsId })
                .Select(x => new ExchangeAppointmentIdMapEntry
                {
                    EwsId = ewsId,
                    CleanGlobalObjectId = new CleanGlobalObjectId { Id = x.CleanGlobalObjectId, OriginalOccurrenceStartTime = x.OriginalOccurrenceStartTime != null ? ToUtcDateTime(x.OriginalOccurrenceStartTime) : null },
                    MailboxSmtpAddress = x.MailboxSmtpAddress,
                    IsDeleted = x.IsDeleted
                }).SingleOrDefault();
            return entry != null;
        }

        public void SaveExchangeAppointmentId(string ewsId, ExchangeAppointmentIdMapEntry value)
        {
            // Both arguments are required, and value.CleanGlobalObjectId must be non-null because
            // its Id is read unconditionally below.
            if (ewsId == null) throw new ArgumentNullException(nameof(ewsId));
            if (value == null) throw new ArgumentNullException(nameof(value));

            // The lookup decides between UPDATE and INSERT. It also skips the write entirely when
            // the stored entry Equals the new one.
            var exists = TryGetExchangeAppointmentId(ewsId, out var oldValue);
            if (exists && value.Equals(oldValue)) return;

            if (exists)
            {
                const string sql =
                    "UPDATE [ExchangeAppointmentId] SET [CleanGlobalObjectId] = @CleanGlobalObjectId, [OriginalOccurrenceStartTime] = @OriginalOccurrenceStartTime, [MailboxSmtpAddress] = @MailboxSmtpAddress, [IsDeleted] = @IsDeleted WHERE [EwsId] = @EwsId;";
                Execute(sql, new
                {
                    CleanGlobalObjectId = value.CleanGlobalObjectId.Id,
                    OriginalOccurrenceStartTime = value.CleanGlobalObjectId.OriginalOccurrenceStartTime?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    value.MailboxSmtpAddress,
                    IsDeleted = value.IsDeleted,
                    EwsId = ewsId
                });
                return;
            }

            const string qry = @"INSERT INTO [ExchangeAppointmentId] ([EwsId], [CleanGlobalObjectId], [OriginalOccurrenceStartTime], [MailboxSmtpAddress], [IsDeleted]) VALUES (@EwsId, @CleanGlobalObjectId, @OriginalOccurrenceStartTime, @MailboxSmtpAddress, @IsDeleted);";
            Execute(qry, new
            {
                EwsId = ewsId,
                CleanGlobalObjectId = value.CleanGlobalObjectId.Id,
                OriginalOccurrenceStartTime = value.CleanGlobalObjectId.OriginalOccurrenceStartTime?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                value.MailboxSmtpAddress,
                IsDeleted = value.IsDeleted
            });
        }

        /// <summary>
        /// Can return several entries, one per row with the same clean global object ID. Here EwsId
        /// comes from each row. The projection runs lazily over rows that Query has already
        /// buffered.
        /// </summary>
        public IEnumerable<ExchangeAppointmentIdMapEntry> GetExchangeAppointmentIdBy(string cleanGlobalObjectId)
        {
            return Query("SELECT [EwsId],[CleanGlobalObjectId],[OriginalOccurrenceStartTime],[MailboxSmtpAddress],[IsDeleted] FROM [ExchangeAppointmentId] WHERE [CleanGlobalObjectId] = @CleanGlobalObjectId", new { CleanGlobalObjectId = cleanGlobalObjectId })
                .Select(x => new ExchangeAppointmentIdMapEntry
                {
                    EwsId = x.EwsId,
                    CleanGlobalObjectId = new CleanGlobalObjectId { Id = x.CleanGlobalObjectId, OriginalOccurrenceStartTime = x.OriginalOccurrenceStartTime != null ? ToUtcDateTime(x.OriginalOccurrenceStartTime) : null },
                    MailboxSmtpAddress = x.MailboxSmtpAddress,
                    IsDeleted = x.IsDeleted
                });
        }

        /// <summary>
        /// Returns every mapping row paired with its EwsId as the key. Duplicate keys, if present,
        /// are passed through unchanged.
        /// </summary>
        public IEnumerable<KeyValuePair<string, ExchangeAppointmentIdMapEntry>> LoadAllExchangeAppointmentIds()
        {
            return Query("SELECT [EwsId],[CleanGlobalObjectId],[OriginalOccurrenceStartTime],[MailboxSmtpAddress],[IsDeleted] FROM [ExchangeAppointmentId]")
                .Select(x => new KeyValuePair<string, ExchangeAppointmentIdMapEntry>((string)x.EwsId, new ExchangeAppointmentIdMapEntry
                {
                    EwsId = x.EwsId,
                    CleanGlobalObjectId = new CleanGlobalObjectId { Id = x.CleanGlobalObjectId, OriginalOccurrenceStartTime = x.OriginalOccurrenceStartTime != null ? ToUtcDateTime(x.OriginalOccurrenceStartTime) : null },
                    MailboxSmtpAddress = x.MailboxSmtpAddress,
                    IsDeleted = x.IsDeleted
                }));
        }

        /// <summary>
        /// Reads the highest applied migration version. Error 208 (SchemaInfo table missing) maps
        /// to 0 so uninitialised databases read as incompatible, and all other SQL errors rethrow.
        /// </summary>
        private async Task<int> GetLatestMigrationVersionAsync(CancellationToken cancellationToken)
        {
            try
            {
                return await _connection.ExecuteScalarAsync<int>(new CommandDefinition("SELECT MAX([Version]) FROM [SchemaInfo]", cancellationToken: cancellationToken));
            }
            catch (SqlException ex)
            {
                // SQL Server error #208: invalid object name (table not found).
                if (ex.Number == 208)
                    return 0;

                throw;
            }
        }

        #endregion Appointment ID mapping

        #region Helper methods

        /// <summary>
        /// Logs the statement text under event 492 before rethrowing with "throw;", which keeps the
        /// original stack trace.
        /// </summary>
        private void Execute(string sql, object parameters)
        {
            try
            {
                _connection.Execute(sql, parameters);
            }
            catch (Exception ex)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_492, $"An error occurred while attempting to execute SQL statement: '{sql}'", ex);
                throw;
            }
        }

        private async Task ExecuteAsync(string sql, object parameters, CancellationToken cancellationToken)
        {
            try
            {
                await _connection.ExecuteAsync(new CommandDefinition(sql, parameters, cancellationToken: cancellationToken));
            }
            catch (Exception ex)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_492, $"An error occurred while attempting to execute SQL statement: '{sql}'", ex);
                throw;
            }
        }

        /// <summary>
        /// buffered: true reads every row inside the try, so read errors are logged here too and
        /// the rows outlive the data reader. Rows are dynamic and are accessed by column name.
        /// </summary>
        private IEnumerable<dynamic> Query(string sql, object parameters = null)
        {
            try
            {
                return _connection.Query(sql, parameters, buffered: true);
            }
            catch (Exception ex)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_493, $"An error occurred while attempting to execute SQL statement: '{sql}'", ex);
                throw;
            }
        }

        /// <summary>
        /// Async counterpart that logs under event 493 and passes the cancellation token through
        /// CommandDefinition.
        /// </summary>
        private async Task<IEnumerable<dynamic>> QueryAsync(string sql, object parameters, CancellationToken cancellationToken)
        {
            try
            {
                return await _connection.QueryAsync(new CommandDefinition(sql, parameters, cancellationToken: cancellationToken));
            }
            catch (Exception ex)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_493, $"An error occurred while attempting to execute SQL statement: '{sql}'", ex);
                throw;
            }
        }

        #endregion
    }
}
