using System.Net;
using System.Reflection;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions.Internal
{
    /// <summary>
    /// Prepares hand-built HTTP requests the way the EWS managed API prepares its own.
    /// </summary>
    internal static class WebRequestHelper
    {
        /// <summary>
        /// Copies the connection settings, credentials and HTTP headers of a service onto a request.
        /// </summary>
        /// <param name="request">The request to prepare.</param>
        /// <param name="service">The service whose settings apply.</param>
        public static void ApplySettings(HttpWebRequest request, IExchangeServiceBase service)
        {
            request.UserAgent = service.UserAgent;
            request.Timeout = service.Timeout;
            request.KeepAlive = service.KeepAlive;
            request.PreAuthenticate = service.PreAuthenticate;
            request.ConnectionGroupName = service.ConnectionGroupName;

            if (service.CookieContainer != null)
                request.CookieContainer = service.CookieContainer;

            if (service.WebProxy != null)
                request.Proxy = service.WebProxy;

            if (service.AcceptGzipEncoding)
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            foreach (var header in service.HttpHeaders)
                request.Headers[header.Key] = header.Value;

            if (service.UseDefaultCredentials)
            {
                request.UseDefaultCredentials = true;
                return;
            }

            var webCredentials = service.Credentials as WebCredentials;
            if (webCredentials != null)
            {
                request.Credentials = webCredentials.Credentials;
                return;
            }

            // OAuthCredentials keeps the whole Authorization header value in its private token field.
            var oAuthCredentials = service.Credentials as OAuthCredentials;
            if (oAuthCredentials != null)
            {
                var tokenField = typeof(OAuthCredentials).GetField("token", BindingFlags.Instance | BindingFlags.NonPublic);
                request.Headers[HttpRequestHeader.Authorization] = (string)tokenField.GetValue(oAuthCredentials);
            }
        }
    }
}
