using System;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents a streaming subscription to the notifications of one or more folders.
    /// </summary>
    public abstract class StreamingSubscriptionBase
    {
        /// <summary>
        /// Gets the id of the subscription.
        /// </summary>
        public virtual string Id { get; }

        /// <summary>
        /// Gets the watermark of the subscription.
        /// </summary>
        public virtual string Watermark { get; }

        /// <summary>
        /// Gets the service the subscription was made through.
        /// </summary>
        public virtual ExchangeBaseService Service { get; }

        /// <summary>
        /// Ends the subscription.
        /// </summary>
        public virtual void Unsubscribe()
        {
            throw new NotImplementedException();
        }
    }
}
