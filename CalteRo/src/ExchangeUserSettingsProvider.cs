/*
 * Caches Autodiscover user settings per SMTP address for a day. Settings are fetched from the
 * server in batches sized to its limit, or one address at a time on a cache miss. Every cache read
 * and write takes a per-address lock object, and nested calls on the same thread re-enter that
 * lock. Lookups that fail, or that the server reports as busy or in error, are not cached, so the
 * next call asks again. On top of the cache, the class resolves accounts, raising an event when an
 * alias was used, and reads grouping information after checking the mailbox version.
 */
using Microsoft.Exchange.WebServices.Autodiscover;
using Exchange = ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace CalteRo {
    public class ExchangeUserSettingsProvider : IExchangeUserSettingsProvider {
        /// <summary>
        /// Entries older than this fail HasValidCachedSettings, which makes TryGetSetting fetch
        /// them again.
        /// </summary>
        private static readonly TimeSpan CacheDuration = TimeSpan.FromDays(1);
        /// <summary>
        /// Every UserSettingName value is requested, so one fetch fills every setting the server
        /// returns.
        /// </summary>
        private static readonly UserSettingName[] LoadedSettings = Enum.GetValues(typeof(UserSettingName)).Cast<UserSettingName>().ToArray();

        private readonly ConcurrentDictionary<string, AutodiscoverUserSettings> _cachedUserSettings = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// One lock object per address, created on demand and never removed. Monitor locks are
        /// re-entrant, so nested locking of the same address by one thread does not deadlock.
        /// </summary>
        private readonly Dictionary<string, object> _userLocks = new(StringComparer.OrdinalIgnoreCase);

        private readonly Func<Exchange.AutodiscoverServiceBase> _autodiscoverServiceFactory;
        private readonly Func<Exchange.ExchangeBaseService> _exchangeServiceFactory;
        private readonly Func<EwsConfiguration> _configurationFactory;

        /// <summary>
        /// Invokes the factory on every read.
        /// </summary>
        public Uri AutodiscoverUri => _autodiscoverServiceFactory().Url;

        /// <summary>
        /// Raised by Resolve when the account's primary SMTP address differs from the address it
        /// was looked up by.
        /// </summary>
        public EventHandler<ExchangeAccountAliasUsageDetectedEventArgs> AliasUsageDetected;


        /// <summary>
        /// Only the Autodiscover factory is checked for null. The other two factories are used only
        /// when the Autodiscover URL is unset or a distinguished name is resolved.
        /// </summary>
        public ExchangeUserSettingsProvider(Func<Exchange.AutodiscoverServiceBase> autodiscoverServiceFactory, Func<Exchange.ExchangeBaseService> exchangeServiceFactory, Func<EwsConfiguration> configurationFactory) {
            if (autodiscoverServiceFactory == null) {
                throw new ArgumentNullException(nameof(autodiscoverServiceFactory));
            }
            _autodiscoverServiceFactory = autodiscoverServiceFactory;
            _exchangeServiceFactory = exchangeServiceFactory;
            _configurationFactory = configurationFactory;
        }

        public void RefreshSettings(IEnumerable<string> smtpAddresses) {
            if (smtpAddresses == null) {
                throw new ArgumentNullException(nameof(smtpAddresses));
            }

            var autoDiscoverService = _autodiscoverServiceFactory();
            // Example: a batch size of 100 and 250 addresses log "1 to 100", "101 to 200" and "201
            // to 250".
            var batches = smtpAddresses.Partition(autoDiscoverService.GetMaximumSupportedBatchSize());
            var firstMailboxCounterInBatch = 1;

            foreach (var batch in batches.Select(b => b.ToList())) {
                Log.Info(UncategorizedLogEvents.Uncategorized_203, $"Retrieving account information from autodiscover service for users {firstMailboxCounterInBatch} to {firstMailboxCounterInBatch + batch.Count - 1}...");
                firstMailboxCounterInBatch += batch.Count;

                var results = RetrieveUsersSettings(autoDiscoverService, batch);
                foreach (var smtpAddress in batch) {
                    // Every address in the batch has an entry in the result map, so this lookup
                    // does not miss. Failed entries are skipped by StoreUserSettingsInCache.
                    StoreUserSettingsInCache(smtpAddress, results[smtpAddress]);
                }
            }
        }

        public bool HasSettings(string smtpAddress) {
            if (smtpAddress == null) {
                throw new ArgumentNullException(nameof(smtpAddress));
            }

            lock (ObtainUserLock(smtpAddress)) {
                // True for any cached entry, including one older than the cache duration.
                return _cachedUserSettings.ContainsKey(smtpAddress);
            }
        }

        public bool TryGetSetting<T>(ExchangeAccount account, UserSettingName name, out T value) {
            return TryGetSetting<T>(account, name, false, out value);
        }

        public bool TryGetSetting<T>(string smtpAddress, UserSettingName name, out T value) {
            return TryGetSetting<T>(smtpAddress, name, false, out value);
        }

        public bool TryGetSetting<T>(string smtpAddress, UserSettingName name, bool refresh, out T value) {
            if (smtpAddress == null) {
                throw new ArgumentNullException(nameof(smtpAddress));
            }
            // Forces a fetch before the cache is read. A failed fetch leaves any existing entry in
            // place.
            if (refresh) {
                RefreshSettings(smtpAddress.ToEnumerable());
            }

            lock (ObtainUserLock(smtpAddress)) {
                if (TryGetSettingFromCache(smtpAddress, name, out value)) {
                    return true;
                }

                // A fresh entry that lacks the setting means the server has no value for it, so
                // the method returns false without asking again. Only a missing or expired entry
                // triggers a fetch.
                if (HasValidCachedSettings(smtpAddress)) {
                    return false;
                }

                var autoDiscoverService = _autodiscoverServiceFactory();
                var results = RetrieveUsersSettings(autoDiscoverService, new List<string> { smtpAddress });
                var entry = results[smtpAddress];
                // If the fetch failed, nothing is stored and the read below returns false.
                StoreUserSettingsInCache(smtpAddress, entry);

                return TryGetSettingFromCache(smtpAddress, name, out value);
            }
        }

        public bool TryGetSetting<T>(ExchangeAccount account, UserSettingName name, bool refresh, out T value) {
            if (account == null) {
                throw new ArgumentNullException(nameof(account));
            }
            return TryGetSetting(account.SmtpAddress, name, refresh, out value);
        }

        public bool TryGetGroupingInformation(string smtpAddress, out string groupingInformation) {
            if (smtpAddress == null) {
                throw new ArgumentNullException(nameof(smtpAddress));
            }

            var isSupported = false;
            if (TryGetMailboxVersion(smtpAddress, out var mailboxVersion)) {
                // Example: "15.1.2044.4" has major 15 and is supported; "14.3" is not. An
                // unreadable version also leaves grouping information unsupported.
                isSupported = mailboxVersion.Major >= 15;
            }

            if (isSupported && TryGetSetting(smtpAddress, UserSettingName.GroupingInformation, out groupingInformation)) {
                return true;
            }

            Log.Info(UncategorizedLogEvents.Uncategorized_204, "Unable to obtain GroupingInformation for SMTP address: " + smtpAddress);
            groupingInformation = null;
            return false;
        }

        public bool Resolve(ExchangeAccount account) {
            if (account == null) {
                throw new ArgumentNullException(nameof(account));
            }

            // An already resolved or invalid account is answered from its status without
            // contacting the server.
            if (account.Status == ExchangeAccountResolutionStatus.Resolved) {
                return true;
            }

            if (account.Status == ExchangeAccountResolutionStatus.InvalidAccount) {
                return false;
            }
            

            if (TryGetAutodiscoverSettings(account.SmtpAddress, out var autodiscoverSettings)) {
                account.Settings = autodiscoverSettings;
            }

            // Status is read again after the settings are assigned, rather than relying on whether
            // the lookup returned an entry.
            if (account.Status != ExchangeAccountResolutionStatus.Resolved) {
                return false;
            }

            if (!account.PrimarySmtpAddress.Equals(account.SmtpAddress, StringComparison.OrdinalIgnoreCase)) {
                AliasUsageDetected?.Invoke(this, new ExchangeAccountAliasUsageDetectedEventArgs(account));
            }

            return true;
        }

        private bool TryGetMailboxVersion(string smtpAddress, out Version version) {
            // Tries MailboxVersion, then CasVersion, then ExternalEwsVersion, and each attempt may
            // query the server. If all three fail, versionStr stays null and TryParse returns
            // false.
            if (!TryGetSetting(smtpAddress, UserSettingName.MailboxVersion, out string versionStr)) {
                Log.Info(UncategorizedLogEvents.Uncategorized_205, "Unable to obtain MailboxVersion for SMTP address: " + smtpAddress);
                if (!TryGetSetting(smtpAddress, UserSettingName.CasVersion, out versionStr)) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_206, "Unable to obtain CasVersion for SMTP address: " + smtpAddress);
                    if (!TryGetSetting(smtpAddress, UserSettingName.ExternalEwsVersion, out versionStr)) {
                        Log.Info(UncategorizedLogEvents.Uncategorized_207, "Unable to obtain ExternalEwsVersion for SMTP address: " + smtpAddress);
                    }
                }
            }

            return Version.TryParse(versionStr, out version);
        }

        private bool TryGetAutodiscoverSettings(string smtpAddress, out AutodiscoverUserSettings settings) {
            lock (ObtainUserLock(smtpAddress)) {
                // Fetches only when there is no entry at all, so an expired entry is still
                // returned here.
                if (!_cachedUserSettings.ContainsKey(smtpAddress)) {
                    RefreshSettings(smtpAddress.ToEnumerable());
                }

                return _cachedUserSettings.TryGetValue(smtpAddress, out settings);
            }
        }

        private bool HasValidCachedSettings(string userSmtpAddress) {
            lock (ObtainUserLock(userSmtpAddress)) {
                // Example: an entry retrieved at 10:00 stays valid until just before 10:00 the
                // next day.
                return _cachedUserSettings.TryGetValue(userSmtpAddress, out var entry) && entry.RetrievedAt.Add(CacheDuration) > SystemTime.UtcNow();
            }
        }

        private bool TryGetSettingFromCache<T>(string userSmtpAddress, UserSettingName name, out T value) {
            lock (ObtainUserLock(userSmtpAddress)) {
                value = default(T);
                if (HasValidCachedSettings(userSmtpAddress) && _cachedUserSettings.TryGetValue(userSmtpAddress, out var entry) && entry.Settings.TryGetValue(name, out object rawValue)) {
                    // The stored object is cast to T, so asking for a type that does not match the
                    // stored value throws InvalidCastException.
                    value = (T)rawValue;
                    return true;
                }

                return false;
            }
        }

        private object ObtainUserLock(string userSmtpAddress) {
            lock (_userLocks) {
                if (!_userLocks.TryGetValue(userSmtpAddress, out var userLock)) {
                    userLock = new object();
                    _userLocks[userSmtpAddress] = userLock;
                }

                return userLock;
            }
        }

        private void StoreUserSettingsInCache(string userSmtpAddress, AutodiscoverUserSettings entry) {
            lock (ObtainUserLock(userSmtpAddress)) {
                // A failed result is dropped, and any earlier entry for the address is kept.
                if (entry.AutodiscoverRequestSucceeded) {
                    _cachedUserSettings[userSmtpAddress] = entry;
                }
            }
        }

        private IDictionary<string, AutodiscoverUserSettings> RetrieveUsersSettings(Exchange.AutodiscoverServiceBase service, List<string> userSmtpAddresses) {
            // With no Autodiscover URL, the EWS service is health-checked first. The URL is then
            // located from the configured URL and the first address's domain.
            if (service.Url == null) {
                var healthStatus = EwsHealthMonitor.PerformHealthCheck(_exchangeServiceFactory());
                if (healthStatus != EwsHealthStatus.OK) {
                    throw new ExchangeCommunicationException(healthStatus);
                }

                var configuredUrl = _configurationFactory.Invoke().Url;
                if (!string.IsNullOrEmpty(configuredUrl) && Uri.TryCreate(configuredUrl, UriKind.Absolute, out var uri)) {
                    var firstUserSmtpAddress = userSmtpAddresses.First();
                    var firstUserDomain = firstUserSmtpAddress.Substring(firstUserSmtpAddress.IndexOf('@') + 1);
                    var uriResult = AutodiscoverServiceLocator.LocateUri(_autodiscoverServiceFactory, uri, firstUserDomain);
                    service.Url = uriResult.Uri;
                }

                // Still null if no URL was configured, the configured URL did not parse, or the
                // locator returned none.
                if (service.Url == null) {
                    throw new InvalidOperationException("Unable to locate autodiscover service. Please make sure it is available!");
                }
            }

            GetUserSettingsResponseCollection results = null;
            try {
                // Any exception is logged and swallowed, leaving results null so that every
                // address gets a failed entry.
                results = service.GetUsersSettings(userSmtpAddresses, LoadedSettings);
            } catch (Exception e) {
                Log.Error(UncategorizedLogEvents.Uncategorized_560, "An error occurred while attempting to retrieve user settings", e);
            }

            var map = new Dictionary<string, AutodiscoverUserSettings>();
            for (int i = 0; i < userSmtpAddresses.Count; i++) {
                if (results != null) {
                    // Each response is paired with the address at the same index in the request
                    // list.
                    var result = results[i];
                    // A busy or failing server counts as a failed lookup, so it isn't cached and
                    // the next call asks again.
                    map[userSmtpAddresses[i]] = new AutodiscoverUserSettings {
                        AutodiscoverRequestSucceeded = result.ErrorCode != AutodiscoverErrorCode.ServerBusy && result.ErrorCode != AutodiscoverErrorCode.InternalServerError,
                        Error = result.ErrorCode,
                        Settings = result.Settings,
                        RetrievedAt = SystemTime.UtcNow()
                    };
                } else {
                    // RetrievedAt keeps its default value, but the entry is never cached because
                    // it is marked as failed.
                    map[userSmtpAddresses[i]] = new AutodiscoverUserSettings {
                        AutodiscoverRequestSucceeded = false,
                        Settings = new Dictionary<UserSettingName, object>()
                    };
                }
            }
            return map;
        }

        /// <summary>
        /// Returns null after logging if creating the service or the lookup throws.
        /// </summary>
        private string ResolveSmtpAddressFromDistinguishedName(string distinguishedName) {
            try {
                var exchangeService = _exchangeServiceFactory();
                return exchangeService.FindSmtpAddressByDistinguishedName(distinguishedName);
            } catch (Exception e) {
                Log.Error(UncategorizedLogEvents.Uncategorized_561, "Error occurred while trying to resolve SMTP address by distinguished name: " + distinguishedName, e);
                return null;
            }
        }
    }

    /// <summary>
    /// Carries the account whose lookup address differed from its primary address; the account must
    /// not be null.
    /// </summary>
    public class ExchangeAccountAliasUsageDetectedEventArgs {
        public ExchangeAccount Account { get; }

        public ExchangeAccountAliasUsageDetectedEventArgs(ExchangeAccount account) {
            if (account == null) {
                throw new ArgumentNullException(nameof(account));
            }
            Account = account;
        }
    }
    /// <summary>
    /// One cache entry holding the raw settings, the Autodiscover error code, the fetch time used
    /// for expiry, and whether the entry may be cached.
    /// </summary>
    internal class AutodiscoverUserSettings {
        public bool AutodiscoverRequestSucceeded { get; set; }
        public AutodiscoverErrorCode Error { get; set; }
        public IDictionary<UserSettingName, object> Settings { get; set; }
        public DateTime RetrievedAt { get; set; }
    }
}
