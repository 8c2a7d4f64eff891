/*
 * Wraps an autodiscover service so that every call runs through an
 * AutodiscoverServiceRequestExecutor and every trace message goes to one composite listener.
 * Callers can add or remove their own listeners beside the built-in logging one. When the executor
 * detects a version mismatch, it calls UpdateExchangeVersion, which builds a service for the new
 * version and swaps it in.
 */
using ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions.Helpers;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using CalteRo.Ews;
using System;

namespace CalteRo
{
    public class EnhancedAutodiscoverServiceWrapper : AutodiscoverServiceWrapper
    {
        private readonly AutodiscoverService _service;
        public bool LoggingEnabled { get; set; }
        private readonly CompositeTraceListener _traceListeners = new CompositeTraceListener();

        public EnhancedAutodiscoverServiceWrapper(AutodiscoverService service) : base(service)
        {
            _service = service;
            // The delegate reads LoggingEnabled when a message is traced, so toggling the property
            // later takes effect without re-registering the listener.
            _traceListeners.AddTraceListener(new LoggingTraceListener(() => LoggingEnabled));
            _service.TraceListener = _traceListeners;
            // Tracing is always on at the service, and which messages get written is left to the
            // listeners.
            _service.TraceEnabled = true;
        }

        public void AddTraceListener(ITraceListener traceListener)
        {
            _traceListeners.AddTraceListener(traceListener);
        }

        public bool RemoveTraceListener(ITraceListener traceListener)
        {
            return _traceListeners.RemoveTraceListener(traceListener);
        }

        protected override sealed void Execute(Action action)
        {
            GetRequestExectutor().Execute(action);
        }

        protected override sealed T Execute<T>(Func<T> action)
        {
            return GetRequestExectutor().Execute(action);
        }

        protected virtual AutodiscoverServiceRequestExecutor GetRequestExectutor()
        {
            // Builds a new executor for every call, with the default logger and five retries.
            return new AutodiscoverServiceRequestExecutor(this);
        }

        internal void UpdateExchangeVersion(ExchangeVersion version)
        {
            var newService = new AutodiscoverService(version);
            // Settings are copied onto the new instance before SetService makes it the wrapped
            // service.
            _service.CopyPropertiesTo(newService);
            SetService(newService);
        }
    }
}
