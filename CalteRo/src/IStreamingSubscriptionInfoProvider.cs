namespace CalteRo
{
    /// <summary>
    /// Getter for StreamingSubscriptionInfo. This abstraction allows to
    /// drop EWS specific logic out of library code and hence 
    /// simplifies testing.
    /// </summary>
    public interface IStreamingSubscriptionInfoProvider
    {
        /// <summary>
        /// Pass true to refresh grouping information before building the subscription info.
        /// </summary>
        StreamingSubscriptionInfo GetSubscriptionInfo(ExchangeAccount account, bool refreshGroupingInformation);
    }
}
