// Stand-in for Nancy's Response, Nancy.Responses.StreamResponse and MimeTypes.
using System;
using System.IO;

namespace Nancy
{
    public class Response
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string ContentType { get; set; }
        public Action<Stream> Contents { get; set; } = _ => { };
    }

    public static class MimeTypes
    {
        public static string GetMimeType(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".txt":
                case ".log":
                    return "text/plain";
                case ".json":
                    return "application/json";
                case ".htm":
                case ".html":
                    return "text/html";
                case ".xml":
                    return "application/xml";
                default:
                    return "application/octet-stream";
            }
        }
    }
}

namespace Nancy.Responses
{
    /// <summary>
    /// Copies the stream to the response and disposes it.
    /// </summary>
    public class StreamResponse : Response
    {
        public StreamResponse(Func<Stream> source, string contentType)
        {
            ContentType = contentType;
            Contents = output =>
            {
                using (var stream = source())
                {
                    stream.CopyTo(output);
                }
            };
        }
    }
}

namespace Nancy.Extensions
{
    /// <summary>
    /// Nancy's extension methods; none of them is called, only the namespace is imported.
    /// </summary>
    public static class StringExtensions
    {
    }
}
