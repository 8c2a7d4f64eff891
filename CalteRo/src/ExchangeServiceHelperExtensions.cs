using System;
using System.Linq;
using System.Net;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    /// <summary>
    /// Service-level helpers over the abstracted and the native EWS services.
    /// </summary>
    public static class ExchangeServiceHelperExtensions
    {
        /// <summary>
        /// Autodiscover answers at most this many users in one GetUserSettings request.
        /// </summary>
        private const int MaximumAutodiscoverBatchSize = 100;

        public static bool IsExchangeOnline(this ExchangeBaseService service)
        {
            return service != null && EwsUrlHelper.IsExchangeOnlineEwsUrl(service.Url);
        }

        /// <summary>
        /// The network credentials inside the service's credentials, the process's default
        /// credentials when the service uses those, and null otherwise (for example OAuth).
        /// </summary>
        public static ICredentials GetServiceCredentials(this ExchangeBaseService service)
        {
            if (service.UseDefaultCredentials)
            {
                return CredentialCache.DefaultCredentials;
            }

            return (service.Credentials as WebCredentials)?.Credentials;
        }

        /// <summary>
        /// Resolves a legacy Exchange distinguished name through the directory; null when it names
        /// no mailbox.
        /// </summary>
        public static string FindSmtpAddressByDistinguishedName(this ExchangeBaseService service, string distinguishedName)
        {
            if (string.IsNullOrEmpty(distinguishedName)) throw new ArgumentNullException(nameof(distinguishedName));

            var resolutions = service.ResolveName(distinguishedName, ResolveNameSearchLocation.DirectoryOnly, false);
            return resolutions
                .Where(x => x.Mailbox != null && string.Equals(x.Mailbox.RoutingType, "SMTP", StringComparison.OrdinalIgnoreCase))
                .Select(x => x.Mailbox.Address)
                .FirstOrDefault();
        }

        /// <summary>
        /// Copies connection settings, credentials, url and impersonation to a new native service,
        /// so it sends the same requests at another version.
        /// </summary>
        public static void CopyPropertiesTo(this ExchangeBaseService source, ExchangeService target)
        {
            target.UseDefaultCredentials = source.UseDefaultCredentials;
            if (!source.UseDefaultCredentials)
            {
                target.Credentials = source.Credentials;
            }
            target.Url = source.Url;
            target.ImpersonatedUserId = source.ImpersonatedUserId;
            target.UserAgent = source.UserAgent;
            target.Timeout = source.Timeout;
            target.KeepAlive = source.KeepAlive;
            target.PreAuthenticate = source.PreAuthenticate;
            target.CookieContainer = source.CookieContainer;
            target.WebProxy = source.WebProxy;
            target.AcceptGzipEncoding = source.AcceptGzipEncoding;
            target.TraceEnabled = source.TraceEnabled;
            target.TraceFlags = source.TraceFlags;
            target.TraceListener = source.TraceListener;
            foreach (var header in source.HttpHeaders)
            {
                target.HttpHeaders[header.Key] = header.Value;
            }
        }

        /// <summary>
        /// Copies connection settings and credentials between native services; the url too when
        /// both are autodiscover services.
        /// </summary>
        public static void CopyPropertiesTo(this ExchangeServiceBase source, ExchangeServiceBase target)
        {
            target.UseDefaultCredentials = source.UseDefaultCredentials;
            if (!source.UseDefaultCredentials)
            {
                target.Credentials = source.Credentials;
            }
            target.UserAgent = source.UserAgent;
            target.Timeout = source.Timeout;
            target.KeepAlive = source.KeepAlive;
            target.PreAuthenticate = source.PreAuthenticate;
            target.CookieContainer = source.CookieContainer;
            target.WebProxy = source.WebProxy;
            target.AcceptGzipEncoding = source.AcceptGzipEncoding;
            target.TraceEnabled = source.TraceEnabled;
            target.TraceFlags = source.TraceFlags;
            target.TraceListener = source.TraceListener;
            foreach (var header in source.HttpHeaders)
            {
                target.HttpHeaders[header.Key] = header.Value;
            }

            if (source is AutodiscoverService sourceAutodiscover && target is AutodiscoverService targetAutodiscover && sourceAutodiscover.Url != null)
            {
                targetAutodiscover.Url = sourceAutodiscover.Url;
            }
        }

        public static int GetMaximumSupportedBatchSize(this AutodiscoverServiceBase service)
        {
            return MaximumAutodiscoverBatchSize;
        }

        /// <summary>
        /// The status of the busiest calendar event covering the UTC time (out of office over busy
        /// over tentative); Free when none covers it.
        /// </summary>
        public static LegacyFreeBusyStatus GetFreeBusyStatusAt(this AttendeeAvailabilityBase availability, DateTime timeUtc)
        {
            var result = LegacyFreeBusyStatus.Free;
            if (availability.CalendarEvents == null)
            {
                return result;
            }

            foreach (var calendarEvent in availability.CalendarEvents)
            {
                if (ToUtc(calendarEvent.StartTime) <= timeUtc && timeUtc < ToUtc(calendarEvent.EndTime) && Rank(calendarEvent.FreeBusyStatus) > Rank(result))
                {
                    result = calendarEvent.FreeBusyStatus;
                }
            }

            return result;
        }

        private static int Rank(LegacyFreeBusyStatus status)
        {
            switch (status)
            {
                case LegacyFreeBusyStatus.OOF:
                    return 3;
                case LegacyFreeBusyStatus.Busy:
                    return 2;
                case LegacyFreeBusyStatus.Tentative:
                    return 1;
                default:
                    return 0;
            }
        }

        private static DateTime ToUtc(DateTime time)
        {
            return time.Kind == DateTimeKind.Utc ? time : time.ToUniversalTime();
        }
    }
}
