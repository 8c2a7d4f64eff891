using System;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Delegates every member to the wrapped StreamingSubscription. The wrapper registers itself
    /// with the service, so <see cref="AbstractExchangeServiceWrapper.GetStreamingSubscriptionById"/>
    /// finds it until it is unsubscribed.
    /// </summary>
    public class StreamingSubscriptionWrapper : StreamingSubscriptionBase
    {
        private readonly AbstractExchangeServiceWrapper _service;

        public StreamingSubscriptionWrapper(StreamingSubscription subscription, AbstractExchangeServiceWrapper service)
        {
            if (subscription == null) throw new ArgumentNullException(nameof(subscription));
            if (service == null) throw new ArgumentNullException(nameof(service));

            Subscription = subscription;
            _service = service;
            _service.RegisterStreamingSubscription(this);
        }

        /// <summary>
        /// Gets the wrapped subscription, which a connection needs to serve it.
        /// </summary>
        internal StreamingSubscription Subscription { get; }

        public override string Id => Subscription.Id;

        public override string Watermark => Subscription.Watermark;

        public override ExchangeBaseService Service => _service;

        public override void Unsubscribe()
        {
            Subscription.Unsubscribe();
            _service.UnregisterStreamingSubscription(this);
        }
    }
}
