/*
 * Adapts a streaming notification connection so it reports when a GetStreamingEvents response
 * first succeeds and gives disconnect errors a meaningful service error. It listens to the owning
 * service wrapper's OnSoapResponseReceived, which carries every traced SOAP response body of that
 * service, not just this connection's. Each response clears the recorded error, records a fault's
 * ResponseCode while the connection is open, and raises OnSubscriptionSuccessful once until a
 * subscription error or disconnect resets the flag. Open runs through the request executor with
 * this connection as context, which forwards context calls to the service wrapper; Dispose
 * detaches the handlers so the service stops holding this object.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using SyreTor.Reflection;
using Tallerel;

namespace CalteRo
{
    public class EnhancedStreamingSubscriptionConnectionWrapper : StreamingSubscriptionConnectionWrapper, IStreamingSubscriptionConnectionSucceededEventProvider, IExchangeServiceRequestExecutionContext
    {
        private readonly EnhancedExchangeServiceWrapper _service;
        /// <summary>
        /// Set after OnSubscriptionSuccessful fires; cleared on subscription error or disconnect so
        /// a reconnect can report success again.
        /// </summary>
        private bool hasPublishedOnSubscriptionSuccessfulEvent;
        /// <summary>
        /// Error code from the latest SOAP fault seen while open; reset by every response and read
        /// in HandleDisconnect.
        /// </summary>
        private ServiceError connectionError = ServiceError.NoError;

        public EnhancedStreamingSubscriptionConnectionWrapper(StreamingSubscriptionConnection connection, EnhancedExchangeServiceWrapper service) : base(connection, service)
        {
            _service = service;
            // The service event is shared by every connection made from this service, which is why
            // Dispose removes this handler.
            _service.OnSoapResponseReceived += HandleSoapResponseReceived;

            connection.OnSubscriptionError += HandleSubscriptionError;
            connection.OnDisconnect += HandleDisconnect;
        }

        /// <summary>
        /// Redeclared so the handlers below can raise them after resetting state or replacing the
        /// arguments.
        /// </summary>
        public override event StreamingSubscriptionConnection.SubscriptionErrorDelegate OnDisconnect;

        public override event StreamingSubscriptionConnection.SubscriptionErrorDelegate OnSubscriptionError;

        public event EventHandler OnSubscriptionSuccessful;


        public override void Open()
        {
            // Uses this wrapper as context, so a version change during Open reaches
            // UpdateExchangeService below and is logged.
            var executor = new EnhancedExchangeServiceRequestExecutor(_service, this);
            executor.Execute(() => base.Open());
        }

        public override void Dispose()
        {
            base.Dispose();

            _service.OnSoapResponseReceived -= HandleSoapResponseReceived;
            _connection.OnSubscriptionError -= HandleSubscriptionError;
            _connection.OnDisconnect -= HandleDisconnect;
        }

        private void HandleSoapResponseReceived(string response)
        {
            // every soap request resets the last known error
            connectionError = ServiceError.NoError;

            // eliminates any additional events once we have successfully parsed it.
            if (hasPublishedOnSubscriptionSuccessfulEvent)
            {
                return;
            }

            XDocument doc;

            try
            {
                // Malformed XML is logged with the full response and otherwise ignored.
                doc = XDocument.Load(new StringReader(response));
            }
            catch (Exception e)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_556, "An error occurred while parsing soap response xml: " + response, e);
                return;
            }

            // First throws if the response has no SOAP Body.
            var body = doc.Descendants(XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/") + "Body").First();

            // records the latest error
            if (IsOpen)
            {
                var fault = doc.Descendants(XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/") + "Fault").FirstOrDefault();

                if (fault != null)
                {
                    var errorCode = fault.Descendants(XName.Get("ResponseCode", "http://schemas.microsoft.com/exchange/services/2006/errors")).FirstOrDefault();

                    if (errorCode != null && Enum.TryParse<ServiceError>(errorCode.Value, out var error))
                    {
                        connectionError = error;
                    }
                }
            }

            var getStreamingEventsResponseMessage = body.Descendants(XName.Get("GetStreamingEventsResponseMessage", "http://schemas.microsoft.com/exchange/services/2006/messages")).FirstOrDefault();

            if (getStreamingEventsResponseMessage != null)
            {
                // The first attribute is read as the ResponseClass; a Success response whose
                // ConnectionStatus is Closed does not count as success.
                var responseClass = getStreamingEventsResponseMessage.FirstAttribute.Value;
                if (responseClass == "Success")
                {
                    // an additional check is required
                    var connectionStatus = getStreamingEventsResponseMessage.Descendants(XName.Get("ConnectionStatus", "http://schemas.microsoft.com/exchange/services/2006/messages")).FirstOrDefault();
                    if (connectionStatus == null || connectionStatus.Value != "Closed")
                    {
                        hasPublishedOnSubscriptionSuccessfulEvent = true;
                        OnSubscriptionSuccessful?.Invoke(_connection, EventArgs.Empty);
                    }
                }
            }
        }

        private void HandleSubscriptionError(object sender, SubscriptionErrorEventArgs args)
        {
            hasPublishedOnSubscriptionSuccessfulEvent = false;
            OnSubscriptionError?.Invoke(sender, args);
        }

        private void HandleDisconnect(object sender, SubscriptionErrorEventArgs args)
        {
            hasPublishedOnSubscriptionSuccessfulEvent = false;
            if (OnDisconnect != null)
            {
                var modifiedArgs = args;

                // A deserialization failure on disconnect is replaced with an exception built from
                // the last recorded fault code, wrapped in new args for the same subscription
                // through TypeFactory.
                if (args.Exception is ServiceXmlDeserializationException && connectionError != ServiceError.NoError)
                {
                    var newException = connectionError.WrapAsServiceResponseException();

                    modifiedArgs = TypeFactory.CreateInstance<SubscriptionErrorEventArgs>(args.Subscription, newException);
                }

                OnDisconnect.Invoke(sender, modifiedArgs);
            }
        }

        void IExchangeServiceRequestExecutionContext.UpdateExchangeService(ExchangeService service)
        {
            ((IExchangeServiceRequestExecutionContext)_service).UpdateExchangeService(service);
            // The update is applied to the shared service before this is logged.
            Log.Error(UncategorizedLogEvents.Uncategorized_557,
                "UpdateExchangeService was invoked by ExchangeServiceRequestExecutor due to a ServiceVersionException. Rearrange the code such that the version of the ExchangeService has been determined before trying to Open the StreamingNotificationConnection");
        }


        /// <summary>
        /// Context calls go to the service wrapper so streaming and ordinary requests share version
        /// handling, context and last-response state.
        /// </summary>
        void IExchangeServiceRequestExecutionContext.OnExchangeVersionDetermined(ExchangeVersion version)
        {
            _service.OnExchangeVersionDetermined(version);
        }

        string IExchangeServiceRequestExecutionContext.GetContext()
        {
            return _service.GetContext();
        }

        string IExchangeServiceRequestExecutionContext.GetLastResponse()
        {
            return ((IExchangeServiceRequestExecutionContext)_service).GetLastResponse();
        }
    }
}
