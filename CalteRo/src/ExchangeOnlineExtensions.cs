/*
 * Sets credentials on EWS services and obtains Exchange Online OAuth tokens through ADAL. With
 * OAuth on, the credential is an app-only token acquired with the client certificate; otherwise it
 * is a NetworkCredential built from user name, password and domain. Authentication context
 * wrappers are cached in a static concurrent dictionary keyed by client id and are rebuilt when
 * the configuration differs, so calls for one client share a context and token cache. Every token
 * request blocks on the async ADAL call. Throttling errors are retried after a wait, and other
 * errors are logged and thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Threading;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Tallerel;
using CalteRo.Ews;
using CalteRo.OAuth;
using ExchangeCredentials = Microsoft.Exchange.WebServices.Data.ExchangeCredentials;

namespace CalteRo
{
    public static class ExchangeOnlineExtensions
    {
        /// <summary>
        /// Shared across threads. It holds one wrapper per client id, and that wrapper is replaced
        /// whole when the configuration changes.
        /// </summary>
        private static readonly ConcurrentDictionary<string, AuthenticationContextWrapper>
            AuthContexts = new ConcurrentDictionary<string, AuthenticationContextWrapper>();
        /// <summary>
        /// The assertion type used when RedeemAuthorizationCode exchanges the user's JWT for the
        /// EWS token.
        /// </summary>
        private const string JWT_BEARER_ASSERTION_TYPE = "urn:ietf:params:oauth:grant-type:jwt-bearer";

        public static void WithCredentials(this ExchangeBaseService service, EwsConfiguration configuration)
        {
            if (configuration.UseOAuth)
            {
                service.Credentials = GetAdalCredentials(configuration);
            }
            else
            {
                service.Credentials = new NetworkCredential(configuration.UserName, configuration.Password,
                    configuration.Domain);
            }
        }

        /// <summary>
        /// Same logic as the overload above, applied to the ExchangeServiceBase type.
        /// </summary>
        public static void WithCredentials(this ExchangeServiceBase service, EwsConfiguration configuration)
        {
            if (configuration.UseOAuth)
            {
                service.Credentials = GetAdalCredentials(configuration);
            }
            else
            {
                service.Credentials = new NetworkCredential(configuration.UserName, configuration.Password,
                    configuration.Domain);
            }
        }

        /// <summary>
        /// Sends the <see cref="OAuthAuthorizationCode"/> from the user consent step and sends it to Azure AD in exchange for an access token that is then exchanged for an EWS Token. 
        /// </summary>
        /// <param name="configuration">Your EwsConfiguration.</param>
        /// <param name="authCode">The authorization code recieved from the user after they click Allow on the Azure AD consent screen.</param>
        /// <returns>The UserScopedOAuthToken to be attached to your ExchangeBaseService / your ExchangeService.</returns>
        public static UserScopedOAuthToken RedeemAuthorizationCode(this EwsConfiguration configuration, OAuthAuthorizationCode authCode)
        {
            // Redeeming a code needs the OAuth certificate setup, so a non-OAuth configuration
            // throws before any token call.
            if (!configuration.UseOAuth)
            {
                throw new InvalidOperationException(
                    $"Authorization codes can only be redeemed when EWS is configured with OAuth");
            }

            // This also validates the configuration and may throw before any network call.
            var authContext = GetAuthContextWrapper(configuration);

                    // First step: the authorization code, reply URI and client certificate are
                    // exchanged for an Azure AD user access token for the Exchange resource.
                    // Unlike GetAdalCredentials, this has no retry, so ADAL errors propagate as
                    // they are.
                    var azureTokenResponse = new UserScopedOAuthToken(authContext.Context.AcquireTokenByAuthorizationCodeAsync(authCode.Code, authCode.ReplyUri, authContext.Certificate, ExchangeOnlineConstants.AdalResourceId).ConfigureAwait(false).GetAwaiter().GetResult().AccessToken);
                    Log.Info(EwsLogEvents.AzureAdTokenAcquired, "Azure AD User Access Token acquired.", new { upn = azureTokenResponse.UserPrincipalName });
                    // Second step: the user token is wrapped as a JWT bearer assertion carrying
                    // the user principal name, and is exchanged on behalf of that user for the EWS
                    // access token that is returned.
                    var userAssertion = new UserAssertion(azureTokenResponse.ToString(), JWT_BEARER_ASSERTION_TYPE, azureTokenResponse.UserPrincipalName);
                    var ewsTokenResponse = new UserScopedOAuthToken(authContext.Context.AcquireTokenAsync(
                            ExchangeOnlineConstants.AdalResourceId, authContext.Configuration.ClientId,
                            userAssertion).ConfigureAwait(false)
                        .GetAwaiter().GetResult().AccessToken);
                    Log.Info(EwsLogEvents.AzureAdTokenRedeemed, "Azure AD User Access Token redeemed for EWS Online Access Token acquired.", new { upn = ewsTokenResponse.UserPrincipalName });

        return ewsTokenResponse;
        }
        
        /// <summary>
        /// Throws when the certificate bytes are empty or the password, client id or tenant id is
        /// blank. The ArgumentException listing each check is logged and kept as the inner
        /// exception. A missing certificate or password gives the upload hint; otherwise the
        /// message asks for the missing fields.
        /// </summary>
        private static void ValidateConfiguration(EwsConfiguration configuration)
        {
            if (configuration.Certificate.Length == 0 || string.IsNullOrWhiteSpace(configuration.CertificatePassword) || string.IsNullOrWhiteSpace(configuration.ClientId) || string.IsNullOrWhiteSpace(configuration.TenantId))
            {
                var e = new ArgumentException($"Certificate empty: {configuration.Certificate.Length == 0}, Certificate password empty: {string.IsNullOrWhiteSpace(configuration.CertificatePassword)}, Client Id. {configuration.ClientId}, Tenant Id: {configuration.TenantId}");
                Log.Error(EwsLogEvents.CertificateInvalid, "Ews Certificate Invalid", new
                {
                    certificateSize = configuration.Certificate.Length == 0,
                    certificatePasswordEmpty = string.IsNullOrWhiteSpace(configuration.CertificatePassword),
                    clientId = configuration.ClientId,
                    tenandId = configuration.TenantId
                }, e);
                if (configuration.Certificate.Length == 0 || string.IsNullOrWhiteSpace(configuration.CertificatePassword))
                {
                    throw new Exception("Please generate a certificate and upload it to Azure AD", e);
                }

                throw new Exception("Missing one or more fields. Please complete the configuration.", e);
            }
        }

        private static AuthenticationContextWrapper GetAuthContextWrapper(EwsConfiguration configuration)
        {
            // Validation runs on every call, before the cache is consulted.
            ValidateConfiguration(configuration);
            // The cached wrapper is reused only while it still matches. Otherwise a new wrapper,
            // with a fresh token cache, replaces it.
            if (AuthContexts.TryGetValue(configuration.ClientId, out var authContextWrapper) &&
                authContextWrapper.IsSameConfiguration(configuration))
            {
                return authContextWrapper;
            }

            var newContextWrapper = new AuthenticationContextWrapper(configuration);
            // AddOrUpdate overwrites any wrapper another thread stored for this client meanwhile,
            // so the last writer wins.
            AuthContexts.AddOrUpdate(configuration.ClientId, newContextWrapper, (key, oldVal) => newContextWrapper);
            Log.Info(EwsLogEvents.AuthenticationContextWrapperAdded, "Added or updated AuthenticationContextWrapper", new { clientId = configuration.ClientId });
            return newContextWrapper;
        }

        private static ExchangeCredentials GetAdalCredentials(EwsConfiguration configuration)
        {
            var authContext = GetAuthContextWrapper(configuration);
            // Each attempt decrements the counter, and the loop continues while it stays at or
            // above zero. With every attempt throttled, this makes 11 attempts: the counter goes
            // 9, 8 … 0, -1. The final message then reports 10 - (-1) = 11.
            var attemptsRemaining = 10;
            bool isRetry;

            do
            {
                isRetry = false;
                try
                {
                    var azureTokenResponse = authContext.Context.AcquireTokenAsync(
                            ExchangeOnlineConstants.AdalResourceId, authContext.Certificate).ConfigureAwait(false)
                        .GetAwaiter().GetResult();
                    Log.Info(EwsLogEvents.EwsOnlineAccessTokenAcquired, "EWS Online Access Token acquired.", new { expiresOn = azureTokenResponse.ExpiresOn });
                    return new OAuthCredentials(azureTokenResponse.AccessToken);
                }
                catch (AdalServiceException adalEx)
                {
                    // This either returns a wait time or throws. A thrown exception leaves the
                    // loop at once, without retrying.
                    var retryFrequency = HandleAdalServiceException(adalEx);
                    if (retryFrequency != null)
                    {
                        // Blocks the calling thread for the delay, with fractions of a millisecond
                        // dropped; for example, Retry-After: 5 gives 5000 ms.
                        Thread.Sleep((int)retryFrequency.Value.TotalMilliseconds);
                        isRetry = true;
                    }
                }

                attemptsRemaining--;
            } while (isRetry && attemptsRemaining >= 0);

            throw new AdalServiceException("adal_auth_error",
                $"Unknown Authentication error while retrieving access token. Failed {10 - attemptsRemaining} attempts before aborting.");
        }

        private static TimeSpan? HandleAdalServiceException(AdalServiceException e)
        {
            // Status 429 and temporarily_unavailable are the only retriable cases, and both return
            // a wait time instead of throwing.
            if (e.StatusCode == 429 || e.ErrorCode == "temporarily_unavailable")
            {
                // Retry. 
                var retryPolicy = e.Headers?.RetryAfter;
                // Captured once, so the comparison and the subtraction use the same instant.
                var now = DateTimeOffset.UtcNow;
                // Uses the Retry-After delta when present. Otherwise it waits until the Retry-After
                // date (not at all once it has passed), and otherwise 3 seconds.
                return retryPolicy?.Delta ?? (retryPolicy?.Date == null ? TimeSpan.FromSeconds(3) : retryPolicy.Date.Value > now ? retryPolicy.Date.Value - now : TimeSpan.Zero);
            }

            // An unauthorized client is not retried. It is logged and rethrown with a hint to
            // upload the certificate, keeping the ADAL error code.
            if (e.StatusCode == 401 || e.ErrorCode == "invalid_client")
            {
                const string errorMsg = "401: Unauthorized. Please upload your Tallerel generated certificate to Azure.";
                Log.Error(EwsLogEvents.TallerelCertificateMissing, errorMsg, e);
                throw new AdalServiceException(e.ErrorCode, errorMsg);
            }

            // Status 400 is reported as an unknown client or directory id and is not retried.
            if (e.StatusCode == 400)
            {
                const string errorMsg = "400: Not found. Invalid Client id or Directory id. Azure application was not found.";
                Log.Error(EwsLogEvents.AzureApplicationNotFound, errorMsg, e);
                throw new AdalServiceException(e.ErrorCode, errorMsg);
            }

            // Any other ADAL error is logged and rethrown as it is, which ends the retry loop.
            Log.Error(EwsLogEvents.AzureAuthenticationFailed, "Error authenticating with Exchange online / Azure.", e);
            throw e;
        }
    }
}
