/*
 * Implements ILogger by discarding every message and reporting false for LogServiceUrl.
 */
using System;

namespace ExchangeWebServicesAbstractions.Helpers
{
    /// <summary>
    /// Null-objects logger.
    /// </summary>
    /// <see cref="https://en.wikipedia.org/wiki/Null_Object_pattern"/>
    public class NullLogger : ILogger
    {
        /// <summary>
        /// This is the shared instance; the private constructor stops code outside the class from
        /// creating more.
        /// </summary>
        public static readonly NullLogger Instance = new NullLogger();

        public bool LogServiceUrl
        {
            get
            {
                return false;
            }
        }

        private NullLogger()
        { }

        /// <summary>
        /// The empty bodies mean calls succeed and have no effect.
        /// </summary>
        public void Debug(object source, string message)
        {
        }

        public void Error(object source, string message)
        { }

        public void Error(object source, string message, Exception ex)
        { }
    }
}
