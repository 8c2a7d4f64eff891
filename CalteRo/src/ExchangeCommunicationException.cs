/*
 * Exception carrying an EwsHealthStatus, whose value is also appended to its fixed message text.
 */
using System;

namespace CalteRo
{
    public class ExchangeCommunicationException : Exception
    {
        public EwsHealthStatus Status { get; private set; }

        public ExchangeCommunicationException(EwsHealthStatus status) : base("Communication with Exchange failed: " + status)
        {
            Status = status;
        }
    }
}
