/*
 * Runs Exchange Web Services calls through a throttler that is shared by every executor pointing
 * at the same service URL and service identifier. The throttler is looked up or created in a
 * static, locked registry when the executor is built. Each call is wrapped so that it first waits
 * out any backoff, then takes a slot from a per-impersonated-user semaphore and a service-wide
 * semaphore. It then counts itself as in flight, runs, and releases everything in a finally block.
 * The logging helpers build pipe-separated lines from the context, optional service URL, request
 * id, called method name and message.
 */
using Exchange = ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions.Helpers;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using Tallerel.Configuration;
using Tallerel.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tallerel.Collections;
using Tallerel.Threading;

namespace CalteRo {
    public abstract partial class ExchangeServiceRequestExecutor {
        /// <summary>
        /// Read once, when the type is initialised, from the "DevelopmentMode" setting; it is false
        /// when the setting is absent.
        /// </summary>
        public static bool LogServiceCalls = AppConfiguration.GetSetting("DevelopmentMode", false);

        private readonly Exchange.ExchangeBaseService _service;
        private readonly IExchangeServiceRequestExecutionContext _exchangeServiceRequestExecutionContext;
        private readonly Exchange.Helpers.ILogger _logger;
        private readonly ExchangeServiceThrottler _throttler;
        private Exchange.ExchangeServerVersion _determinedServerVersion;

        /// <summary>
        /// Keyed by lower-cased "url|identifier", so executors for the same endpoint and identity
        /// share one throttler along with its backoff and semaphores. All access goes through a
        /// lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<string, ExchangeServiceThrottler> Throttlers = new();
        private static readonly ConcurrentHashSet<string> ServerEndpoints = new();

        public int InitialNumberOfRetries { get; set; } = 5;

        protected ExchangeServiceRequestExecutor(Exchange.ExchangeBaseService service, IExchangeServiceRequestExecutionContext exchangeServiceRequestExecutionContext, Exchange.Helpers.ILogger logger) {
            _service = service;
            _exchangeServiceRequestExecutionContext = exchangeServiceRequestExecutionContext;
            _logger = logger;
            // The throttler is chosen from _service.Url at construction, so the URL must already
            // be set. A later URL change does not move this executor to another throttler.
            _throttler = GetServiceThrottler();
        }

        /// <summary>
        /// ToList gives each executor its own list, so changing it leaves the helper's list and
        /// other executors untouched.
        /// </summary>
        private readonly List<ExchangeVersion> _exchangeVersionsToRetry = Exchange.ExchangeVersionHelper.AvailableVersions.ToList();

        public void Execute(Action action) {
            // A void action is wrapped as a Func<int> that returns 0, so it can share the generic
            // throttled path with Execute<T>.
            Func<int> throttledAction = _throttler.ToThrottledAction(() => {
                action();
                return 0;
            }, _service.ImpersonatedUserId);
            ExecuteInternal(throttledAction, Utils.GetCalledMethodName(action));
        }

        public T Execute<T>(Func<T> action) {
            var throttledAction = _throttler.ToThrottledAction(action, _service.ImpersonatedUserId);
            return ExecuteInternal(throttledAction, Utils.GetCalledMethodName(action));
        }

        protected string GetLastResponse() {
            return _exchangeServiceRequestExecutionContext.GetLastResponse();
        }

        private void OnExchangeVersionDetermined(ExchangeVersion version) {
            _exchangeServiceRequestExecutionContext.OnExchangeVersionDetermined(version);
        }

        protected virtual void OnUnsupportedTimeZone(out bool shouldRetry) {
            shouldRetry = false;
        }

        private string GetContext() {
            return _exchangeServiceRequestExecutionContext.GetContext();
        }

        private void LogDebug(Guid requestId, string calledMethodName, string message) {
            // Example: context "c", LogServiceUrl off, method "Bind", message "ok" gives
            // "c|<requestId>|Bind|ok".
            var m = GetFormattedContext() + (_logger.LogServiceUrl ? _service.Url.AbsoluteUri + "|" : "") + requestId + "|" + calledMethodName + "|" + message;
            _logger.Debug(this, m);
        }

        private void LogError(Guid requestId, string calledMethodName, Exception exception) {
            LogError(requestId, calledMethodName, null, exception);
        }

