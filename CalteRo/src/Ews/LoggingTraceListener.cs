/*
 * EWS trace listener that writes each trace to the info log as 'type:message', but only while the
 * supplied flag function returns true.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo.Ews
{
    public class LoggingTraceListener : ITraceListener
    {
        private readonly Func<bool> _loggingEnabled;

        public LoggingTraceListener(Func<bool> loggingEnabled)
        {
            if (loggingEnabled == null)
            {
                throw new ArgumentNullException(nameof(loggingEnabled));
            }
            _loggingEnabled = loggingEnabled;
        }

        public void Trace(string traceType, string traceMessage)
        {
            // The flag is called on every trace, so logging can be switched on or off at run time.
            if (_loggingEnabled())
            {
                Tallerel.Log.Info(Tallerel.UncategorizedLogEvents.Uncategorized_208, traceType + ":" + traceMessage);
            }
        }
    }
}
