/*
 * Keeps raw HTTP header text and parses it into a name/value collection the first time Headers is
 * read; later reads reuse that result.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using Tallerel;
using Tallerel.IO;

namespace CalteRo.Ews
{
    public class HttpHeaderInfo
    {
        private readonly string _raw;
        private readonly Lazy<NameValueCollection> _headers;

        /// <summary>
        /// Holds the exception from a failed parse; the collection returned in that case keeps the
        /// headers added before the failure.
        /// </summary>
        private Exception _parseException;

        public string Raw => _raw;

        public NameValueCollection Headers => _headers.Value;

        public HttpHeaderInfo(string raw)
        {
            _raw = raw ?? throw new ArgumentNullException(nameof(raw));

            // Lazy delays the parse until Headers is first read and, in its default thread-safe
            // mode, runs it only once.
            _headers = new Lazy<NameValueCollection>(() => Parse());
        }

        private NameValueCollection Parse()
        {
            var headers = new NameValueCollection();
            try
            {
                using (var headerReader = new StringReader(_raw))
                {
                    var requestLines = headerReader.ReadAllLines();
                    foreach (var line in requestLines)
                    {
                        var delimiter = line.IndexOf(':');
                        // Lines with no colon, or with a colon in the first position, are skipped;
                        // the status line 'HTTP/1.1 200 OK' is one of these.
                        if (delimiter <= 0)
                        {
                            continue;
                        }

                        var name = line.Substring(0, delimiter);
                        // Only the first colon splits the line, so 'Host: a:80' gives name 'Host'
                        // and value 'a:80'; a repeated name adds a value rather than replacing it.
                        var value = line.Substring(delimiter + 1).TrimStart();
                        headers.Add(name, value);
                    }
                }
            }
            catch (Exception ex)
            {
                _parseException = ex;
            }
            return headers;
        }
    }
}