        private void LogError(Guid requestId, string calledMethodName, string message, Exception exception) {
            string formattedErrorInformation = "";
            if (!string.IsNullOrEmpty(message)) {
                formattedErrorInformation = message + "|";
            }
            // The last raw EWS response is appended only for ServiceResponseException; for other
            // exceptions the line ends after the message and ". ".
            var m = GetFormattedContext() + (_logger.LogServiceUrl ? _service.Url.AbsoluteUri + "|" : "") + requestId + "|" + calledMethodName + "|" + formattedErrorInformation + exception.GetType().Name + "|" + exception.Message + ". " + GetFormattedLastResponseMessageFor(exception);

            _logger.Error(this, m, exception);
        }

        private string GetFormattedContext() {
            // A null context becomes empty, and the pipe is added only when there is text, so
            // lines never start with a bare separator.
            var context = GetContext() ?? string.Empty;
            if (!string.IsNullOrEmpty(context)) {
                context += "|";
            }
            return context;
        }

        private string GetFormattedLastResponseMessageFor(Exception ex) {
            if (ex is ServiceResponseException) {
                return "EWS response: " + GetLastResponse();
            }
            return "";
        }

        private Exchange.ExchangeServerVersion ObtainExchangeVersionFromServerResponse() {
            // Null when the service has no ServerInfo yet.
            return _service.ServerInfo?.GetExchangeServerVersion();
        }

        private ExchangeService GetVersionedExchangeService(ExchangeVersion exchangeVersion) {
            // Builds a fresh service at the requested schema version with the same time zone, then
            // has _service copy its properties onto it. This lets a call run at another version
            // without changing _service.
            var versionedExchangeService = new ExchangeService(exchangeVersion, _service.TimeZone);
            _service.CopyPropertiesTo(versionedExchangeService);
            return versionedExchangeService;
        }

        protected virtual TimeSpan GetRetryBackoffDuration(int retryNumber) {
            // Looks the throttler up again by key; while the URL and identifier are unchanged this
            // is the same shared instance held in _throttler.
            return GetServiceThrottler().GetRetryBackOffDuration(retryNumber);
        }

        /// <summary>
        /// Called only on the first lookup of a key, and inside the lock on Throttlers.
        /// </summary>
        protected virtual ExchangeServiceThrottler CreateServiceThrottler(string key) {
            return new ExchangeServiceThrottler(key);
        }

        private ExchangeServiceThrottler GetServiceThrottler() {
            var serviceUrl = _service.Url.AbsoluteUri;
            var serviceIdentifier = _service.GetServiceIdentifier() ?? string.Empty;
            // Example: URL "X" and identifier "Svc" give key "x|svc". A null identifier becomes
            // empty, giving "x|".
            var key = (serviceUrl + "|" + serviceIdentifier).ToLower();

            lock (Throttlers) {
                if (!Throttlers.TryGetValue(key, out var throttler)) {
                    throttler = CreateServiceThrottler(key);
                    Throttlers[key] = throttler;
                }
                return throttler;
            }
        }

        private bool IsLowerThanRequestedVersion<T>(ExchangeVersion v) {
            // Compares the enum's underlying integers, so "lower" follows the declaration order of
            // ExchangeVersion.
            return (int)v < (int)_service.RequestedServerVersion;
        }

    }

    /// <summary>
    /// Per-endpoint throttle state, holding the pre-call backoff, the retry backoff, the two-level
    /// rate limiter and in-flight request statistics.
    /// </summary>
    public class ExchangeServiceThrottler {

        /// <summary>
        /// Restored by Reset, which runs on construction and after each successful call.
        /// </summary>
        private static readonly TimeSpan DefaultRetryBackoffDuration = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Waited before every throttled call; Reset sets it back to zero.
        /// </summary>
        private TimeSpan _backOffDuration;
        private TimeSpan _retryBackOffDuration;

        private readonly RateLimiter _rateLimiter;
        private readonly object _statsLock = new();

        private int _concurrentRequestCount;
        private int _maxConcurrentRequestCount;

        /// <summary>
        /// Null until a caller sets it.
        /// </summary>
        private ExchangeVersion? _exchangeVersion;

        public string Id { get; private set; }

        public ExchangeVersion? ExchangeVersion {
            get => _exchangeVersion;
            set => _exchangeVersion = value;
        }

