/*
 * Immutable pair of an OAuth authorization code and its reply URI, both required to be non-null.
 */
using System;
namespace CalteRo.OAuth
{
    public class OAuthAuthorizationCode
    {
        public string Code { get; }
        public Uri ReplyUri { get; }

        public OAuthAuthorizationCode(string code, Uri replyUri)
        {
            if (code == null)
            {
                throw new ArgumentNullException(nameof(code));
            }
            if (replyUri == null)
            {
                throw new ArgumentNullException(nameof(replyUri));
            }
            Code = code;
            ReplyUri = replyUri;
        }
    }
}
