using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// The base abstraction of the EWS autodiscover services.
    /// </summary>
    public abstract class AutodiscoverServiceBase : IExchangeServiceBase
    {
        #region IExchangeServiceBase Members
        /// <summary>
        /// Gets or sets a value indicating whether the service should accept GZip encoded responses.
        /// </summary>
        virtual public bool AcceptGzipEncoding
        {
            // Every member of this base throws NotImplementedException, so a test double or
            // subclass must override each member it expects callers to use.
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets the client request id.
        /// </summary>
        virtual public string ClientRequestId
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to return the client request id
        /// </summary>
        virtual public bool ReturnClientRequestId
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets the name of the connection group that should be used.
        /// </summary>
        virtual public string ConnectionGroupName
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets a container that stores cookies.
        /// </summary>
        virtual public CookieContainer CookieContainer
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets the credentials used to authenticate requests to EWS.
        /// </summary>
        virtual public ExchangeCredentials Credentials
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets the HTTP Headers.
        /// </summary>
        virtual public IDictionary<string, string> HttpHeaders
        {
            // Read-only here; callers can change the headers only through the returned dictionary.
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets the HTTP response headers.
        /// </summary>
        virtual public IDictionary<string, string> HttpResponseHeaders
        {
            get { throw new NotImplementedException(); }
        }


        /// <summary>
        /// Gets or sets a value indicating whether a persistent connection to EWS should be used.
        /// </summary>
        virtual public bool KeepAlive
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Event that triggers when the response headers are received from EWS.
        /// </summary>
        virtual public event ResponseHeadersCapturedHandler OnResponseHeadersCaptured
        {
            // Event accessors also throw, so even subscribing to this event fails on a subclass
            // that does not override it.
            add { throw new NotImplementedException(); }
            remove { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to pre-authenticate requests with EWS.
        /// </summary>
        virtual public bool PreAuthenticate
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets the requested server version.
        /// </summary>
        virtual public ExchangeVersion RequestedServerVersion
        {
            // No setter: the requested version is fixed by whatever supplies the implementation.
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to send client latencies when making requests to EWS.
        /// </summary>
        virtual public bool SendClientLatencies
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets the server info.
        /// </summary>
        virtual public ExchangeServerInfo ServerInfo
        {
            get { throw new NotImplementedException(); }
            // The internal setter can only be called from this assembly; the wrapper overrides
            // only the getter, so calling this setter still throws.
            internal set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets the timeout when sending requests to EWS.
        /// </summary>
        virtual public int Timeout
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether tracing is enabled.
        /// </summary>
        virtual public bool TraceEnabled
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets the trace flags.
        /// </summary>
        virtual public TraceFlags TraceFlags
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets the trace listener.
        /// </summary>
        virtual public ITraceListener TraceListener
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether default system credentials are used to authenticate to EWS.
        /// </summary>
        virtual public bool UseDefaultCredentials
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets the UserAgent that is sent over HTTP when making requests to EWS.
        /// </summary>
        virtual public string UserAgent
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets the web proxy to use when making requests to EWS.
        /// </summary>
        virtual public IWebProxy WebProxy
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Event that triggers when the SOAP headers are being serialized in an XML request to EWS.
        /// </summary>
        virtual public event CustomXmlSerializationDelegate OnSerializeCustomSoapHeaders
        {
            add { throw new NotImplementedException(); }
            remove { throw new NotImplementedException(); }
        }

        #endregion

        /// <summary>
        /// Gets the user settings.
        /// </summary>
        /// <param name="userSmtpAddress">The user SMTP address.</param>
        /// <param name="userSettingNames">The user setting names.</param>
        virtual public GetUserSettingsResponse GetUserSettings(string userSmtpAddress, params UserSettingName[] userSettingNames)
        {
            // The params array may be empty; what an empty request returns is left to the
            // override.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the users settings.
        /// </summary>
        /// <param name="userSmtpAddresses">The user SMTP addresses.</param>
        /// <param name="userSettingNames">The user setting names.</param>
        virtual public GetUserSettingsResponseCollection GetUsersSettings(IEnumerable<string> userSmtpAddresses, params UserSettingName[] userSettingNames)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the domain settings.
        /// </summary>
        /// <param name="domain">The domain.</param>
        /// <param name="requestedVersion">The requested version.</param>
        /// <param name="domainSettingNames">The domain setting names.</param>
        virtual public GetDomainSettingsResponse GetDomainSettings(string domain, ExchangeVersion? requestedVersion, params DomainSettingName[] domainSettingNames)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the domain settings.
        /// </summary>
        /// <param name="domains">The domains.</param>
        /// <param name="requestedVersion">The requested version.</param>
        /// <param name="domainSettingNames">The domain setting names.</param>
        virtual public GetDomainSettingsResponseCollection GetDomainSettings(IEnumerable<string> domains, ExchangeVersion? requestedVersion, params DomainSettingName[] domainSettingNames)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Tries to get partner access credentials and the Autodiscover URL for the specified tenant domain.
        /// </summary>
        /// <param name="targetTenantDomain">The domain.</param>
        /// <param name="partnerAccessCredentials">The credentials to use to access EWS and Autodiscover.</param>
        /// <param name="targetTenantAutodiscoverUrl">The Autodiscover URL of the target tenant.</param>
        virtual public bool TryGetPartnerAccess(string targetTenantDomain, out ExchangeCredentials partnerAccessCredentials,
            out Uri targetTenantAutodiscoverUrl)
        {
            // An override must assign both out parameters before it returns, even when it returns
            // false.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the federation information for a domain.
        /// </summary>
        /// <param name="domain">The domain.</param>
        public virtual IEnumerable<string> GetFederationInformation(string domain)
        {
            // The wrapper returns the child values of every Domains element, and throws when the
            // response has no parseable ErrorCode or one other than NoError.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets or sets the autodiscover domain.
        /// </summary>
        virtual public string Domain
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets the autodiscover URL to use when making requests over HTTP.
        /// </summary>
        virtual public Uri Url
        {
            // Url also serves as the endpoint for the hand-built federation request in the
            // wrapper, so it must be set before GetFederationInformation is called.
            get { throw new NotImplementedException();} 
            set { throw new NotImplementedException(); } 
        }

        /// <summary>
        /// Gets a value indicating whether the autodiscover request is made outside of the domain.
        /// </summary>
        virtual public bool? IsExternal
        {
            // Nullable: null means it is not yet known whether the request is made outside the
            // domain.
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets the callback for validating the URL that autodiscover is being redirected to.
        /// </summary>
        virtual public AutodiscoverRedirectionUrlValidationCallback RedirectionUrlValidationCallback
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether SCP lookup is enabled during autodiscover.
        /// </summary>
        virtual public bool EnableScpLookup
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets or sets the delegate for inserting caching implementations for an Active Directory query during autodiscover.
        /// </summary>
        virtual public Func<string, ICollection<string>> GetScpUrlsForDomainCallback
        {
            // The callback takes a domain and returns SCP URLs; it is used only when SCP lookup is
            // enabled.
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
    }
}
