/*
 * Finds the Autodiscover service URL for a domain. It asks an Autodiscover client for a user
 * setting using a placeholder address, then reads back the URL the client ended up at. The first
 * attempt starts from a URL derived from the EWS URL, and most failures lead to one retry with no
 * starting URL. Failure shows as a result with a null Uri. Certificate validation policies are
 * applied once, when the class is first used.
 */
using System;
using System.Net;
using ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions.Helpers;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using CalteRo.Internal;

namespace CalteRo
{
    public static class AutodiscoverServiceLocator
    {
        static AutodiscoverServiceLocator()
        {
            ServicePointManagerHelper.ApplyCertificateValidationPolicies();
        }

        public static AutodiscoverUrlResolutionResult LocateUri(Func<AutodiscoverServiceBase> autoDiscoverServiceFactory, Uri ewsUrl, string domain)
        {
            if (autoDiscoverServiceFactory == null)
                throw new ArgumentNullException(nameof(autoDiscoverServiceFactory));
            if (ewsUrl == null)
                throw new ArgumentNullException(nameof(ewsUrl));
            if (domain == null)
                throw new ArgumentNullException(nameof(domain));

            // Null is rejected above, but an empty or whitespace domain returns a failed result
            // without any network call.
            if (string.IsNullOrWhiteSpace(domain))
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_857, "Could not determine AutodiscoverService uri when domain is unspecified");

                return new AutodiscoverUrlResolutionResult(null);
            }

            // The local part is a fixed placeholder, and the address serves only to carry the
            // domain into the lookup.
            var emailAddress = "not-important@" + domain;

            return PerformLookup(autoDiscoverServiceFactory, emailAddress, GetAssumedAutodiscoverServiceUriFromEwsUri(ewsUrl));
        }

        public static Uri GetAssumedAutodiscoverServiceUriFromEwsUri(Uri ewsUri)
        {
            if (ewsUri == null)
                throw new ArgumentNullException(nameof(ewsUri));

            // Exchange Online URLs map to the fixed online Autodiscover URL. For any other URL,
            // only the scheme, host and port carry over, and the EWS path is replaced by
            // Autodiscover/Autodiscover.svc.
            if (EwsUrlHelper.IsExchangeOnlineEwsUrl(ewsUri))
            {
                return EwsUrlHelper.ExchangeOnlineAutodiscoverServiceUrl;
            }

            return new UriBuilder(ewsUri.Scheme, ewsUri.Host, ewsUri.Port, "Autodiscover/Autodiscover.svc").Uri;
        }

        private static AutodiscoverUrlResolutionResult PerformLookup(Func<AutodiscoverServiceBase> autodiscoverServiceFactory, string lookupSmtpAddress, Uri assumedAutodiscoverServiceUri = null)
        {
            var autodiscoverService = autodiscoverServiceFactory.Invoke();
            // On the retry this is null, so the client is not pinned to the assumed URL.
            autodiscoverService.Url = assumedAutodiscoverServiceUri;

            try
            {
                autodiscoverService.GetUserSettings(lookupSmtpAddress, UserSettingName.InternalEwsUrl);
                // The result is the URL the client holds after the call; the returned settings
                // themselves are not used.
                var discoveredAutodiscoverServiceUrl = autodiscoverService.Url;

                Log.Info(UncategorizedLogEvents.Uncategorized_858, "Successfully determined URL of Autodiscover service: " + discoveredAutodiscoverServiceUrl);
                return new AutodiscoverUrlResolutionResult(discoveredAutodiscoverServiceUrl);
            }
            catch (AutodiscoverLocalException e)
            {
                // this could happen if the DNS record is somehow wrong
                Log.Error(UncategorizedLogEvents.Uncategorized_773, "Could not determine URL of Autodiscover service", e);

                // A local Autodiscover failure is reported as unreachable and is not retried.
                return new AutodiscoverUrlResolutionResult(null)
                {
                    AutodiscoverServiceCouldNotBeReached = true
                };
            }
            // some exchange servers will return an error if the lookupSmtpAddress does not have an associated mailbox, but when that happens we still get the url from the error.
            // So, now ignore some exceptions, ultimately we don't really care whether lookup succeeded
            catch (Exception e)
            {
                // A retry happens when the inner exception is not a WebException with HTTP 401 and
                // an assumed URL was used. It passes no URL, so recursion goes at most one level
                // deep. A 401, or any failure during the retry, is logged and gives a null Uri.
                if (!(e.InnerException is System.Net.WebException se) || !se.TryGetStatusCode(out var statusCode) || statusCode != System.Net.HttpStatusCode.Unauthorized)
                {
                    if (assumedAutodiscoverServiceUri != null)
                    {
                        // try default autodiscover url
                        return PerformLookup(autodiscoverServiceFactory, lookupSmtpAddress);
                    }
                }

                Log.Error(UncategorizedLogEvents.Uncategorized_774, "An error occurred while attempting to determine URL of Autodiscover service.", e);

                return new AutodiscoverUrlResolutionResult(null);
            }
        }
    }
}
