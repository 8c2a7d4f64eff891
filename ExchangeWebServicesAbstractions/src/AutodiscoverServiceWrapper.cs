/*
 * Adapts an EWS AutodiscoverService to the AutodiscoverServiceBase abstraction by holding it in
 * _service and forwarding almost every property and both events to it, so reads and writes act on
 * that one instance's state. The constructor routes through SetService, so _service is non-null
 * once construction completes. The user and domain settings calls run through the virtual Execute
 * overloads. GetFederationInformation instead builds its own SOAP POST against Url, reuses this
 * wrapper's HTTP settings, and parses the returned domains and error code out of the reply XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using ExchangeWebServicesAbstractions.Internal;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    public class AutodiscoverServiceWrapper : AutodiscoverServiceBase
    {
        /// <summary>
        /// The GetFederationInformation soap request.
        /// </summary>
        private const string GetFederationSoapRequestTemplate =
       @"<?xml version=""1.0"" encoding=""utf-8""?> 
<soap:Envelope xmlns:exm=""http://schemas.microsoft.com/exchange/services/2006/messages""
           xmlns:ext=""http://schemas.microsoft.com/exchange/services/2006/types""
           xmlns:a=""http://www.w3.org/2005/08/addressing""
           xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/""
           xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" 
           xmlns:xsd=""http://www.w3.org/2001/XMLSchema""> 
    <soap:Header> 
        <a:MessageID>urn:uuid:6389558d-9e05-465e-ade9-aae14c4bcd10</a:MessageID> 
        <a:Action soap:mustUnderstand=""1"">http://schemas.microsoft.com/exchange/2010/Autodiscover/Autodiscover/GetFederationInformation
        </a:Action> 
        <a:To soap:mustUnderstand=""1"">{0}</a:To> 
        <a:ReplyTo>
            <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address> 
        </a:ReplyTo> 
    </soap:Header> 
    <soap:Body> 
        <GetFederationInformationRequestMessage 
            xmlns=""http://schemas.microsoft.com/exchange/2010/Autodiscover""> 
            <Request> 
                <Domain>{1}</Domain> 
            </Request> 
        </GetFederationInformationRequestMessage>
    </soap:Body> 
</soap:Envelope>
";

        /// <summary>
        /// Checks and stores the service that every member forwards to; a subclass can call it
        /// again to change the target, though event handlers added earlier stay on the previous
        /// service.
        /// </summary>
        protected void SetService(AutodiscoverService service)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));
            _service = service;
        }

        /// <summary>
        /// Assigned only through SetService, which rejects null.
        /// </summary>
        private AutodiscoverService _service;

        public AutodiscoverServiceWrapper(AutodiscoverService service)
        {
            SetService(service);
        }

        /// <summary>
        /// Subscriptions go straight onto the wrapped service's event, so the wrapper keeps no
        /// handler list of its own.
        /// </summary>
        public override event CustomXmlSerializationDelegate OnSerializeCustomSoapHeaders
        {
            add { _service.OnSerializeCustomSoapHeaders += value; }
            remove { _service.OnSerializeCustomSoapHeaders -= value; }
        }

        public override event ResponseHeadersCapturedHandler OnResponseHeadersCaptured
        {
            add { _service.OnResponseHeadersCaptured += value; }
            remove { _service.OnResponseHeadersCaptured -= value; }
        }

        public override bool AcceptGzipEncoding
        {
            get { return _service.AcceptGzipEncoding; }
            set { _service.AcceptGzipEncoding = value; }
        }

        public override string ClientRequestId
        {
            get { return _service.ClientRequestId; }
            set { _service.ClientRequestId = value; }
        }

        public override bool ReturnClientRequestId
        {
            get { return _service.ReturnClientRequestId; }
            set { _service.ReturnClientRequestId = value; }
        }

        public override string ConnectionGroupName
        {
            get { return _service.ConnectionGroupName; }
            set { _service.ConnectionGroupName = value; }
        }

        public override CookieContainer CookieContainer
        {
            get { return _service.CookieContainer; }
            set { _service.CookieContainer = value; }
        }

        public override ExchangeCredentials Credentials
        {
            get { return _service.Credentials; }
            set { _service.Credentials = value; }
        }

        public override IDictionary<string, string> HttpHeaders
        {
            get { return _service.HttpHeaders; }
        }

        public override IDictionary<string, string> HttpResponseHeaders
        {
            get { return _service.HttpResponseHeaders; }
        }

        public override bool KeepAlive
        {
            get { return _service.KeepAlive; }
            set { _service.KeepAlive = value; }
        }

        public override bool PreAuthenticate
        {
            get { return _service.PreAuthenticate; }
            set { _service.PreAuthenticate = value; }
        }

        public override ExchangeVersion RequestedServerVersion
        {
            get { return _service.RequestedServerVersion; }
        }

        public override bool SendClientLatencies
        {
            get { return _service.SendClientLatencies; }
            set { _service.SendClientLatencies = value; }
        }

        /// <summary>
        /// Only the getter is overridden; the base class's internal setter still throws
        /// NotImplementedException.
        /// </summary>
        public override ExchangeServerInfo ServerInfo
        {
            get { return _service.ServerInfo; }
        }

        public override int Timeout
        {
            get { return _service.Timeout; }
            set { _service.Timeout = value; }
        }

        public override bool TraceEnabled
        {
            get { return _service.TraceEnabled; }
            set { _service.TraceEnabled = value; }
        }

        public override TraceFlags TraceFlags
        {
            get { return _service.TraceFlags; }
            set { _service.TraceFlags = value; }
        }

        public override ITraceListener TraceListener
        {
            get { return _service.TraceListener; }
            set { _service.TraceListener = value; }
        }

        public override bool UseDefaultCredentials
        {
            get { return _service.UseDefaultCredentials; }
            set { _service.UseDefaultCredentials = value; }
        }

        public override string UserAgent
        {
            get { return _service.UserAgent; }
            set { _service.UserAgent = value; }
        }

        public override IWebProxy WebProxy
        {
            get { return _service.WebProxy; }
            set { _service.WebProxy = value; }
        }

        /// <summary>
        /// The settings calls are routed through Execute, so a subclass that overrides it can run
        /// code around each request.
        /// </summary>
        public override GetUserSettingsResponse GetUserSettings(string userSmtpAddress, params UserSettingName[] userSettingNames)
        {
            return Execute(() => _service.GetUserSettings(userSmtpAddress, userSettingNames));
        }

        public override GetUserSettingsResponseCollection GetUsersSettings(IEnumerable<string> userSmtpAddresses, params UserSettingName[] userSettingNames)
        {
            return Execute(() => _service.GetUsersSettings(userSmtpAddresses, userSettingNames));
        }

        public override GetDomainSettingsResponse GetDomainSettings(string domain, ExchangeVersion? requestedVersion, params DomainSettingName[] domainSettingNames)
        {
            return Execute(() => _service.GetDomainSettings(domain, requestedVersion, domainSettingNames));
        }

        public override GetDomainSettingsResponseCollection GetDomainSettings(IEnumerable<string> domains, ExchangeVersion? requestedVersion, params DomainSettingName[] domainSettingNames)
        {
            return Execute(() => _service.GetDomainSettings(domains, requestedVersion, domainSettingNames));
        }

        /// <summary>
        /// Called directly rather than through Execute, because C# does not allow out parameters to
        /// be captured inside a lambda.
        /// </summary>
        public override bool TryGetPartnerAccess(string targetTenantDomain, out ExchangeCredentials partnerAccessCredentials,
            out Uri targetTenantAutodiscoverUrl)
        {
            return _service.TryGetPartnerAccess(targetTenantDomain, out partnerAccessCredentials,
                out targetTenantAutodiscoverUrl);
        }

        public override IEnumerable<string> GetFederationInformation(string domain)
        {
            // Like the settings calls, the hand-built federation request runs through Execute.
            return Execute(() => InternalGetFederationInformation(domain));
        }
        
        /// <summary>
        /// Posts a GetFederationInformation SOAP request to Url and returns the text of every child
        /// of each Domains element, but only when the reply's single ErrorCode element parses to
        /// NoError.
        /// </summary>
        private IEnumerable<string> InternalGetFederationInformation(string domain)
        {
            // Url fills the To header and the escaped domain fills the Domain element;
            // SecurityElement.Escape turns characters such as & and < into entities, so "a&b.com"
            // is sent as a&amp;b.com and cannot break the XML.
            string requestContent = string.Format(GetFederationSoapRequestTemplate, Url, SecurityElement.Escape(domain));
            // Url comes from the wrapped service and must be set first; WebRequest.Create throws
            // on a null Uri.
            var webRequest = (HttpWebRequest)WebRequest.Create(Url);
            webRequest.Method = "POST";
            webRequest.ContentType = "text/xml";
            // This wrapper is passed to WebRequestHelper.ApplySettings before the request stream
            // is opened, since HttpWebRequest rejects most property changes once the request has
            // started.
            WebRequestHelper.ApplySettings(webRequest, this);

            // ContentLength is the UTF-8 byte count, not the string length, so a domain with
            // non-ASCII characters still gets a matching header.
            byte[] buffer = Encoding.UTF8.GetBytes(requestContent);
            webRequest.ContentLength = buffer.Length;
            Stream requestStream = webRequest.GetRequestStream();
            requestStream.Write(buffer, 0, buffer.Length);
            requestStream.Close();

            // GetResponse throws WebException for HTTP error statuses, so a reply sent with such a
            // status surfaces as that exception instead of reaching the parsing below.
            using (var responseReader =new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                var results = new XmlDocument();
                results.Load(responseReader);
                // Flattens every child node of every Domains element; a reply with two Domain
                // entries under one Domains element gives a two-item list, and no Domains element
                // gives an empty list.
                var domainNodeChildren = from XmlNode x in results.GetElementsByTagName("Domains")
                    from XmlNode y in x.ChildNodes
                    select y;
                var federationDomains =
                    domainNodeChildren.Select(x => x.InnerText).ToList();

                // SingleOrDefault yields null when no ErrorCode element exists and throws
                // InvalidOperationException when there is more than one.
                var errorCodeElement = results.GetElementsByTagName("ErrorCode").Cast<XmlNode>().SingleOrDefault();
                string errorCodeString = errorCodeElement?.InnerText;
                var errorCode = AutodiscoverErrorCode.NoError;
                // Parsing is attempted only when the element exists; a missing element leaves
                // errorCode at NoError but the flag false.
                bool successfullyParsedErrorCode = errorCodeString != null &&
                                                   Enum.TryParse(errorCodeString, out errorCode);

                // Both conditions are needed: NoError parsed from the reply returns the list,
                // while a missing ErrorCode, an unrecognised code name, or any other parsed code
                // falls through to the throw.
                if (successfullyParsedErrorCode && errorCode == AutodiscoverErrorCode.NoError)
                {
                    return federationDomains;
                }

                // The exception is built through TypeFactory from the code and its name; when the
                // ErrorCode element was missing, that name is NoError.
                throw TypeFactory.CreateInstance<AutodiscoverResponseException>(errorCode, errorCode.ToString());
            }
        }

        public override string Domain
        {
            get { return _service.Domain; }
            set { _service.Domain = value; }
        }

        public override Uri Url
        {
            get { return _service.Url; }
            set { _service.Url = value; }
        }

        public override bool? IsExternal
        {
            get { return _service.IsExternal; }
        }

        public override AutodiscoverRedirectionUrlValidationCallback RedirectionUrlValidationCallback
        {
            get { return _service.RedirectionUrlValidationCallback; }
            set { _service.RedirectionUrlValidationCallback = value; }
        }
        public override bool EnableScpLookup
        {
            get { return _service.EnableScpLookup; }
            set { _service.EnableScpLookup = value; }
        }

        public override Func<string, ICollection<string>> GetScpUrlsForDomainCallback
        {
            get { return _service.GetScpUrlsForDomainCallback; }
            set { _service.GetScpUrlsForDomainCallback = value; }
        }

        /// <summary>
        /// Both overloads just invoke the delegate and return its result; being virtual, they are
        /// the single point where a subclass can add behaviour around the routed calls.
        /// </summary>
        protected internal virtual void Execute(Action action)
        {
            action();
        }
        protected internal virtual T Execute<T>(Func<T> action)
        {
            return action();
        }
    }
}
