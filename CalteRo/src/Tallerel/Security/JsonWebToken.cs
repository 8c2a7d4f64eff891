using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace Tallerel.Security
{
    /// <summary>
    /// The claims of a JSON web token (header.payload.signature, base64url). The signature is not
    /// checked: the token is only read, never trusted for access decisions here.
    /// </summary>
    public class JsonWebToken
    {
        private JsonWebToken(IDictionary<string, object> header, IDictionary<string, object> payload)
        {
            Header = header;
            Payload = payload;
        }

        public IDictionary<string, object> Header { get; }

        /// <summary>The claims by name; numbers are boxed <see cref="long"/>, texts <see cref="string"/>.</summary>
        public IDictionary<string, object> Payload { get; }

        public static bool TryParse(string token, out JsonWebToken jwt)
        {
            jwt = null;
            var segments = token?.Split('.');
            if (segments == null || segments.Length < 2)
            {
                return false;
            }

            try
            {
                jwt = new JsonWebToken(DecodeSegment(segments[0]), DecodeSegment(segments[1]));
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is JsonException)
            {
                return false;
            }
        }

        private static IDictionary<string, object> DecodeSegment(string segment)
        {
            var base64 = segment.Replace('-', '+').Replace('_', '/');
            base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
            var json = Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(json)
                ?? throw new FormatException("The token segment is not a JSON object.");
        }
    }
}
