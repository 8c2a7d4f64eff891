/*
 * Builds EWS and Autodiscover clients from the EWS configuration, which is read again on every
 * call. An Exchange service is a wrapped ExchangeService working in UTC with millisecond precision
 * and a ten-minute timeout. It optionally impersonates an account, then gets its URL, credentials
 * and logging flag. The Autodiscover client follows only HTTPS redirections.
 */
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using CalteRo;
using System;

namespace ExchangeBookingSyncService
{
    public static class Factory
    {
        public static ExchangeBaseService CreateExchangeService(ExchangeAccount account = null)
        {
            // Because configuration is fetched per call, a refresh through the
            // api/RefreshEwsConfiguration endpoint affects every service created afterwards.
            var config = Configuration.Config.GetEwsConfiguration();
            var service = CreateServiceInstance(config.Version, account);
            service.Url = new Uri(config.Url);
            service.WithCredentials(config);

            // logging
            service.LoggingEnabled = Configuration.Config.IsEwsLoggingEnabled;

            return service;
        }

        public static AutodiscoverServiceBase CreateAutodiscoverService()
        {
            var config = Configuration.Config.GetEwsConfiguration();
            var s = new AutodiscoverService(config.Version)
            {
                RedirectionUrlValidationCallback = IsHttpsRedirection
            };
            s.WithCredentials(config);
            return new EnhancedAutodiscoverServiceWrapper(s);
        }

        private static bool IsHttpsRedirection(string redirectionUrl)
        {
            // Relative URLs and any scheme other than https are rejected.
            return Uri.TryCreate(redirectionUrl, UriKind.Absolute, out var uri)
                && uri.Scheme == Uri.UriSchemeHttps;
        }

        private static EnhancedExchangeServiceWrapper CreateServiceInstance(ExchangeVersion version, ExchangeAccount user)
        {
            var s = new EnhancedExchangeServiceWrapper(new ExchangeService(version, TimeZoneInfo.Utc))
            {
                DateTimePrecision = DateTimePrecision.Milliseconds
            };

            // impersonate if not using a service account
            if (user != null)
            {
                // Resolved accounts are impersonated by their primary SMTP address; unresolved
                // ones by the address as given.
                s.Impersonate(user.IsResolved ? user.PrimarySmtpAddress : user.SmtpAddress);
            }

            // The timeout is in milliseconds: ten minutes gives 600000.
            s.Timeout = (int)TimeSpan.FromMinutes(10).TotalMilliseconds;

            return s;
        }
    }
}