        public TimeSpan BackoffDuration => _backOffDuration;
        public int ConcurrentRequestCount => _concurrentRequestCount;


        public ExchangeServiceThrottler(string id) : this(id, EwsServiceAccountRateLimitingPolicy.Default) {
        }

        public ExchangeServiceThrottler(string id, EwsServiceAccountRateLimitingPolicy rateLimitingPolicy) {
            if (id == null) {
                throw new ArgumentNullException(nameof(id));
            }
            if (rateLimitingPolicy == null) {
                throw new ArgumentNullException(nameof(rateLimitingPolicy));
            }

            Id = id;
            _rateLimiter = new RateLimiter(rateLimitingPolicy);
            Reset();
        }

        /// <summary>
        /// Returns the current retry backoff whatever the retry number is; that is one second after
        /// a Reset.
        /// </summary>
        public virtual TimeSpan GetRetryBackOffDuration(int retryNumber) {
            return _retryBackOffDuration;
        }

        public void Reset() {
            _backOffDuration = TimeSpan.Zero;
            _retryBackOffDuration = DefaultRetryBackoffDuration;
        }

        public Func<T> ToThrottledAction<T>(Func<T> action, ImpersonatedUserId userId) {
            return () => {
                // The backoff is waited out before any semaphore is taken, so a delayed call does
                // not hold slots other calls need.
                Delay.Wait(BackoffDuration);
                try {
                    _rateLimiter.Wait(userId);

                    lock (_statsLock) {
                        _concurrentRequestCount++;

                        if (_concurrentRequestCount > _maxConcurrentRequestCount) {
                            _maxConcurrentRequestCount = _concurrentRequestCount;
                            Console.WriteLine("Max number of concurrent requests: " + _maxConcurrentRequestCount);
                        }
                    }

                    // Reset runs only when the action returns normally. An exception skips it,
                    // leaving both backoffs as they were.
                    var result = action();
                    Reset();
                    return result;
                } finally {
                    lock (_statsLock) {
                        _concurrentRequestCount--;
                    }
                    _rateLimiter.Release(userId);
                }
            };
        }

        /// <summary>
        /// Caps concurrency at two levels: per target mailbox, and across the whole service
        /// account.
        /// </summary>
        private class RateLimiter {

            private readonly EwsServiceAccountRateLimitingPolicy _policy;
            private readonly SemaphoreSlim _serviceAccountConcurrencySemaphore;

            /// <summary>
            /// Semaphores are created on first use per target id, compared case-insensitively, and
            /// are never removed.
            /// </summary>
            private readonly Dictionary<string, SemaphoreSlim> _targetAccountConcurrencySemaphore = new(StringComparer.OrdinalIgnoreCase);

            public RateLimiter(EwsServiceAccountRateLimitingPolicy policy) {
                _policy = policy;

                // Initial count equals the maximum, so all slots start free.
                _serviceAccountConcurrencySemaphore = new SemaphoreSlim(policy.MaxServiceAccountConcurrency, policy.MaxServiceAccountConcurrency);
            }

            public void Wait(ImpersonatedUserId targetUser) {
                if (targetUser != null) {
                    // The per-user slot is taken before the service-wide one, so a caller can hold
                    // its user slot while it waits for the shared one.
                    GetTargetAccountSemaphore(targetUser.Id).Wait();
                }

                _serviceAccountConcurrencySemaphore.Wait();
            }

            public void Release(ImpersonatedUserId targetUser) {
                if (targetUser != null) {
                    GetTargetAccountSemaphore(targetUser.Id).Release();
                }

                _serviceAccountConcurrencySemaphore.Release();
            }

            private SemaphoreSlim GetTargetAccountSemaphore(string targetSmtpAddress) {
                SemaphoreSlim result;

                // Creation happens under the lock so that concurrent first calls for one address
                // end up sharing a single semaphore.
                lock (_targetAccountConcurrencySemaphore) {
                    if (!_targetAccountConcurrencySemaphore.TryGetValue(targetSmtpAddress, out result)) {
                        result = new SemaphoreSlim(_policy.MaxTargetAccountConcurrency, _policy.MaxTargetAccountConcurrency);
                        _targetAccountConcurrencySemaphore[targetSmtpAddress] = result;
                    }
                }

                return result;
            }
        }
    }
}
