/*
 * Persists per-account calendar monitor state in a SQL table through Dapper, and reads a list of
 * suspended monitors from a configuration table. Each public repository method passes a lambda to
 * Executor.Retry with the argument 3. The lambda builds a fresh Db over a new connection from the
 * factory and disposes it before returning. Db composes every statement from one table name, maps
 * dynamic rows into CalendarMonitorState objects, and matches rows by both the primary and the
 * alias SMTP address of an account. Save and Delete first run that lookup, then choose between
 * INSERT, UPDATE or DELETE.
 */
using Dapper;
using Tallerel;
using Tallerel.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CalteRo
{
    /// <summary>
    /// Repository that opens a new connection for every call and never holds one between calls.
    /// </summary>
    public class DefaultCalendarMonitorStateRepository : CalendarMonitorStateRepository
    {
        /// <summary>
        /// The table name is placed inside square brackets in every statement.
        /// </summary>
        private readonly string _calendarMonitorTableName;
        /// <summary>
        /// Invoked once each time a lambda below runs; the Db built on the connection owns it and
        /// disposes it.
        /// </summary>
        private readonly Func<IDbConnection> _dbConnectionFactory;

        /// <summary>
        /// Only null is rejected here, so an empty table name is accepted.
        /// </summary>
        public DefaultCalendarMonitorStateRepository(string calendarMonitorTableName, Func<IDbConnection> dbConnectionFactory)
        {
            if (calendarMonitorTableName == null) { throw new ArgumentNullException(nameof(calendarMonitorTableName)); }
            if (dbConnectionFactory == null) { throw new ArgumentNullException(nameof(dbConnectionFactory)); }

            _calendarMonitorTableName = calendarMonitorTableName;
            _dbConnectionFactory = dbConnectionFactory;
        }

        public override IEnumerable<CalendarMonitorState> GetAll()
        {
            // ToList forces the rows to be read and mapped while the connection is still open; a
            // lazy sequence returned past the using block would run against a disposed connection.
            return Executor<IEnumerable<CalendarMonitorState>>.Retry(3, () =>
            {
                using (var db = new Db(_calendarMonitorTableName, _dbConnectionFactory()))
                {
                    return db.GetAllMonitorStates().ToList();
                }
            });
        }

        public override CalendarMonitorState FindBy(ExchangeAccount account)
        {
            // Yields null when neither address of the account matches a row.
            return Executor<CalendarMonitorState>.Retry(3, () =>
            {
                using (var db = new Db(_calendarMonitorTableName, _dbConnectionFactory()))
                {
                    return db.FindMonitorStateByAccount(account);
                }
            });
        }

        public override void Delete(CalendarMonitorState state)
        {
            // The lambda returns true only because the generic executor needs a result; the value
            // is discarded.
            Executor<bool>.Retry(3, () =>
            {
                using (var db = new Db(_calendarMonitorTableName, _dbConnectionFactory()))
                {
                    db.DeleteMonitorState(state);
                    return true;
                }
            });
        }

        public override void Save(CalendarMonitorState state)
        {
            Executor<bool>.Retry(3, () =>
            {
                using (var db = new Db(_calendarMonitorTableName, _dbConnectionFactory()))
                {
                    db.SaveMonitorState(state);
                    return true;
                }
            });
        }

        public override bool IsSuspended(ExchangeAccount account)
        {
            return Executor<bool>.Retry(3, () =>
            {
                using (var db = new Db(_calendarMonitorTableName, _dbConnectionFactory()))
                {
                    // Passes the account's SmtpAddress, not its PrimarySmtpAddress, so the
                    // suspension list must hold that form of the address.
                    return db.IsSuspended(account.SmtpAddress);
                }
            });
        }

        /// <summary>
        /// Wraps one open connection for the length of a single repository call and disposes it at
        /// the end.
        /// </summary>
        private sealed class Db : IDisposable
        {
            /// <summary>
            /// The column order matches the INSERT column list in SaveMonitorState; both readers
            /// append their own FROM clause.
            /// </summary>
            private const string CalendarMonitorSelectSql =
                @"SELECT [PrimarySmtpAddress],[SyncState],[SyncStateRecordedAt],[ErrorStateReason],[ErrorStateFirstRecordedAt],[LastCalendarActivityRecordedAt],[SubscriptionId],[SubscriptionGroup]";

            /// <summary>
            /// When an account is passed in, it is attached as given; otherwise an account is
            /// assumed resolved from the stored PrimarySmtpAddress. NULL date columns become
            /// default(DateTime), which mirrors SaveMonitorState writing default dates as NULL.
            /// </summary>
            private static readonly Func<dynamic, ExchangeAccount, CalendarMonitorState> CalendarMonitorDtoMaker = (row, account) =>
            {
                var dto = new CalendarMonitorState(account ?? ExchangeAccount.AssumeResolved(row.PrimarySmtpAddress));
                dto.SubscriptionGroup = row.SubscriptionGroup;
                dto.SubscriptionId = row.SubscriptionId;
                // Sync data is rebuilt only when SyncState is present, so a row with a null
                // SyncState but a LastCalendarActivityRecordedAt value loses that activity time on
                // read.
                if (row.SyncState != null)
                {
                    dto.CalendarSyncState = new CalendarSyncState
                    {
                        State = row.SyncState,
                        RecordedAt = ToUtcDateTime(row.SyncStateRecordedAt) ?? default(DateTime),
                        LastActivityRecordedAt = ToUtcDateTime(row.LastCalendarActivityRecordedAt) ?? default(DateTime)
                    };
                }

                // The error state exists only when a reason is stored; a first-recorded time with
                // no reason is ignored.
                if (row.ErrorStateReason != null)
                {
                    dto.Error = new ErrorState
                    {
                        Reason = row.ErrorStateReason,
                        InErrorSince = ToUtcDateTime(row.ErrorStateFirstRecordedAt) ?? default(DateTime)
                    };
                }

                return dto;
            };

            private readonly string _calendarMonitorTableName;
            private readonly IDbConnection _connection;

            public Db(string calendarMonitorTableName, IDbConnection connection)
            {
                _calendarMonitorTableName = calendarMonitorTableName;
                _connection = connection;
            }

            public IEnumerable<CalendarMonitorState> GetAllMonitorStates()
            {
                var sql = $@"{CalendarMonitorSelectSql} FROM [{_calendarMonitorTableName}];";
                // Passing null makes each state take its account from the row's own address.
                return Query(sql).Select(x => CalendarMonitorDtoMaker(x, null)).Cast<CalendarMonitorState>();
            }

            public CalendarMonitorState FindMonitorStateByAccount(ExchangeAccount account)
            {
                var sql =
                    $@"{CalendarMonitorSelectSql} FROM [{_calendarMonitorTableName}] WHERE [{_calendarMonitorTableName}].[PrimarySmtpAddress] IN @Addresses";
                var addresses = new List<string> { account.PrimarySmtpAddress };
                if (account.PrimarySmtpAddress.Equals(account.SmtpAddress, StringComparison.OrdinalIgnoreCase) == false)
                {
                    addresses.Add(account.SmtpAddress);
                }
                // With no ORDER BY, if both addresses match separate rows, the database decides
                // which row comes first.
                return Query(sql, new { Addresses = addresses.ToArray() }).Select(x => CalendarMonitorDtoMaker(x, account)).FirstOrDefault();
            }

            public void DeleteMonitorState(CalendarMonitorState state)
            {
                // A blank address is rejected before any database access.
                if (string.IsNullOrWhiteSpace(state.SmtpAddress))
                {
                    throw new ArgumentOutOfRangeException(nameof(state), "Cannot delete CalendarMonitorState when SmtpAddress is null or empty.");
                }

                // Existence is checked through both addresses, and the DELETE matches both, so a
                // row stored under either one is removed.
                if (FindMonitorStateByAccount(state.Account) != null)
                {
                    var deleteSql = string.Format($@"DELETE FROM [{_calendarMonitorTableName}] WHERE [{_calendarMonitorTableName}].[PrimarySmtpAddress] IN @Addresses;", _calendarMonitorTableName);
                    // Both addresses are deleted together, so rows stored under the primary
                    // address and rows stored under the alias are removed in one statement.
                    Execute(deleteSql, new { Addresses = new[] { state.Account.PrimarySmtpAddress, state.Account.SmtpAddress } });
                }
                else
                {
                    // Deleting a missing state is logged, not thrown, so callers can delete
                    // repeatedly.
                    Log.Info(UncategorizedLogEvents.Uncategorized_192, "An attempt was made to delete non-existing CalendarMonitorState for SmtpAddress: " + state.SmtpAddress);
                }
            }


            public void SaveMonitorState(CalendarMonitorState state)
            {

                if (string.IsNullOrWhiteSpace(state.SmtpAddress))
                {
                    throw new ArgumentOutOfRangeException(nameof(state), "Cannot save CalendarMonitorState when SmtpAddress is null or empty.");
                }

                // A resolved account is keyed by its primary address, and an unresolved one by its
                // alias. When an account stored under "alias@x" later resolves, the UPDATE finds
                // the row through the alias in Addresses and rewrites its PrimarySmtpAddress to
                // the primary address, which re-keys the row.
                string smtpAddress = state.Account.IsResolved ? state.Account.PrimarySmtpAddress : state.Account.SmtpAddress;
                string smtpAlias = state.Account.SmtpAddress;

                var syncState = state.CalendarSyncState?.State;
                // The recorded time is written only alongside a sync state; default(DateTime) is
                // stored as NULL.
                var syncStateRecordedAt = state.CalendarSyncState?.State != null && state.CalendarSyncState.RecordedAt != default(DateTime) ? state.CalendarSyncState.RecordedAt : (DateTime?)null;

                var errorStateReason = state.Error?.Reason;
                var errorStateFirstRecordedAt = state.Error != null && state.Error.InErrorSince != default(DateTime) ? state.Error.InErrorSince : (DateTime?)null;

                // Unlike the recorded time, the activity time is kept whenever a CalendarSyncState
                // object exists, even if its State is null.
                var lastCalendarActivityRecordedAt = state.CalendarSyncState != null && state.CalendarSyncState.LastActivityRecordedAt != default(DateTime) ? state.CalendarSyncState.LastActivityRecordedAt : (DateTime?)null;

                var parameters = new
                {
                    PrimarySmtpAddress = smtpAddress,
                    SyncState = syncState,
                    SyncStateRecordedAt = syncStateRecordedAt,
                    ErrorStateReason = errorStateReason,
                    ErrorStateFirstRecordedAt = errorStateFirstRecordedAt,
                    LastCalendarActivityRecordedAt = lastCalendarActivityRecordedAt,
                    SubscriptionId = state.SubscriptionId,
                    SubscriptionGroup = state.SubscriptionGroup,
                    Addresses = new[] { smtpAddress, smtpAlias }
                };

                // The existence check runs on the same connection before the write, and both steps
                // share one Db instance.
                if (FindMonitorStateByAccount(state.Account) == null)
                {
                    var insertSql = $@"INSERT INTO [{_calendarMonitorTableName}] ([PrimarySmtpAddress],[SyncState],[SyncStateRecordedAt],[ErrorStateReason],[ErrorStateFirstRecordedAt],[LastCalendarActivityRecordedAt],[SubscriptionId],[SubscriptionGroup]) VALUES (@PrimarySmtpAddress,@SyncState,@SyncStateRecordedAt,@ErrorStateReason,@ErrorStateFirstRecordedAt,@LastCalendarActivityRecordedAt,@SubscriptionId,@SubscriptionGroup)";

                    Execute(insertSql, parameters);
                }
                else
                {
                    var updateSql =
                        $@"UPDATE [{_calendarMonitorTableName}] SET [PrimarySmtpAddress]=@PrimarySmtpAddress,[SyncState]=@SyncState,[SyncStateRecordedAt]=@SyncStateRecordedAt,[ErrorStateReason]=@ErrorStateReason,[ErrorStateFirstRecordedAt]=@ErrorStateFirstRecordedAt,[LastCalendarActivityRecordedAt]=@LastCalendarActivityRecordedAt,[SubscriptionId]=@SubscriptionId,[SubscriptionGroup]=@SubscriptionGroup WHERE [PrimarySmtpAddress] IN @Addresses;";
                    Execute(updateSql, parameters);
                }
            }

            /// <summary>
            /// Reads a single configuration row whose value is a JSON array of addresses. A missing
            /// row or an empty value means not suspended. SingleOrDefault throws if more than one
            /// row has that field name.
            /// </summary>
            internal bool IsSuspended(string smtpAddress)
            {
                if (smtpAddress == null) throw new ArgumentNullException(nameof(smtpAddress));

                const string selectSql = "SELECT [fieldvalue] FROM [configuration] WHERE [fieldname] = 'SuspendedCalendarMonitors'";
                var row = Query(selectSql).SingleOrDefault();
                if (row == null || string.IsNullOrEmpty(row.fieldvalue)) return false;
                List<string> suspended = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(row.fieldvalue);
                // Addresses are compared without regard to case.
                return suspended.Contains(smtpAddress, StringComparer.OrdinalIgnoreCase);
            }

            public void Dispose()
            {
                // Closes the connection that the repository's factory created for this Db.
                _connection.Dispose();
            }

            /// <summary>
            /// Null and UTC values pass through unchanged. Unspecified values are relabelled as UTC
            /// without shifting, so 10:00 Unspecified becomes 10:00 UTC. Local values throw,
            /// because relabelling them would silently change the instant they represent.
            /// </summary>
            private static DateTime? ToUtcDateTime(DateTime? value)
            {
                if (value.HasValue == false || value.Value.Kind == DateTimeKind.Utc) return value;
                if (value.Value.Kind == DateTimeKind.Local) throw new ArgumentException($"Cannot be a local {nameof(DateTime)}", nameof(value));
                return DateTime.SpecifyKind(value.Value, DateTimeKind.Utc);
            }

            private void Execute(string sql, object param = null)
            {
                // Logs the full SQL text with the exception, then rethrows with throw so the
                // original stack reaches the caller.
                try
                {
                    _connection.Execute(sql, param);
                }
                catch (Exception e)
                {
                    Log.Error(UncategorizedLogEvents.Uncategorized_551, "An error occurred while attempting to execute SQL statement: '" + sql + "'", e);
                    throw;
                }
            }

            private IEnumerable<dynamic> Query(string sql, object param = null)
            {
                try
                {
                    // Dapper buffers results by default, so the rows are read during this call and
                    // reader failures are caught and logged here rather than during later
                    // enumeration.
                    return _connection.Query(sql, param);
                }
                catch (Exception e)
                {
                    Log.Error(UncategorizedLogEvents.Uncategorized_552, "An error occurred while attempting to execute SQL statement: '" + sql + "'", e);
                    throw;
                }
            }

            private T ExecuteScalar<T>(string sql)
            {
                try
                {
                    return _connection.ExecuteScalar<T>(sql);
                }
                catch (Exception e)
                {
                    Log.Error(UncategorizedLogEvents.Uncategorized_553, "An error occurred while attempting to execute SQL statement: '" + sql + "'", e);
                    throw;
                }
            }
        }
    }
}
