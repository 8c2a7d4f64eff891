// Stand-in Exchange store: streaming notifications. A subscription id carries the mailbox, folders
// and event types (base64 JSON), so it can be reattached in a later run; an open connection polls
// the subscribed folders and raises item events until it is closed or its lifetime ends.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;

namespace Microsoft.Exchange.WebServices.Store
{
    internal static class StoreStreaming
    {
        /// <summary>
        /// This stub finds changes by comparing snapshots every 500 milliseconds, unlike Exchange,
        /// which pushes each notification over the open stream as the change happens.
        /// </summary>
        const int pollIntervalMilliseconds = 500;

        /// <summary>
        /// What each subscription last reported: folder → item id → (version, clean global object id).
        /// </summary>
        static readonly ConcurrentDictionary<string, Dictionary<WellKnownFolderName, Dictionary<string, Tuple<string, string>>>> watermarks =
            new ConcurrentDictionary<string, Dictionary<WellKnownFolderName, Dictionary<string, Tuple<string, string>>>>();

        static readonly ConcurrentDictionary<string, bool> unsubscribed = new ConcurrentDictionary<string, bool>();

        static readonly ConcurrentDictionary<StreamingSubscriptionConnection, Poller> pollers = new ConcurrentDictionary<StreamingSubscriptionConnection, Poller>();

        sealed class SubscriptionInfo
        {
            public string Mailbox { get; set; }
            public List<WellKnownFolderName> Folders { get; set; }
            public List<EventType> EventTypes { get; set; }
            public Guid Key { get; set; }
        }

