/*
 * Finds and caches the autodiscover endpoint for an EWS URL, with one lock guarding the cached uri
 * and its timestamp. A cached value expires one day after it is set. On a miss, the subclass's
 * discovery domains are tried in order until a lookup succeeds. If nothing ends up cached and the
 * EWS URL is an Exchange Online one, an endpoint derived from the EWS URL is returned but not
 * stored.
 */
using ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions.Helpers;
using Tallerel;
using System;
using System.Collections.Generic;

namespace CalteRo
{
    public abstract class AutodiscoverServiceUrlProvider : IAutodiscoverServiceUrlProvider
    {
        private readonly Func<AutodiscoverServiceBase> _autoDiscoverServiceFactory;

        private Uri _autodiscoverServiceUri;
        private DateTime _cachedAt;
        private readonly object _lock = new object();
        private static readonly TimeSpan CacheDuration = TimeSpan.FromDays(1);

        protected AutodiscoverServiceUrlProvider(Func<AutodiscoverServiceBase> autoDiscoverServiceFactory)
        {
            _autoDiscoverServiceFactory = autoDiscoverServiceFactory;
        }

        public void SetAutodiscoverUri(Uri uri)
        {
            // The lock is re-entrant, so TryGetAutodiscoverUri can call this while it already
            // holds the lock.
            lock (_lock)
            {
                _autodiscoverServiceUri = uri;
                // Clearing the uri also resets the timestamp.
                _cachedAt = uri != null ? SystemTime.UtcNow() : default(DateTime);
            }
        }

        public bool TryGetAutodiscoverUri(Uri ewsUri, out Uri autodiscoverServiceUri)
        {
            Uri cachedUri;
            lock (_lock)
            {
                // Example: a uri cached at noon is reused until noon the next day and re-resolved
                // after that.
                if (_autodiscoverServiceUri == null || _cachedAt.Add(CacheDuration) < SystemTime.UtcNow())
                {
                    SetAutodiscoverUri(null);
                    foreach (var discoveryDomain in GetDiscoveryDomains())
                    {
                        var resolutionResult = AutodiscoverServiceLocator.LocateUri(_autoDiscoverServiceFactory, ewsUri, discoveryDomain);

                        // The uri is stored even when the lookup failed, so after the loop the
                        // cache holds whatever the last attempted domain returned.
                        SetAutodiscoverUri(resolutionResult.Uri);
                        if (resolutionResult.Succeeded)
                        {
                            break;
                        }
                    }
                }
                cachedUri = _autodiscoverServiceUri;
            }

            // The assumed Exchange Online endpoint is a fallback only and never enters the cache.
            autodiscoverServiceUri = cachedUri ?? (EwsUrlHelper.IsExchangeOnlineEwsUrl(ewsUri) ? AutodiscoverServiceLocator.GetAssumedAutodiscoverServiceUriFromEwsUri(ewsUri) : null);
            return autodiscoverServiceUri != null;
        }

        protected abstract IEnumerable<string> GetDiscoveryDomains();
    }
}
