/*
 * Event data that pairs an Exchange account with the streaming subscription info created for it;
 * both are set once, in the constructor.
 */
using System;

namespace CalteRo
{
    public class AccountSubscriptionCreatedEventArgs : EventArgs
    {
        public ExchangeAccount Account { get; private set; }
        public StreamingSubscriptionInfo SubscriptionInfo { get; private set; }

        public AccountSubscriptionCreatedEventArgs(ExchangeAccount account, StreamingSubscriptionInfo subscriptionInfo)
        {
            Account = account;
            SubscriptionInfo = subscriptionInfo;
        }
    }
}