        public static StreamingSubscription Subscribe(ExchangeService service, IEnumerable<FolderId> folderIds, EventType[] eventTypes)
        {
            var folders = folderIds.ToList();
            if (folders.Count == 0) throw new ArgumentException("The collection must contain at least one folder.", nameof(folderIds));
            var mailbox = ExchangeStore.MailboxFor(service, folders[0]);
            var info = new SubscriptionInfo { Mailbox = mailbox.Address, Folders = folders.Select(ExchangeStore.FolderNameOf).Distinct().ToList(), EventTypes = eventTypes.ToList(), Key = Guid.NewGuid() };
            // The id is the subscription's own data in base64 JSON, not an opaque server id as in
            // Exchange. Any later run can therefore decode it and resume polling, though without a
            // watermark the first poll only records a snapshot.
            var id = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(info)));
            watermarks[id] = Snapshot(mailbox, info);
            return new StreamingSubscription(service, id);
        }

        public static void Unsubscribe(StreamingSubscription subscription)
        {
            ExchangeStore.Served(subscription.Service);
            if (Decode(subscription.Id) == null || !unsubscribed.TryAdd(subscription.Id, true))
                throw ExchangeStore.Error(ServiceError.ErrorSubscriptionNotFound, "The specified subscription was not found.");
            watermarks.TryRemove(subscription.Id, out _);
        }

        /// <summary>
        /// GetStreamingEvents: its response (ConnectionStatus OK) is traced before the poller
        /// raises any event, as the stream's first answer comes before its notifications.
        /// </summary>
        public static void Open(StreamingSubscriptionConnection connection)
        {
            var poller = StoreTrace.Call(connection.Service, "GetStreamingEvents", new { SubscriptionIds = connection.CurrentSubscriptions, ConnectionTimeout = connection.Lifetime }, () =>
            {
                if (pollers.TryRemove(connection, out var previous)) previous.Dispose();
                connection.IsOpen = true;
                ExchangeStore.Served(connection.Service);
                return pollers[connection] = new Poller(connection);
            }, new XElement(SimpleServiceRequestBase.Messages + "ConnectionStatus", "OK"));
            poller.Start();
        }

        static SubscriptionInfo Decode(string id)
        {
            try
            {
                return JsonConvert.DeserializeObject<SubscriptionInfo>(Encoding.UTF8.GetString(Convert.FromBase64String(id ?? string.Empty)));
            }
            catch (Exception e) when (e is FormatException || e is JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// The subscribed folders and Deleted Items, where a removed item may have moved.
        /// </summary>
        static Dictionary<WellKnownFolderName, Dictionary<string, Tuple<string, string>>> Snapshot(StoreMailbox mailbox, SubscriptionInfo info)
            => info.Folders.Concat(new[] { WellKnownFolderName.DeletedItems }).Distinct().ToDictionary(f => f,
                f => mailbox.Entries(f).ToDictionary(e => e.Id, e => Tuple.Create(e.Version, e.Item?.CleanGlobalObjectId?.ToUpperInvariant())));

        /// <summary>
        /// Created, Modified and Deleted events of the subscribed folders; an item that left one
        /// moved (Moved, with its old id) where a new file has its name, content or clean global
        /// object id.
        /// </summary>
        static IEnumerable<ItemEvent> Diff(StoreMailbox mailbox, SubscriptionInfo info,
            Dictionary<WellKnownFolderName, Dictionary<string, Tuple<string, string>>> before,
            Dictionary<WellKnownFolderName, Dictionary<string, Tuple<string, string>>> after)
        {
            // This stub raises only item Created, Modified, Deleted and Moved events and infers
            // moves by matching the id, version or global object id. Exchange also raises NewMail,
            // Copied and folder events and reports moves itself.
            var now = DateTime.UtcNow;
            var events = new List<ItemEvent>();
            var movedTo = new HashSet<Tuple<WellKnownFolderName, string>>();
            foreach (var folder in info.Folders)
            {
                var old = before.TryGetValue(folder, out var o) ? o : new Dictionary<string, Tuple<string, string>>();
                foreach (var removed in old.Where(p => !after[folder].ContainsKey(p.Key)))
                {
                    var target = after.Where(f => f.Key != folder).SelectMany(f => f.Value.Where(p => !(before.TryGetValue(f.Key, out var b) && b.ContainsKey(p.Key)))
                            .Where(p => p.Key == removed.Key || p.Value.Item1 == removed.Value.Item1 || (removed.Value.Item2 != null && p.Value.Item2 == removed.Value.Item2)).Select(p => Tuple.Create(f.Key, p.Key)))
                        .FirstOrDefault();
                    if (target == null)
                    {
                        events.Add(new ItemEvent(EventType.Deleted, now) { ItemId = new ItemId(removed.Key), ParentFolderId = mailbox.FolderId(folder) });
                        continue;
                    }
                    movedTo.Add(target);
                    events.Add(new ItemEvent(EventType.Moved, now)
                    {
                        ItemId = new ItemId(target.Item2),
                        OldItemId = new ItemId(removed.Key),
                        ParentFolderId = mailbox.FolderId(target.Item1),
                        OldParentFolderId = mailbox.FolderId(folder)
                    });
                }
                foreach (var present in after[folder])
                {
                    if (!old.TryGetValue(present.Key, out var previous))
                    {
                        if (!movedTo.Contains(Tuple.Create(folder, present.Key)))
                            events.Add(new ItemEvent(EventType.Created, now) { ItemId = new ItemId(present.Key), ParentFolderId = mailbox.FolderId(folder) });
                    }
                    else if (previous.Item1 != present.Value.Item1)
                        events.Add(new ItemEvent(EventType.Modified, now) { ItemId = new ItemId(present.Key), ParentFolderId = mailbox.FolderId(folder) });
                }
            }
            return events.Where(e => info.EventTypes.Count == 0 || info.EventTypes.Contains(e.EventType));
        }

        sealed class Poller : IDisposable
        {
            readonly StreamingSubscriptionConnection connection;
            readonly DateTime closesAt;
            readonly Timer timer;
            int busy;

            public Poller(StreamingSubscriptionConnection connection)
            {
                this.connection = connection;
                closesAt = DateTime.UtcNow.AddMinutes(connection.Lifetime);
                timer = new Timer(_ => Poll());
            }

            public void Start() => timer.Change(0, pollIntervalMilliseconds);

            void Poll()
            {
                if (Interlocked.Exchange(ref busy, 1) == 1) return;
                try
                {
                    if (!connection.IsOpen || connection.IsDisposed)
                    {
                        Dispose();
                        return;
                    }
                    foreach (var subscription in connection.CurrentSubscriptions)
                    {
                        try
                        {
                            Poll(subscription);
                        }
                        catch (Exception e) when (!(e is ObjectDisposedException))
                        {
                            // A folder that vanished mid-poll or a failing event handler: the next poll goes on.
                        }
                    }
                    if (DateTime.UtcNow >= closesAt && connection.IsOpen)
                    {
                        Dispose();
                        connection.Close();
                    }
                }
                catch (Exception e) when (e is ObjectDisposedException || e is ServiceLocalException)
                {
                    // Disposed or closed by its owner meanwhile.
                    Dispose();
                }
                finally
                {
                    Interlocked.Exchange(ref busy, 0);
                }
            }

            void Poll(StreamingSubscription subscription)
            {
                var info = unsubscribed.ContainsKey(subscription.Id) ? null : Decode(subscription.Id);
                var mailbox = info == null ? null : ExchangeStore.FindMailbox(info.Mailbox);
                if (mailbox == null)
                {
                    connection.RemoveSubscription(subscription);
                    connection.RaiseSubscriptionError(new SubscriptionErrorEventArgs(subscription, info == null
                        ? ExchangeStore.Error(ServiceError.ErrorSubscriptionNotFound, "The specified subscription was not found.")
                        : ExchangeStore.Error(ServiceError.ErrorNonExistentMailbox, "The SMTP address has no mailbox associated with it: " + info.Mailbox)));
                    return;
                }
                var after = Snapshot(mailbox, info);
                if (!watermarks.TryGetValue(subscription.Id, out var before))
                {
                    watermarks[subscription.Id] = after;
                    return;
                }
                var events = Diff(mailbox, info, before, after).ToList();
                watermarks[subscription.Id] = after;
                if (events.Count > 0) connection.RaiseNotification(new NotificationEventArgs(subscription, events.Cast<NotificationEvent>()));
            }

            public void Dispose()
            {
                timer.Dispose();
                ((ICollection<KeyValuePair<StreamingSubscriptionConnection, Poller>>)pollers).Remove(new KeyValuePair<StreamingSubscriptionConnection, Poller>(connection, this));
            }
        }
    }
}
