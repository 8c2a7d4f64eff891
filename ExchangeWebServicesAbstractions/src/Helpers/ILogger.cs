using System;

namespace ExchangeWebServicesAbstractions.Helpers
{
    /// <summary>
    /// Interface for classes that log information for
    /// general usage collection.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Gets or sets a value indicating whether the service url may be
        /// logged.
        /// </summary>
        bool LogServiceUrl { get; }

        /// <summary>
        /// Logs a debug run event.
        /// </summary>
        /// <param name="source">Context of message source.</param>
        /// <param name="message">The actual message.</param>
        void Debug(object source, string message);

        /// <summary>
        /// Logs an error that has no exception attached.
        /// </summary>
        void Error(object source, string message);

        /// <summary>
        /// Logs an error together with the exception that caused it.
        /// </summary>
        void Error(object source, string message, Exception ex);
    }
}
