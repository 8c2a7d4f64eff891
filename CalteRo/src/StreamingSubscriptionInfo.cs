/*
 * Holds the subscription group name and subscription id for an account's streaming subscription.
 */
namespace CalteRo
{
    public class StreamingSubscriptionInfo
    {
        public string SubscriptionGroup { get; set; }

        public string SubscriptionId { get; set; }
    }
}
