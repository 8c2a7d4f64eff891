/*
 * EWS trace listener that rebuilds the latest request/response exchange from the separate trace
 * messages it receives. Each trace type string is parsed into TraceFlags and the message body is
 * extracted. Request HTTP headers start a new builder, and the request body, response headers and
 * response body then fill that builder's slots. CurrentRequest builds an ExcecutedRequestInfo from
 * the current builder on demand, so it returns null until both request headers and request body
 * have arrived.
 */
using System;
using Microsoft.Exchange.WebServices.Data;
using ExchangeWebServicesAbstractions.Helpers;
using Tallerel;

namespace CalteRo.Ews
{
    public class RequestResponseTraceListener : ITraceListener
    {
        /// <summary>
        /// Only the exchange in progress is kept; starting a new request logs the previous one and
        /// drops it.
        /// </summary>
        RequestInfoBuilder _currentRequest;
        public ExcecutedRequestInfo CurrentRequest
        {
            get
            {
                if (_currentRequest == null)
                {
                    return null;
                }
                // TryBuild sets requestInfo to null whenever it returns false, so the result flag
                // can be ignored here.
                _currentRequest.TryBuild(out var requestInfo);
                return requestInfo;
            }
        }

        void ITraceListener.Trace(string traceType, string traceMessage)
        {
            try
            {
                // Trace types that are not TraceFlags names are ignored.
                var isKnownTraceType = Enum.TryParse<TraceFlags>(traceType, out var messageType);
                if (false == isKnownTraceType)
                {
                    return;
                }
                var messageBody = traceMessage.GetMessageBody();
                Trace(messageType, messageBody);
            }
            catch (Exception ex)
            {
                // Parse and builder errors are logged together with the raw trace and are not
                // rethrown to the caller of Trace.
                Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_562, "Error parsing trace message. Type: " + traceType + ". Message: " + traceMessage, ex);
            }
        }

        private void Trace(TraceFlags traceType, string messageBody)
        {
            switch (traceType)
            {
                case TraceFlags.EwsRequest:
                    _currentRequest.AddRequestBody(messageBody);
                    break;

                case TraceFlags.EwsResponse:
                    _currentRequest.AddResponseBody(messageBody);
                    break;

                case TraceFlags.EwsResponseHttpHeaders:
                    _currentRequest.AddResponseHeaders(new HttpHeaderInfo(messageBody));
                    break;
                    
                // Only this case creates a builder; if an exchange already exists, it is logged in
                // full and then replaced.
                case TraceFlags.EwsRequestHttpHeaders:
                    if(_currentRequest != null)
                    {
                        Tallerel.Log.Info(Tallerel.UncategorizedLogEvents.Uncategorized_242, "Creating new request. Previous:" + Environment.NewLine + CurrentRequest?.ToString());
                    }
                    _currentRequest = new RequestInfoBuilder();
                    _currentRequest.AddRequestHeaders(new HttpHeaderInfo(messageBody));
                    break;

                default:
                    Tallerel.Log.Info(Tallerel.UncategorizedLogEvents.Uncategorized_243, "Received: " + traceType.ToString() + " : " + messageBody);
                    break;
            }
        }

        private class RequestInfoBuilder
        {
            private HttpHeaderInfo _requestHeaders;
            private string _requestBody;

            private HttpHeaderInfo _responseHeaders;
            private string _responseBody;

            public void AddRequestHeaders(HttpHeaderInfo headers)
            {
                _requestHeaders = headers;
            }

            public void AddResponseHeaders(HttpHeaderInfo headers)
            {
                _responseHeaders = headers;
            }

            internal void AddRequestBody(string messageBody)
            {
                _requestBody = messageBody;
            }

            internal void AddResponseBody(string messageBody)
            {
                _responseBody = messageBody;
            }

            public bool TryBuild(out ExcecutedRequestInfo requestInfo)
            {
                // Request headers and body are both required; the response parts are optional.
                if (_requestHeaders == null || _requestBody == null)
                {
                    requestInfo = null;
                    return false;
                }

                try
                {
                    var request = new HttpMessageInfo(HttpMessageType.Request, _requestHeaders, _requestBody);
                    HttpMessageInfo response = null;

                    // A response is built only once its headers have arrived; a missing body
                    // becomes an empty string because HttpMessageInfo rejects null.
                    if (_responseHeaders != null)
                    {
                        response = new HttpMessageInfo(HttpMessageType.Response, _responseHeaders, _responseBody ?? string.Empty);
                    }

                    requestInfo = new ExcecutedRequestInfo { Request = request, Response = response };

                    return true;
                }
                catch (Exception ex)
                {
                    // Argument exceptions from the constructors are logged and reported as a
                    // failed build.
                    Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_563, "Error creating request/response info: ", ex);
                    requestInfo = null;
                    return false;
                }
            }
        }
    }
}
