using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;

namespace Tallerel.Net.Testing
{
    /// <summary>
    /// An <see cref="HttpWebResponse"/> with a given status and body that no request produced, for
    /// feeding recorded responses into code that reads web responses.
    /// </summary>
    public class TestableHttpWebResponse : HttpWebResponse
    {
        private HttpStatusCode _statusCode;
        private byte[] _body;
        private WebHeaderCollection _headers;

        /// <summary>
        /// Never called: HttpWebResponse has no usable constructor outside System.dll, so instances
        /// are made uninitialised and set up by <see cref="CreateResponse"/>.
        /// </summary>
        private TestableHttpWebResponse()
            : base(null, default(StreamingContext))
        {
        }

        public static HttpWebResponse CreateResponse(HttpStatusCode statusCode, string body)
        {
            var response = (TestableHttpWebResponse)FormatterServices.GetUninitializedObject(typeof(TestableHttpWebResponse));
            response._statusCode = statusCode;
            response._body = Encoding.UTF8.GetBytes(body ?? string.Empty);
            response._headers = new WebHeaderCollection { [HttpResponseHeader.ContentType] = "text/xml; charset=utf-8" };
            return response;
        }

        public override HttpStatusCode StatusCode => _statusCode;

        public override string StatusDescription => _statusCode.ToString();

        public override WebHeaderCollection Headers => _headers;

        public override string ContentType => _headers[HttpResponseHeader.ContentType];

        public override long ContentLength => _body.Length;

        public override Uri ResponseUri => new Uri("http://localhost/");

        public override Stream GetResponseStream()
        {
            return new MemoryStream(_body, false);
        }

        public override void Close()
        {
        }
    }
}
