using System;
using System.Net;

namespace Tallerel.Net
{
    /// <summary>
    /// Posts request bodies with either a bearer token or network credentials and returns the raw
    /// response, error responses included.
    /// </summary>
    public class HttpClient
    {
        /// <summary>Sent as "Authorization: Bearer ..." when set; a token that already starts with "Bearer " is sent as it is.</summary>
        public string AccessToken { get; set; }

        public ICredentials Credentials { get; set; }

        /// <summary>
        /// The response; an HTTP error status comes back as its response rather than as an
        /// exception (a SOAP fault is read from it). Without any response the WebException is thrown.
        /// </summary>
        public HttpWebResponse Post(string url, XmlHttpPostData data)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = data.ContentType;
            if (!string.IsNullOrEmpty(AccessToken))
            {
                request.Headers[HttpRequestHeader.Authorization] = AccessToken.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? AccessToken : "Bearer " + AccessToken;
            }
            else if (Credentials != null)
            {
                request.Credentials = Credentials;
            }

            var body = data.GetBytes();
            request.ContentLength = body.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                return response;
            }
        }
    }
}
