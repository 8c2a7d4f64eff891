using System;

namespace ExchangeWebServicesAbstractions.Helpers
{
    /// <summary>
    /// Takes the payload out of trace text written by the EWS managed API.
    /// </summary>
    public static class TraceHelper
    {
        /// <summary>
        /// Gets the body of the specified trace message.
        /// </summary>
        /// <param name="traceMessage">The trace message.</param>
        /// <returns>The message body.</returns>
        public static string GetMessageBody(this string traceMessage)
        {
            if (traceMessage == null)
            {
                throw new ArgumentNullException("traceMessage");
            }

            // The body starts after the first '>'. When there is no '>', IndexOf returns -1 and
            // the whole string is kept.
            string messageBody = traceMessage.Substring(traceMessage.IndexOf('>') + 1);
            messageBody = messageBody.Trim();

            // Eight characters is the length of "\r\n\r\n" written out as escaped text, so the
            // separator is expected in that escaped form.
            const int CrLfLength = 8;

            // A body shorter than eight characters is returned trimmed but not truncated.
            if (messageBody.Length >= CrLfLength)
            {
                // There is a \r\n\r\n right before the end of the XML document.
                // This was added when the trace is saved to the file; it's not from the actual request and response.
                // So we need to trim it there.

                // Truncate \r\n\r\n
                messageBody = messageBody.Substring(0, messageBody.Length - CrLfLength);

                // There still could be there is a '\r\n' which separates the header and XML document. Trim the result.

                messageBody = messageBody.Trim();
            }

            return messageBody;
        }
    }
}
