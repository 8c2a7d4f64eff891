using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions.Helpers
{
    /// <summary>
    /// Passes every trace on to each of its listeners, in the order they were added. Listeners
    /// can be added and removed while other threads trace.
    /// </summary>
    public class CompositeTraceListener : ITraceListener
    {
        private readonly object _lock = new object();

        private List<ITraceListener> _listeners = new List<ITraceListener>();

        public void AddTraceListener(ITraceListener traceListener)
        {
            lock (_lock)
            {
                // The list is replaced instead of changed, so a trace in progress keeps the list
                // it started with.
                _listeners = new List<ITraceListener>(_listeners) { traceListener };
            }
        }

        /// <summary>
        /// Removes a listener; returns false when it was not added.
        /// </summary>
        public bool RemoveTraceListener(ITraceListener traceListener)
        {
            lock (_lock)
            {
                var listeners = new List<ITraceListener>(_listeners);
                if (!listeners.Remove(traceListener)) return false;

                _listeners = listeners;
                return true;
            }
        }

        public void Trace(string traceType, string traceMessage)
        {
            foreach (var listener in _listeners)
            {
                listener.Trace(traceType, traceMessage);
            }
        }
    }
}
