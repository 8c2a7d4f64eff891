using System;
using System.Globalization;
using System.Threading.Tasks.Dataflow;
using Microsoft.Exchange.WebServices.Data;
using Polly;
using Tallerel;
using ChangeType = Microsoft.Exchange.WebServices.Data.ChangeType;

namespace CalteRo
{
    public class CalendarMonitoringDiagnosticsDetails
    {
        public int AllUserCount { get; set; }
        public int ActiveUserCount { get; set; }
        public int PendingUserCount { get; set; }
        public int InitializingUserCount { get; set; }
        public int ErrorUserCount { get; set; }
        public int InactiveUserCount { get; set; }
        public int IgnoredUserCount { get; set; }

    }

    /// <summary>
    /// Per-mailbox monitoring state: subscription, last error, sync state and count of pending
    /// notifications.
    /// </summary>
    public class CalendarMonitorState
    {
        public ExchangeAccount Account { get; }

        /// <summary>
        /// Uses the resolved primary address once the account has been resolved, and the configured
        /// address until then.
        /// </summary>
        public string SmtpAddress => Account.IsResolved ? Account.PrimarySmtpAddress : Account.SmtpAddress;

        public string SubscriptionGroup { get; set; }
        public string SubscriptionId { get; set; }

        public ErrorState Error { get; set; }
        
        public CalendarSyncState CalendarSyncState { get; set; }

        /// <summary>
        /// This is a field so it can be updated by reference, for example with Interlocked.
        /// </summary>
        internal int _pendingNotifications;
        public int PendingNotifications => _pendingNotifications;
        
        public CalendarMonitorState(ExchangeAccount account)
        {
            if (account == null)
            {
                throw new ArgumentNullException(nameof(account));

            }

            Account = account;
        }

        /// <summary>
        /// Keeps the time of the first error and replaces only the reason, so InErrorSince marks
        /// the start of the current error run.
        /// </summary>
        public void RecordError(string error)
        {
            if (Error == null)
            {
                Error = new ErrorState();
            }

            Error.Reason = error;
        }

        /// <summary>
        /// The next recorded error starts a new run with a fresh timestamp.
        /// </summary>
        public void ClearErrors()
        {
            Error = null;
        }
    }

    public class ErrorState
    {
        public DateTime InErrorSince { get; set; }
        public string Reason { get; set; }

        public ErrorState()
        {
            InErrorSince = SystemTime.UtcNow();
        }

        public override string ToString()
        {
            return Reason + Environment.NewLine + " (First error recorded at: " + InErrorSince.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + ")";
        }
    }

    public class CalendarSyncState
    {
        public string State { get; set; }
        public DateTime RecordedAt { get; set; }
        public DateTime LastActivityRecordedAt { get; set; }

        /// <summary>
        /// LastActivityRecordedAt comes from the caller; RecordedAt is the current UTC time.
        /// </summary>
        public static CalendarSyncState Record(string syncState, DateTime lastCalendarActivityRecordedAt)
        {
            
            return new CalendarSyncState
            {
                State = syncState,
                LastActivityRecordedAt = lastCalendarActivityRecordedAt,
                RecordedAt = SystemTime.UtcNow()
            };
        }

        /// <summary>
        /// A null state converts to null, so the result can be stored or compared as a plain
        /// string.
        /// </summary>
        public static implicit operator string(CalendarSyncState syncState)
        {
            return syncState?.State;
        }

        public override string ToString()
        {
            return State + Environment.NewLine + " (Recorded at: " + RecordedAt.ToString("yyyy-MM-dd HH:mm:ss") + ")";
        }
    }
}
