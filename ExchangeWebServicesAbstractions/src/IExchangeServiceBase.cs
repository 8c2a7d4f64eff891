/*
 * Declares the connection, authentication, HTTP header, timeout and tracing settings of an EWS
 * service client. It also declares events for adding custom SOAP headers and for capturing
 * response headers.
 */
using Microsoft.Exchange.WebServices.Data;
using System.Collections.Generic;
using System.Net;

namespace ExchangeWebServicesAbstractions
{
    public interface IExchangeServiceBase 
    {
        bool AcceptGzipEncoding { get; set; }
        string ClientRequestId { get; set; }
        bool ReturnClientRequestId { get; set; }
        string ConnectionGroupName { get; set; }
        CookieContainer CookieContainer { get; set; }

        event CustomXmlSerializationDelegate OnSerializeCustomSoapHeaders;
        event ResponseHeadersCapturedHandler OnResponseHeadersCaptured;

        ExchangeCredentials Credentials { get; set; }
        IDictionary<string, string> HttpHeaders { get; }
        IDictionary<string, string> HttpResponseHeaders { get; }
        bool KeepAlive { get; set; }
        bool PreAuthenticate { get; set; }
        /// <summary>
        /// RequestedServerVersion, ServerInfo and the two header dictionaries are get-only, so
        /// callers can read them but cannot replace them through this interface.
        /// </summary>
        ExchangeVersion RequestedServerVersion { get; }
        bool SendClientLatencies { get; set; }
        ExchangeServerInfo ServerInfo { get; }
        int Timeout { get; set; }
        bool TraceEnabled { get; set; }
        TraceFlags TraceFlags { get; set; }
        ITraceListener TraceListener { get; set; }
        bool UseDefaultCredentials { get; set; }
        string UserAgent { get; set; }
        IWebProxy WebProxy { get; set; }
    }
}
