/*
 * Holds calendar monitors that failed, each with a time before which it must not be retried, and
 * hands them back to the initialization queue once that time has passed. PrepareErrorQueueEntry
 * picks the delay from the kind of error and whether the monitor was ready. Enqueue adds an entry
 * at most once per account, and a timer drains due entries every five minutes. All queue and
 * statistics access goes through one lock, and per-account statistics record how often each
 * account was queued and when it was last retried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using Tallerel;
using Tallerel.Collections;
using Tallerel.Processing;
using SyreTor.Commons;

namespace CalteRo
{
    partial class CalendarMonitorErrorQueue : IDisposable
    {
        /// <summary>
        /// Delay for a monitor that is not ready when the error kind matches none of the switch
        /// cases.
        /// </summary>
        private readonly TimeSpan DefaultDurationBetweenRetries = TimeSpan.FromMinutes(5);
        private readonly object _syncRoot = new object();
        private readonly PriorityQueue<ErrorQueueEntry> _errorQueue = new PriorityQueue<ErrorQueueEntry>();
        private readonly CalendarMonitorInitializationQueue _initializationQueue;
        /// <summary>
        /// Keyed by account, not by monitor instance; entries are created on first use and stay
        /// after the queue is cleared or drained.
        /// </summary>
        private readonly Dictionary<ExchangeAccount, ErrorStatistics> _errorStastistics = new Dictionary<ExchangeAccount, ErrorStatistics>();
        private readonly Timer _errorQueuetimer;
        public CalendarMonitorErrorQueue(CalendarMonitorInitializationQueue initializationQueue)
        {
            _initializationQueue = initializationQueue;
            // The callback runs on a thread-pool thread. It does nothing while the queue is empty;
            // otherwise it re-queues every due monitor for Init and stamps its account's last
            // retry time.
            _errorQueuetimer = new Timer(cb =>
            {
                if (!IsEmpty)
                {
                    Log.Info(UncategorizedLogEvents.Uncategorized_842, "Checking if any erroneous calendar monitors are eligable for reinitialization....");
                    foreach (var monitor in GetCalendarMonitorsEligableForReinitialization())
                    {
                        Log.Info(UncategorizedLogEvents.Uncategorized_843,
                            monitor.FormatLogMessage("Erroneous calendar monitor scheduled for reinitialization.."));
                        _initializationQueue.Enqueue(monitor);
                        GetStatistics(monitor).LastRetriedAt = SystemTime.UtcNow();
                    }
                }
            });
            // First check comes five minutes after construction, then every five minutes, so even
            // a zero delay waits up to one interval.
            _errorQueuetimer.Change(TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5));
        }
        

        bool IsEmpty
        {
            get
            {
                lock (_syncRoot)
                {
                    return _errorQueue.Count == 0;
                }
            }
        }
        /// <summary>
        /// Iterator: the lock is held for the whole enumeration, including the caller's loop body,
        /// which re-enters it on the same thread through GetStatistics. Due entries with disposed
        /// monitors are still dequeued, but they are dropped rather than yielded.
        /// </summary>
        IEnumerable<CalendarMonitor> GetCalendarMonitorsEligableForReinitialization()
        {
            lock (_syncRoot)
            {
                // Only the front entry is checked, so draining stops as soon as that entry is not
                // yet due.
                while (IsNextEntryEligableForReinitialization())
                {
                    var entry = _errorQueue.Dequeue();
                    if (!entry.Monitor.IsDisposed)
                    {
                        yield return entry.Monitor;
                    }
                }
            }
        }
        bool IsNextEntryEligableForReinitialization()
        {
            lock (_syncRoot)
            {
                if (_errorQueue.Count == 0)
                {
                    return false;
                }
                return _errorQueue.Peek().EligableForRetryAt <= SystemTime.UtcNow();
            }
        }

        public ErrorQueueEntry PrepareErrorQueueEntry(CalendarMonitor monitor, Exception error)
        {
            var durationBetweenRetries = DefaultDurationBetweenRetries;
            // A monitor that was ready before failing gets no delay by default; any matched error
            // kind below overrides that.
            if (monitor.IsReady)
            {
                durationBetweenRetries = TimeSpan.Zero;
            }
            // General and AccountResolutionError have no case and keep the default of five minutes
            // or zero. Example: a not-ready monitor hit by throttling at 10:00 becomes eligible at
            // 10:30.
            switch (Interpret(error))
            {
                case ErrorInterpretation.Transient:
                    durationBetweenRetries = TimeSpan.FromMinutes(2);
                    break;
                case ErrorInterpretation.NonExistingMailbox:
                    durationBetweenRetries = TimeSpan.FromHours(12);
                    break;
                case ErrorInterpretation.InsufficientPermissions:
                    durationBetweenRetries = TimeSpan.FromHours(1);
                    break;
                case ErrorInterpretation.MailboxConfiguration:
                    durationBetweenRetries = TimeSpan.FromHours(8);
                    break;
                case ErrorInterpretation.ApplicationError:
                    durationBetweenRetries = TimeSpan.FromHours(1);
                    break;
                case ErrorInterpretation.Throttling:
                    durationBetweenRetries = TimeSpan.FromMinutes(30);
                    break;
            }
            var eligableFormRetryAt = SystemTime.UtcNow().Add(durationBetweenRetries);
            return new ErrorQueueEntry(monitor, eligableFormRetryAt);
        }
        public void Enqueue(ErrorQueueEntry entry)
        {
            lock (_syncRoot)
            {
                // Duplicates are found by account, so a second failing monitor for the same
                // account is only logged, and its statistics are not incremented.
                if (!Contains(entry.Monitor))
                {
                    _errorQueue.Enqueue(entry);
                    Log.Info(UncategorizedLogEvents.Uncategorized_169,
                        entry.Monitor.FormatLogMessage("Added to error queue for reinitialization. Is eligable for retry at: " + entry.EligableForRetryAt.ToLocalTime()));
                    GetStatistics(entry.Monitor).Record();
                }
                else
                {
                    Log.Info(UncategorizedLogEvents.Uncategorized_543,
                        entry.Monitor.FormatLogMessage("This monitor already exists on the error-queue."));
                }
            }
        }
        public bool Contains(CalendarMonitor monitor)
        {
            lock (_syncRoot)
            {
                return _errorQueue.Any(e => e.Monitor.Account.Equals(monitor.Account));
            }
        }

        /// <summary>
        /// Empties the queue, then disposes the timer; the accumulated statistics are left in
        /// place.
        /// </summary>
        public void Dispose()
        {
            Clear();
            _errorQueuetimer.Dispose();
        }
        
        void Clear()
        {
            lock (_syncRoot)
            {
                _errorQueue.Clear();
            }
        }
        ErrorStatistics GetStatistics(CalendarMonitor monitor)
        {
            lock (_syncRoot)
            {
                ErrorStatistics statistics;
                if (!_errorStastistics.TryGetValue(monitor.Account, out statistics))
                {
                    statistics = new ErrorStatistics();
                    _errorStastistics[monitor.Account] = statistics;   
                }
                return statistics;
            }
        }

        class ErrorStatistics
        {
            public ErrorStatistics()
            {
            }

            public int ErrorCount => _errorCount;

            public DateTime LastErrorRecordedAt { get; private set; }

            public DateTime LastRetriedAt { get; set; }

            int _errorCount;
            public void Record()
            {
                // The count is incremented atomically, while LastErrorRecordedAt is a plain write.
                Interlocked.Increment(ref _errorCount);
                LastErrorRecordedAt = SystemTime.UtcNow();
            }


        }
        enum ErrorInterpretation
        {
            General,
            NonExistingMailbox,
            InsufficientPermissions,
            MailboxConfiguration,
            ApplicationError,
            Transient,
            AccountResolutionError,
            Throttling,
        }
    


    }



}
