/*
 * Numbers the EWS-layer log events consecutively from 1 in declaration order.
 */
namespace Tallerel
{
    /// <summary>
    /// Log events of the EWS layer.
    /// </summary>
    public enum EwsLogEvents
    {
        /// <summary>
        /// Only this member is numbered explicitly; each later one is one more, so
        /// UnableToParseEwsErrorResponse is 21, and inserting a member shifts every number after
        /// it.
        /// </summary>
        AddTokenToCache = 1,
        AuthenticationContextWrapperAdded,
        AzureAdTokenAcquired,
        AzureAdTokenRedeemed,
        AzureApplicationNotFound,
        AzureAuthenticationFailed,
        BindingOccurenceFailed,
        CertificateInvalid,
        CheckTokenCache,
        EwsOnlineAccessTokenAcquired,
        EwsRequestFailed1,
        ExchangeServerVersionNotFound,
        ExchangeServerVersionUnsupported,
        GetIdMappingFailed,
        GetRateLimitPolicy,
        GetTokenFromCache,
        LoggingExchangeVersion,
        NonExistantMailbox,
        SaveExchangeAppointmentIdFailed,
        TallerelCertificateMissing,
        UnableToParseEwsErrorResponse
    }
}
