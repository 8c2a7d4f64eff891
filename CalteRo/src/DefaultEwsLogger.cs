/*
 * A singleton ILogger that forwards EWS library log calls to the application Log, tagging each
 * entry with the runtime type of the source. Debug messages are written at info level.
 */
using System;
using Tallerel;
using ExchangeWebServicesAbstractions.Helpers;

namespace CalteRo
{
    public class DefaultEwsLogger : ILogger
    {
        public static readonly ILogger Instance = new DefaultEwsLogger();

        private DefaultEwsLogger()
        {

        }

        /// <summary>
        /// Returning false tells the library not to include service URLs in its logging.
        /// </summary>
        public bool LogServiceUrl => false;

        public void Debug(object source, string message) =>
            Log.Info(
                UncategorizedLogEvents.Uncategorized_897,
                message,
                new { source = source.GetType() });

        public void Error(object source, string message) =>
            Log.Error(
                UncategorizedLogEvents.Uncategorized_898,
                message,
                new { source = source.GetType() });

        public void Error(object source, string message, Exception ex) =>
            Log.Error(
                UncategorizedLogEvents.Uncategorized_899,
                message,
                new { source = source.GetType() },
                ex);
    }
}
