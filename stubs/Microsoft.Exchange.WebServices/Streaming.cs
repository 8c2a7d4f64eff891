// Stand-in for the EWS Managed API: subscriptions, streaming connections and notification events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class SubscriptionBase
    {
        internal SubscriptionBase(ExchangeService service, string id, string watermark)
        {
            Service = service ?? throw new ArgumentNullException(nameof(service));
            Id = id;
            Watermark = watermark;
        }

        public string Id { get; internal set; }
        public string Watermark { get; internal set; }
        public ExchangeService Service { get; }
    }

    public sealed class StreamingSubscription : SubscriptionBase
    {
        // Reattaches to a subscription whose id was kept from an earlier run.
        public StreamingSubscription(ExchangeService service, string id) : base(service, id, null) { }

        public void Unsubscribe() => Store.StoreTrace.Call(Service, "Unsubscribe", new { SubscriptionId = Id }, () => Store.StoreStreaming.Unsubscribe(this));
    }

    public sealed class PullSubscription : SubscriptionBase
    {
        internal PullSubscription(ExchangeService service, string id, string watermark) : base(service, id, watermark) { }
    }

    public sealed class PushSubscription : SubscriptionBase
    {
        internal PushSubscription(ExchangeService service, string id, string watermark) : base(service, id, watermark) { }
    }

    public sealed class StreamingSubscriptionConnection : IDisposable
    {
        public delegate void NotificationEventDelegate(object sender, NotificationEventArgs args);

        public delegate void SubscriptionErrorDelegate(object sender, SubscriptionErrorEventArgs args);

        private readonly List<StreamingSubscription> subscriptions = new List<StreamingSubscription>();

        public StreamingSubscriptionConnection(ExchangeService service, int lifetime)
        {
            if (lifetime < 1 || lifetime > 30) throw new ArgumentOutOfRangeException(nameof(lifetime));
            Service = service ?? throw new ArgumentNullException(nameof(service));
            Lifetime = lifetime;
        }

        public event NotificationEventDelegate OnNotificationEvent;
        public event SubscriptionErrorDelegate OnSubscriptionError;
        public event SubscriptionErrorDelegate OnDisconnect;

        internal ExchangeService Service { get; }
        internal int Lifetime { get; }
        public bool IsOpen { get; internal set; }
        public bool IsDisposed { get; private set; }
        public IEnumerable<StreamingSubscription> CurrentSubscriptions => subscriptions.ToList();

        /// <summary>
        /// The list compares subscriptions by reference, so two objects with one Id can both be
        /// added, and it accepts additions while the connection is open; the EWS library keys
        /// subscriptions by Id and throws a ServiceLocalException when the connection is live.
        /// </summary>
        public void AddSubscription(StreamingSubscription subscription)
        {
            ThrowIfDisposed();
            if (subscription == null) throw new ArgumentNullException(nameof(subscription));
            if (!subscriptions.Contains(subscription)) subscriptions.Add(subscription);
        }

        /// <summary>
        /// Removal also works while the connection is open, where the library throws a
        /// ServiceLocalException.
        /// </summary>
        public void RemoveSubscription(StreamingSubscription subscription)
        {
            ThrowIfDisposed();
            subscriptions.Remove(subscription);
        }

        public void Open()
        {
            ThrowIfDisposed();
            if (subscriptions.Count == 0) throw new ServiceLocalException("You must add at least one subscription to this connection before it can be opened.");
            Store.StoreStreaming.Open(this);
        }

        public void Close()
        {
            ThrowIfDisposed();
            if (!IsOpen) throw new ServiceLocalException("The connection has already been closed.");
            IsOpen = false;
            OnDisconnect?.Invoke(this, new SubscriptionErrorEventArgs(null, null));
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            if (IsOpen) Close();
            subscriptions.Clear();
            IsDisposed = true;
        }

        internal void RaiseNotification(NotificationEventArgs args) => OnNotificationEvent?.Invoke(this, args);
        internal void RaiseSubscriptionError(SubscriptionErrorEventArgs args) => OnSubscriptionError?.Invoke(this, args);

        private void ThrowIfDisposed()
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
        }
    }

    public sealed class SubscriptionErrorEventArgs : EventArgs
    {
        // Non-public: callers build replacement arguments through reflection.
        internal SubscriptionErrorEventArgs(StreamingSubscription subscription, Exception exception)
        {
            Subscription = subscription;
            Exception = exception;
        }

        public StreamingSubscription Subscription { get; }
        public Exception Exception { get; }
    }

    public sealed class NotificationEventArgs : EventArgs
    {
        internal NotificationEventArgs(StreamingSubscription subscription, IEnumerable<NotificationEvent> events)
        {
            Subscription = subscription;
            Events = events.ToList();
        }

        public StreamingSubscription Subscription { get; }
        public IEnumerable<NotificationEvent> Events { get; }
    }

    public abstract class NotificationEvent
    {
        internal NotificationEvent(EventType eventType, DateTime timestamp)
        {
            EventType = eventType;
            TimeStamp = timestamp;
        }

        public EventType EventType { get; }
        public DateTime TimeStamp { get; }
        public FolderId ParentFolderId { get; internal set; }
        public FolderId OldParentFolderId { get; internal set; }
    }

    public sealed class ItemEvent : NotificationEvent
    {
        internal ItemEvent(EventType eventType, DateTime timestamp) : base(eventType, timestamp) { }

        public ItemId ItemId { get; internal set; }
        public ItemId OldItemId { get; internal set; }
    }

    public sealed class FolderEvent : NotificationEvent
    {
        internal FolderEvent(EventType eventType, DateTime timestamp) : base(eventType, timestamp) { }

        public FolderId FolderId { get; internal set; }
        public FolderId OldFolderId { get; internal set; }
    }
}
