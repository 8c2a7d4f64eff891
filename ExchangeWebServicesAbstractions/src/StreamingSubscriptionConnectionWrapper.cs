/*
 * Adapts a native streaming connection to the abstraction and translates subscriptions at its
 * edge. Incoming wrappers are unwrapped to the native subscription, and each native subscription
 * read back is mapped to the wrapper registered with the service under its Id. When the service
 * has none, a fresh StreamingSubscriptionWrapper is built; its constructor registers it, so later
 * reads of CurrentSubscriptions return that same instance. Events, opening, closing and disposal
 * pass straight through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Delegates every member to the wrapped StreamingSubscriptionConnection. Subscriptions are
    /// passed in and out as the wrappers the service created for them.
    /// </summary>
    public class StreamingSubscriptionConnectionWrapper : StreamingSubscriptionConnectionBase
    {
        /// <summary>
        /// The wrapped connection; subclasses attach their own handlers to it.
        /// </summary>
        protected readonly StreamingSubscriptionConnection _connection;

        private readonly AbstractExchangeServiceWrapper _service;

        public StreamingSubscriptionConnectionWrapper(StreamingSubscriptionConnection connection, AbstractExchangeServiceWrapper service)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _connection = connection;
            _service = service;
        }

        public override event StreamingSubscriptionConnection.NotificationEventDelegate OnNotificationEvent
        {
            // Handlers are attached to the native event itself, so they receive the native
            // delegate's arguments, and removing one needs the same delegate instance that was
            // added.
            add { _connection.OnNotificationEvent += value; }
            remove { _connection.OnNotificationEvent -= value; }
        }

        public override event StreamingSubscriptionConnection.SubscriptionErrorDelegate OnSubscriptionError
        {
            add { _connection.OnSubscriptionError += value; }
            remove { _connection.OnSubscriptionError -= value; }
        }

        public override event StreamingSubscriptionConnection.SubscriptionErrorDelegate OnDisconnect
        {
            add { _connection.OnDisconnect += value; }
            remove { _connection.OnDisconnect -= value; }
        }

        /// <summary>
        /// A subscription that was not made through the service gets a new wrapper.
        /// </summary>
        public override IEnumerable<StreamingSubscriptionBase> CurrentSubscriptions =>
            _connection.CurrentSubscriptions
                .Select(x => _service.GetStreamingSubscriptionById(x.Id) ?? new StreamingSubscriptionWrapper(x, _service))
                .ToList();

        public override bool IsOpen => _connection.IsOpen;

        public override void AddSubscription(StreamingSubscriptionBase subscription)
        {
            // Unwrap runs before the native call, so a null or foreign subscription is rejected
            // without touching the connection.
            _connection.AddSubscription(Unwrap(subscription));
        }

        public override void RemoveSubscription(StreamingSubscriptionBase subscription)
        {
            _connection.RemoveSubscription(Unwrap(subscription));
        }

        public override void Open()
        {
            _connection.Open();
        }

        public override void Close()
        {
            _connection.Close();
        }

        public override void Dispose()
        {
            // Disposes only the native connection. The service and any subscription wrappers
            // registered with it are left as they are, since only Unsubscribe unregisters a
            // wrapper.
            _connection.Dispose();
        }

        private static StreamingSubscription Unwrap(StreamingSubscriptionBase subscription)
        {
            if (subscription == null) throw new ArgumentNullException(nameof(subscription));

            var wrapper = subscription as StreamingSubscriptionWrapper;
            // Any StreamingSubscriptionBase that is not a StreamingSubscriptionWrapper has no
            // native subscription to hand over, so it is refused with ArgumentException.
            if (wrapper == null) throw new ArgumentException("Only subscriptions made through the service can be served by its connections.", nameof(subscription));

            return wrapper.Subscription;
        }
    }
}
