/*
 * Extends an EWS service wrapper so every SOAP response flows through a composite trace listener
 * that keeps the last response, raises OnSoapResponseReceived with its body and optionally logs.
 * Calls routed through Execute run in a request executor that gets this object as its context, so
 * the executor can read the last response, swap the underlying ExchangeService and report the
 * server version. FindAppointments splits long calendar ranges and pages and retries internally,
 * returning distinct appointments sorted by start. FindPeople builds the SOAP request by hand,
 * posts it directly and parses the reply through internal EWS Managed API types by reflection,
 * using an address list id read from the offline address book.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using CalteRo.Ews;
using CalteRo.Ews.EwsErrorResponse;
using Tallerel;
using Tallerel.Net;
using SyreTor.Reflection;
using ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions.Helpers;
using CalteRo.Internal;

namespace CalteRo
{
    /// <summary>
    ///     Wraps the original EWS Managed API to provide functionalities that were not supported or publicly accessible.
    /// </summary>
    public class EnhancedExchangeServiceWrapper : ExchangeServiceWrapper, IExchangeServiceRequestExecutionContext
    {
        /// <summary>
        /// Runs before the first instance is created or any static member is used, so the
        /// certificate validation policies are in place before this type issues requests.
        /// </summary>
        static EnhancedExchangeServiceWrapper()
        {
            ServicePointManagerHelper.ApplyCertificateValidationPolicies();
        }

        /// <summary>
        /// Holds the most recent EwsResponse trace, read through
        /// IExchangeServiceRequestExecutionContext.GetLastResponse.
        /// </summary>
        private readonly EwsResponseTraceListener _responseTraceListener;

        /// <summary>
        /// The ExchangeService used for direct work such as streaming connections; replaced
        /// together with the base wrapper's service in UpdateExchangeService.
        /// </summary>
        private ExchangeService _realService;

        /// <summary>
        ///     Initializes a <see cref="EnhancedExchangeServiceWrapper" /> instance with the specified underlying
        ///     <see cref="ExchangeServiceBase" />
        ///     .
        /// </summary>
        /// <param name="service">The ExchangeServiceBase to wrap.</param>
        public EnhancedExchangeServiceWrapper(ExchangeService service) : base(service)
        {
            _realService = service;

            // The response listener records every EwsResponse for GetLastResponse and
            // OnSoapResponseReceived, and the logging listener re-reads LoggingEnabled on each
            // trace, so toggling that property takes effect without re-registering.
            _responseTraceListener = new EwsResponseTraceListener(this);
            _traceListeners.AddTraceListener(_responseTraceListener);
            _traceListeners.AddTraceListener(new LoggingTraceListener(() => LoggingEnabled));

            service.TraceListener = _traceListeners;
            // Tracing stays on even when LoggingEnabled is false, because the response listener
            // needs the traces.
            service.TraceEnabled = true;
        }

        internal ExchangeService RealService => _realService;

        public bool LoggingEnabled { get; set; }

        /// <summary>
        /// Fires when SOAP response is received
        /// </summary>
        public event OnSoapResponseReceived OnSoapResponseReceived;

        /// <summary>
        /// Initialized before the constructor body runs, so the constructor can add to it;
        /// listeners added later through AddTraceListener also receive traces because the service
        /// holds this same composite instance.
        /// </summary>
        private readonly ExchangeWebServicesAbstractions.Helpers.CompositeTraceListener _traceListeners = new ExchangeWebServicesAbstractions.Helpers.CompositeTraceListener();

        public void AddTraceListener(ITraceListener traceListener)
        {
            _traceListeners.AddTraceListener(traceListener);
        }

        public bool RemoveTraceListener(ITraceListener traceListener)
        {
            return _traceListeners.RemoveTraceListener(traceListener);
        }

        public override StreamingSubscriptionConnectionBase CreateStreamingSubscriptionConnection(int lifetime)
        {
            // Passes this wrapper so the connection can observe SOAP responses and share the
            // request execution context.
            return new EnhancedStreamingSubscriptionConnectionWrapper(new StreamingSubscriptionConnection(_realService, lifetime), this);
        }

        public override FindItemsResultsBase<AppointmentBase> FindAppointments(FolderId parentFolderId, CalendarView calendarView)
        {
            // Collects results across split and paged sub-queries; overlapping pages can repeat an
            // appointment, which DistinctBy on UniqueId removes before sorting by Start.
            var appointments = new List<AppointmentBase>();
            InternalFindAppointments((x) => base.FindAppointments(parentFolderId, x), calendarView, appointments);
            return new GenericFindItemsResults<AppointmentBase>(appointments.DistinctBy(a => a.Id.UniqueId).OrderBy(a => a.Start));
        }

        public override FindItemsResultsBase<AppointmentBase> FindAppointments(WellKnownFolderName parentFolderName, CalendarView calendarView)
        {
            return FindAppointments(new FolderId(parentFolderName), calendarView);
        }

        public FindPeopleResultsBase FindAllPeople()
        {
            // Asks for every entry of the offline address list in a single page of int.MaxValue
            // items.
            var offlineAddressBookId = GetOfflineAddressBookId();

            return FindPeople(offlineAddressBookId, new PeopleIndexedItemView(int.MaxValue));
        }

        public FindPeopleResultsBase FindPeople(AddressListId addressListId, PeopleIndexedItemView indexedView)
        {
            // Stays empty without impersonation, so the {0} slot in the header adds nothing.
            var impersonationSegment = string.Empty;

            if (ImpersonatedUserId != null)
            {
                // The ConnectingSID child element is named after the id type, such as SmtpAddress,
                // with the id as its text.
                impersonationSegment = string.Format(
                    @"
<ExchangeImpersonation xmlns=""http://schemas.microsoft.com/exchange/services/2006/types"">
  <ConnectingSID xmlns=""http://schemas.microsoft.com/exchange/services/2006/types"">
    <{0} xmlns=""http://schemas.microsoft.com/exchange/services/2006/types"">{1}</{0}>
  </ConnectingSID>
</ExchangeImpersonation>", ImpersonatedUserId.IdType, ImpersonatedUserId.Id);
            }

            // The request states Exchange2013 as server version regardless of
            // RequestedServerVersion; Trim removes the leading whitespace so the XML declaration
            // starts the document.
            var xml = string.Format(@"  
<?xml version=""1.0"" encoding=""utf-8""?>  
<soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">  
<soap:Header>  
<RequestServerVersion Version=""Exchange2013"" xmlns=""http://schemas.microsoft.com/exchange/services/2006/types"" />  
{0}
</soap:Header><soap:Body>  
<FindPeople xmlns=""http://schemas.microsoft.com/exchange/services/2006/messages""><PersonaShape>  
<BaseShape xmlns=""http://schemas.microsoft.com/exchange/services/2006/types"">Default</BaseShape>  
</PersonaShape><IndexedPageItemView MaxEntriesReturned=""{2}"" Offset=""{3}"" BasePoint=""{4}"" />  
<ParentFolderId>  
<AddressListId Id=""{1}"" xmlns=""http://schemas.microsoft.com/exchange/services/2006/types"" />  
</ParentFolderId></FindPeople></soap:Body></soap:Envelope>  
", impersonationSegment, addressListId.Guid, indexedView.PageSize, indexedView.Offset, indexedView.OffsetBasePoint).Trim();

            HttpClient httpClient;

            // OAuthCredentials does not expose its token, so the private token field is read by
            // reflection and handed to the HTTP client; other credential types go through as
            // network credentials.
            if (Credentials is OAuthCredentials credentials)
            {
                var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static;
                var accessToken = (string)credentials.GetType().GetField("token", flags).GetValue(credentials);

                httpClient = new HttpClient
                {
                    AccessToken = accessToken,
                };
            }
            else
            {
                httpClient = new HttpClient
                {
                    Credentials = this.GetServiceCredentials()
                };
            }

            // Posts straight to the EWS endpoint outside the managed API pipeline, so neither the
            // trace listeners nor the failure logging in Execute see this call.
            var httpResponse = httpClient.Post(Service.Url.AbsoluteUri, new XmlHttpPostData(xml));

            var exchangeServiceAssembly = typeof(ExchangeService).Assembly;
            // The managed API's internal response wrapper and FindPeopleRequest are created by
            // reflection to reuse its XML parsing; the request gets a new default ExchangeService,
            // not the wrapped one.
            object ewsResponse = TypeFactory.CreateInstance(exchangeServiceAssembly.GetType("Microsoft.Exchange.WebServices.Data.EwsHttpWebResponse"), httpResponse);
            object request = TypeFactory.CreateInstance(exchangeServiceAssembly.GetType("Microsoft.Exchange.WebServices.Data.FindPeopleRequest"), new ExchangeService());
            object serviceResponse = exchangeServiceAssembly.GetType("Microsoft.Exchange.WebServices.Data.SimpleServiceRequestBase")
                .GetMethod("ReadResponse", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { exchangeServiceAssembly.GetType("Microsoft.Exchange.WebServices.Data.IEwsHttpWebResponse") }, null)
                .Invoke(request, new[] { ewsResponse });
            // ReadResponse returns the internal response object, whose non-public Results property
            // holds the parsed FindPeopleResults.
            var results = (FindPeopleResults)serviceResponse.GetType().GetProperty("Results", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(serviceResponse);

            return new FindPeopleResultsWrapper(results, this);
        }

        public AddressListId GetOfflineAddressBookId()
        {
            // The autodiscover endpoint is derived from the EWS URL rather than discovered, and
            // uses the same credentials and requested version.
            var autodiscoverService = new EnhancedAutodiscoverServiceWrapper(new AutodiscoverService(RequestedServerVersion));
            autodiscoverService.Url = AutodiscoverServiceLocator.GetAssumedAutodiscoverServiceUriFromEwsUri(Url);
            autodiscoverService.Credentials = Credentials;
            var userSmtp = this.GetServiceIdentifier();

            // With SMTP impersonation the impersonated mailbox's settings are looked up; other
            // impersonation id types keep the service's own identifier.
            if (ImpersonatedUserId != null && ImpersonatedUserId.IdType == ConnectingIdType.SmtpAddress)
            {
                userSmtp = ImpersonatedUserId.Id;
            }

            var oalUrlResponse = autodiscoverService.GetUserSettings(userSmtp, UserSettingName.ExternalOABUrl);

            // OAB.xml is appended with no separator, so the setting must end with a slash.
            var url = (string)oalUrlResponse.Settings[UserSettingName.ExternalOABUrl] + "OAB.xml";

            var oabRequest = (HttpWebRequest)WebRequest.Create(url);
            
            oabRequest.ContentType = "text/xml";
            oabRequest.Headers.Add("Translate", "F");
            oabRequest.Method = "GET";
            
            // Authenticates the same way as FindPeople: the reflected OAuth token or the service's
            // network credentials.
            if (Credentials is OAuthCredentials credentials)
            {
                var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static;
                var accessToken = (string)credentials.GetType().GetField("token", flags).GetValue(credentials);

                oabRequest.Headers.Add("Authorization", accessToken);
            }
            else
            {
                // it's possible to use other authentication mechanisms here if your EWS service is setup to require them via IIS.
                oabRequest.Credentials = this.GetServiceCredentials();
            }

            // Redirects are not followed, so the OAB file must be served directly from this URL.
            oabRequest.AllowAutoRedirect = false;
            
            using (var stream = oabRequest.GetResponse().GetResponseStream())
            {
                XmlDocument doc = new XmlDocument();
                
                doc.Load(stream);

                // Takes the dn of the first OAL element and drops its first six characters,
                // leaving a hex string whose first 32 characters are used below.
                var oal = doc.GetElementsByTagName("OAL")[0].Attributes["dn"].Value.Substring(6); // remove leading "/oab=/";

                // Swaps byte pairs in the first three groups into GUID text order:
                // 0123456789abcdef0123456789abcdef becomes 67452301-ab89-efcd-0123-456789abcdef,
                // with the last two groups copied unchanged.
                oal = oal.Substring(6, 2) + oal.Substring(4, 2) + oal.Substring(2, 2) + oal.Substring(0, 2) + "-" + oal.Substring(10, 2) + oal.Substring(8, 2) + "-" + oal.Substring(14, 2) + oal.Substring(12, 2) + "-" + oal.Substring(16, 4) + "-" + oal.Substring(20, 12);

                return new AddressListId(oal);
            }
        }

        public override NameResolutionCollectionBase ResolveName(string nameToResolve)
        {
            // Falls back only for ErrorNonPrimarySmtpAddress, retrying as a directory-only search
            // without contact details; any other error propagates.
            try
            {
                return base.ResolveName(nameToResolve);
            }
            catch (ServiceResponseException e) when (e.ErrorCode == ServiceError.ErrorNonPrimarySmtpAddress)
            {
                return base.ResolveName(nameToResolve, ResolveNameSearchLocation.DirectoryOnly, false);
            }
        }

        /// <summary>
        /// Keeps the last EwsResponse trace and forwards its SOAP body to OnSoapResponseReceived
        /// subscribers; other trace types are ignored.
        /// </summary>
        private class EwsResponseTraceListener : ITraceListener
        {
            private readonly EnhancedExchangeServiceWrapper _service;

            public EwsResponseTraceListener(EnhancedExchangeServiceWrapper service)
            {
                _service = service;
            }

            public string LastResponse { get; private set; }

            public void Trace(string traceType, string traceMessage)
            {
                if (traceType == "EwsResponse")
                {
                    // Updated even when nothing subscribes to the event, because the executor
                    // context reads it on its own.
                    LastResponse = traceMessage;

                    if (_service.OnSoapResponseReceived != null)
                    {
                        // The body is extracted only when there are subscribers, and empty bodies
                        // are not forwarded.
                        var body = TraceHelper.GetMessageBody(traceMessage);

                        if (!string.IsNullOrEmpty(body))
                        {
                            _service.OnSoapResponseReceived(body);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sealed so every wrapped call goes through the executor and the failure logging here.
        /// </summary>
        protected sealed override void Execute(Action action)
        {
            var success = false;
            // A fresh listener per call captures this request; removing it in finally keeps
            // listeners from piling up on the shared composite.
            var requestTraceListener = new RequestResponseTraceListener();
            AddTraceListener(requestTraceListener);

            try
            {
                GetRequestExectutor().Execute(action);

                success = true;
            }
            finally
            {
                RemoveTraceListener(requestTraceListener);

                // With no catch block, the exception still propagates after this logging.
                if (!success)
                {
                    var info = requestTraceListener.CurrentRequest;
                    var errorResponse = info.ParseEwsErrorResponse();

                    if (info != null)
                    {
                        Log.Info(EwsLogEvents.EwsRequestFailed1, "EWS request failed", new
                        {
                            requestInfo = info.ToString(),
                            errorResponse = errorResponse?.Body?.Fault,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// This wrapper serves as both the service and the execution context for the executor;
        /// subclasses can supply a different executor.
        /// </summary>
        protected virtual ExchangeServiceRequestExecutor GetRequestExectutor() => new EnhancedExchangeServiceRequestExecutor(this, this);

        #region Find Appointments
        /// <summary>
        /// Appends to the shared list and recurses for further pages and throttling retries, so one
        /// top-level call can issue many requests.
        /// </summary>
        private void InternalFindAppointments(Func<CalendarView, FindItemsResultsBase<AppointmentBase>> nativeFindAppointments, CalendarView desiredView, List<AppointmentBase> appointments)
        {
            // Paging resumes from the last item's Start and the caller sorts by Start, so an
            // IdOnly view lacking Start is rebuilt with it added, copying range, limit and
            // traversal.
            if (desiredView.PropertySet.BasePropertySet == BasePropertySet.IdOnly && !desiredView.PropertySet.Contains(AppointmentSchema.Start))
            {
                var ps = new List<PropertyDefinitionBase>(desiredView.PropertySet) { AppointmentSchema.Start, };

                desiredView = new CalendarView(desiredView.StartDate, desiredView.EndDate)
                {
                    MaxItemsReturned = desiredView.MaxItemsReturned,
                    Traversal = desiredView.Traversal,
                    PropertySet = new PropertySet(desiredView.PropertySet.BasePropertySet, ps)
                };
            }

            // Each view returned by Split with 728 days is queried and paged on its own.
            foreach (var view in desiredView.Split(2 * 364))
            {
                if (view.MaxItemsReturned == null)
                {
                    // Views without a limit get 1000 so each request returns a bounded page.
                    view.MaxItemsReturned = 1000;
                }

                try
                {
                    var results = nativeFindAppointments(view);

                    appointments.AddRange(results);

                    // Pages on only when this page had items and the server reports more.
                    if (results.Items.Count > 0 && results.MoreAvailable)
                    {
                        // Stops once the caller's MaxItemsReturned is set and reached; a limit of
                        // 500 with 1000 collected breaks out of the loop and skips the remaining
                        // split views, while no limit keeps paging.
                        if (!(desiredView.MaxItemsReturned == null || (appointments.Count < desiredView.MaxItemsReturned.GetValueOrDefault())))
                        {
                            break;
                        }

                        // The next page starts at the last item's Start, so that item can be
                        // returned again; FindAppointments drops such duplicates by UniqueId.
                        view.StartDate = results.Items.Last().Start;

                        this.InternalFindAppointments(nativeFindAppointments, view, appointments);
                    }
                }
                catch (ServiceResponseException e) when (ThrottlingPolicyViolation.TryParseException(e, out var error) && error.ViolatedParameter.Name == ThrottlingPolicyParameterName.MaxResourcesReturned)
                {
                    // Retries the same view with the limit the server reports; if the view already
                    // used that limit a retry would fail the same way, so the exception is
                    // rethrown.
                    var newMax = error.ViolatedParameter.Limit;

                    if (view.MaxItemsReturned == newMax)
                    {
                        throw;
                    }

                    view.MaxItemsReturned = newMax;

                    this.InternalFindAppointments(nativeFindAppointments, view, appointments);
                }
            }
        }
        #endregion

        /// <summary>
        /// Gives the executor the raw text of the latest EWS response seen by the trace listener.
        /// </summary>
        string IExchangeServiceRequestExecutionContext.GetLastResponse() => _responseTraceListener.LastResponse;

        void IExchangeServiceRequestExecutionContext.UpdateExchangeService(ExchangeService exchangeService)
        {
            // Both the base wrapper's service and _realService are replaced so later calls and new
            // streaming connections use the same instance.
            SetExchangeService(exchangeService);
            _realService = exchangeService;
        }

        /// <summary>
        /// Hook for subclasses; this class does nothing with the determined version.
        /// </summary>
        public virtual void OnExchangeVersionDetermined(ExchangeVersion version)
        {
        }

        /// <summary>
        /// Identifies the impersonated user for the executor context, or empty when not
        /// impersonating.
        /// </summary>
        public virtual string GetContext() => ImpersonatedUserId == null ? string.Empty : ImpersonatedUserId.Id;
    }
}
