/*
 * Pairs header info with a body for one HTTP request or response; both are required to be
 * non-null. It prints as raw headers, a blank line, then the body.
 */
using System;

namespace CalteRo.Ews
{
    public class HttpMessageInfo
    {
        public HttpMessageType Type { get; private set; }
        public HttpHeaderInfo Headers { get; private set; }
        public string Body { get; private set; }

        public HttpMessageInfo(HttpMessageType type, HttpHeaderInfo header, string body)
        {
            if (header == null)
            {
                throw new ArgumentNullException(nameof(header));
            }
            if (body == null)
            {
                throw new ArgumentNullException(nameof(body));
            }
            Type = type;
            Headers = header;
            Body = body;
        }

        public override string ToString()
        {
            // The two newlines recreate the blank line that separates headers from the body in
            // HTTP.
            return Headers.Raw + Environment.NewLine + Environment.NewLine + Body;
        }
    }
}
