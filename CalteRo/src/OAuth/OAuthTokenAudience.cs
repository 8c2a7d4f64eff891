/*
 * Lists OAuth token audiences; Unknown is zero, so it is the default value.
 */
namespace CalteRo.OAuth
{
    public enum OAuthTokenAudience
    {
        Unknown = 0,
        MsGraph = 1,
        ExchangeOnline = 2
    }
}
