/*
 * Throttling parameters numbered explicitly from one, with Unknown fixed at zero as the default.
 */
namespace ExchangeWebServicesAbstractions
{
    public enum ThrottlingPolicyParameterName
    {
        Unknown = 0,
        EWSMaxConcurrency = 1,
        EwsMaxSubscriptions = 2,
        EWSFindCountLimit = 3,
        HangingConnectionLimit = 4,
        MaxResourcesReturned = 5
    }
}
