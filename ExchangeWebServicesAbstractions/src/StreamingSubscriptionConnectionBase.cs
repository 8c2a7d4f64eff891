using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents a connection to the server over which the notifications of streaming
    /// subscriptions arrive.
    /// </summary>
    public abstract class StreamingSubscriptionConnectionBase : IDisposable
    {
        /// <summary>
        /// Occurs when notifications arrive for one of the subscriptions.
        /// </summary>
        public virtual event StreamingSubscriptionConnection.NotificationEventDelegate OnNotificationEvent
        {
            add { throw new NotImplementedException(); }
            remove { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Occurs when a subscription fails; the connection stays open for the others.
        /// </summary>
        public virtual event StreamingSubscriptionConnection.SubscriptionErrorDelegate OnSubscriptionError
        {
            add { throw new NotImplementedException(); }
            remove { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Occurs when the connection closes, at the end of its lifetime or on an error.
        /// </summary>
        public virtual event StreamingSubscriptionConnection.SubscriptionErrorDelegate OnDisconnect
        {
            add { throw new NotImplementedException(); }
            remove { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets the subscriptions served by the connection.
        /// </summary>
        public virtual IEnumerable<StreamingSubscriptionBase> CurrentSubscriptions { get; }

        /// <summary>
        /// Gets a value indicating whether the connection is open.
        /// </summary>
        public virtual bool IsOpen { get; }

        /// <summary>
        /// Adds a subscription to the connection; the connection must be closed.
        /// </summary>
        public virtual void AddSubscription(StreamingSubscriptionBase subscription)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Removes a subscription from the connection; the connection must be closed.
        /// </summary>
        public virtual void RemoveSubscription(StreamingSubscriptionBase subscription)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Opens the connection.
        /// </summary>
        public virtual void Open()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public virtual void Close()
        {
            throw new NotImplementedException();
        }

        public virtual void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
