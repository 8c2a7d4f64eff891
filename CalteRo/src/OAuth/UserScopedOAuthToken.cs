/*
 * Wraps a raw access token together with its parsed JWT. It reads the user principal name,
 * audience and expiry from the payload, and converts the token to EWS OAuth credentials only when
 * the audience is Exchange Online.
 */
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using Tallerel.Security;
using System;

namespace CalteRo.OAuth
{
	public class UserScopedOAuthToken
	{
		private readonly string _accessToken;
		private readonly JsonWebToken _jwt;

		public string UserPrincipalName => (string)_jwt.Payload["upn"];

		public OAuthTokenAudience TokenAudience
		{
			get
			{
				var audience = (string) _jwt.Payload["aud"];
				// Only the two listed audience values are recognized; any other string maps to
				// Unknown.
				switch (audience)
				{
					case "00000002-0000-0000-c000-000000000000":
						return OAuthTokenAudience.MsGraph;

					case "https://outlook.office365.com":
						return OAuthTokenAudience.ExchangeOnline;

					default:
						return OAuthTokenAudience.Unknown;
				}
			}
		}
		public bool IsExpired
		{
			get
			{
				// exp is in seconds since the Unix epoch; adding it to the epoch gives the expiry
				// instant, which is compared with the current UTC time.
				var unixTime = (long)_jwt.Payload["exp"];
				var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				return epoch.AddSeconds(unixTime) < SystemTime.UtcNow();
			}
		}

        public UserScopedOAuthToken(string accessToken)
		{
			if (accessToken == null)
			{
				throw new ArgumentNullException(nameof(accessToken));
            }
			_accessToken = accessToken;
			// A string that does not parse as a JWT is rejected with ArgumentOutOfRangeException;
			// the raw string is kept for ToString and for the credentials.
			if (false == JsonWebToken.TryParse(accessToken, out _jwt))
			{
				throw new ArgumentOutOfRangeException(nameof(accessToken));
			}
		}


		public OAuthCredentials ToEwsOAuthCredentials() 
		{
			if (TokenAudience != OAuthTokenAudience.ExchangeOnline)
			{
				throw new InvalidOperationException("This token is not valid against Exchange Online");
			}
			return new OAuthCredentials(_accessToken);
		}

		public override string ToString()
		{
			return _accessToken;
		}
	}
}
