/*
 * Looks up a streaming subscription object by its string identifier.
 */
namespace ExchangeWebServicesAbstractions
{
    public interface IExchangeServiceWrapper
    {
        StreamingSubscriptionBase GetStreamingSubscriptionById(string subscriptionId);
    }
}
