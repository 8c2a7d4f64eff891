/*
 * Keeps a set of accounts whose calendar folders are subscribed to streaming notifications and
 * served by one shared connection. Accounts join through Partition or AddUser, but nothing is
 * subscribed until Subscribe runs. Subscribe creates a service from the factory, subscribes each
 * account through TrySubscribe and opens a connection that impersonates the first account. After
 * that, adding or removing an account closes the connection, changes its subscriptions and reopens
 * it through ReopenWith. Notifications are matched back to accounts by subscription id and raised
 * as events, and a failed reopen after a disconnect schedules a full Subscribe one minute later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions.Helpers;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    /// <summary>
    /// The accounts that share one autodiscover grouping: their calendars are subscribed for
    /// streaming notifications and served by one streaming connection, anchored at the first
    /// account, which reopens when the server closes it.
    /// </summary>
    public class StreamingSubscriptionGroup : IDisposable
    {
        /// <summary>
        /// The group of accounts with no grouping information.
        /// </summary>
        public const string CatchAllGroupName = "CatchAll";

        /// <summary>
        /// Minutes a streaming connection stays open before the server closes it and it is
        /// reopened.
        /// </summary>
        private const int ConnectionLifetimeInMinutes = 30;

        /// <summary>
        /// The one-shot timer set by HandleDisconnect waits this long before it calls Resubscribe.
        /// </summary>
        private static readonly TimeSpan ResubscribeDelay = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Called once per Subscribe, so every rebuild works on a fresh service.
        /// </summary>
        private readonly Func<ExchangeBaseService> _serviceFactory;
        /// <summary>
        /// TrySubscribe compares the stored subscription id from here with the held subscription's
        /// id to decide whether that subscription is reused.
        /// </summary>
        private readonly IStreamingSubscriptionInfoProvider _subscriptionInfoProvider;
        private readonly ILogger _logger = DefaultEwsLogger.Instance;
        /// <summary>
        /// Guards the account list, the subscription map and the connection. Subscribe and
        /// unsubscribe calls to the server run outside it.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Accounts in the order they joined, each with its subscription once created.
        /// </summary>
        private readonly List<ExchangeAccount> _accounts = new List<ExchangeAccount>();
        /// <summary>
        /// An account with no entry has either not been subscribed yet or has lost its
        /// subscription. FindAccount searches the values by id to route notifications.
        /// </summary>
        private readonly Dictionary<ExchangeAccount, StreamingSubscriptionBase> _subscriptions = new Dictionary<ExchangeAccount, StreamingSubscriptionBase>();

        /// <summary>
        /// Replaced at each Subscribe. TrySubscribe impersonates each account on it in turn, and
        /// the connection is created from it.
        /// </summary>
        private ExchangeBaseService _service;
        /// <summary>
        /// Null before the first Subscribe that has accounts and after CloseConnection. Its
        /// handlers are attached in Subscribe and detached in CloseConnection.
        /// </summary>
        private StreamingSubscriptionConnectionBase _connection;
        /// <summary>
        /// A replacement timer disposes the previous one first, so at most one resubscribe is
        /// pending.
        /// </summary>
        private Timer _resubscribeTimer;
        /// <summary>
        /// Set by Subscribe and never cleared. From then on, AddUser subscribes new accounts at
        /// once.
        /// </summary>
        private bool _isSubscribed;
        private bool _isDisposed;

        /// <summary>
        /// None of the four events is raised while this group holds _syncRoot, so handlers can call
        /// back into the group.
        /// </summary>
        public event EventHandler<CalendarItemsChangedEventArgs> CalendarItemsChanged;
        public event EventHandler<CalendarItemIdChangedEventArgs> CalendarItemIdChanged;
        public event EventHandler<AccountSubscriptionCreatedEventArgs> AccountSubscriptionCreated;
        public event EventHandler<AccountSubscriptionFailedEventArgs> AccountSubscriptionFailed;

        public StreamingSubscriptionGroup(Func<ExchangeBaseService> serviceFactory, IStreamingSubscriptionInfoProvider subscriptionInfoProvider)
        {
            if (serviceFactory == null) throw new ArgumentNullException(nameof(serviceFactory));
            if (subscriptionInfoProvider == null) throw new ArgumentNullException(nameof(subscriptionInfoProvider));

            _serviceFactory = serviceFactory;
            _subscriptionInfoProvider = subscriptionInfoProvider;
            // Partition overwrites this name with the account's grouping.
            GroupId = CatchAllGroupName;
        }

        /// <summary>
        /// Appears in log messages and in the info reported through AccountSubscriptionCreated.
        /// </summary>
        public string GroupId { get; set; }

        public IEnumerable<ExchangeAccount> Accounts
        {
            get
            {
                lock (_syncRoot)
                {
                    // Returns a copy, so callers can enumerate it while accounts join or leave.
                    return _accounts.ToList();
                }
            }
        }

        public bool IsEmpty
        {
            get
            {
                lock (_syncRoot)
                {
                    return _accounts.Count == 0;
                }
            }
        }

        public bool IsDisposed => _isDisposed;

        /// <summary>
        /// Offline without an open connection; otherwise by how many of the accounts have a
        /// subscription on it.
        /// </summary>
        public StreamingSubscriptionConnectionStatus ConnectionStatus
        {
            get
            {
                lock (_syncRoot)
                {
                    // A disposed group, a group not yet subscribed and a closed connection all
                    // count as Offline.
                    if (_isDisposed || _connection == null || !_connection.IsOpen)
                    {
                        return StreamingSubscriptionConnectionStatus.Offline;
                    }

                    if (_subscriptions.Count == 0)
                    {
                        return StreamingSubscriptionConnectionStatus.NotConnected;
                    }

                    // For example, three accounts with two held subscriptions give
                    // PartiallyConnected, and three of three give Connected.
                    return _subscriptions.Count < _accounts.Count ? StreamingSubscriptionConnectionStatus.PartiallyConnected : StreamingSubscriptionConnectionStatus.Connected;
                }
            }
        }

        /// <summary>
        /// One group per grouping information of the accounts; accounts without one go to the
        /// catch-all group.
        /// </summary>
        public static IEnumerable<StreamingSubscriptionGroup> Partition(IEnumerable<ExchangeAccount> accounts, Func<ExchangeBaseService> serviceFactory, IStreamingSubscriptionInfoProvider subscriptionInfoProvider)
        {
            if (accounts == null) throw new ArgumentNullException(nameof(accounts));

            var groups = new Dictionary<string, StreamingSubscriptionGroup>();
            foreach (var account in accounts)
            {
                // Accounts with no info, or with info but no group name, go to the "CatchAll"
                // group.
                var groupId = subscriptionInfoProvider.GetSubscriptionInfo(account, false)?.SubscriptionGroup ?? CatchAllGroupName;
                if (!groups.TryGetValue(groupId, out var group))
                {
                    group = new StreamingSubscriptionGroup(serviceFactory, subscriptionInfoProvider) { GroupId = groupId };
                    groups[groupId] = group;
                }

                // New groups are not subscribed yet, so AddUser only records the account, and
                // repeated accounts are skipped. The caller must call Subscribe on each returned
                // group.
                group.AddUser(account);
            }

            return groups.Values;
        }

        public bool Contains(ExchangeAccount account)
        {
            lock (_syncRoot)
            {
                // Uses ExchangeAccount's own equality, as do AddUser and RemoveUser.
                return _accounts.Contains(account);
            }
        }

        /// <summary>
        /// False when the account is already in the group. Once the group has subscribed, the
        /// account is subscribed at once and added to the open connection.
        /// </summary>
        public bool AddUser(ExchangeAccount account)
        {
            if (account == null) throw new ArgumentNullException(nameof(account));

            lock (_syncRoot)
            {
                if (_isDisposed || _accounts.Contains(account))
                {
                    return false;
                }

                _accounts.Add(account);
                // Before the first Subscribe, the account is only recorded; Subscribe will
                // subscribe it with the others.
                if (!_isSubscribed)
                {
                    return true;
                }
            }

            // The server call runs outside the lock. On failure, Fail has already removed the
            // account and raised AccountSubscriptionFailed.
            if (TrySubscribe(account, out var subscription))
            {
                lock (_syncRoot)
                {
                    if (_connection != null)
                    {
                        // A connection already exists, so it is closed, given the new subscription
                        // and reopened.
                        ReopenWith(() => _connection.AddSubscription(subscription));
                        return true;
                    }
                }

                // No connection exists yet, for example when an earlier Subscribe found no
                // accounts. A full Subscribe builds one, and the new subscription is reused if the
                // provider reports its id.
                Subscribe();
            }

            // True still means the account was accepted, even when its subscription then failed.
            return true;
        }

        public void RemoveUser(ExchangeAccount account)
        {
            StreamingSubscriptionBase subscription;
            lock (_syncRoot)
            {
                // Removing an unknown account does nothing. An account never subscribed has
                // nothing to detach.
                _accounts.Remove(account);
                if (!_subscriptions.TryGetValue(account, out subscription))
                {
                    return;
                }

                _subscriptions.Remove(account);
                if (_connection != null)
                {
                    // The subscription is detached from the connection under the lock, and the
                    // connection reopens only if subscriptions remain.
                    ReopenWith(() => _connection.RemoveSubscription(subscription));
                }
            }

            // Unsubscribing on the server happens outside the lock, and failures are only logged.
            Unsubscribe(subscription);
        }

        /// <summary>
        /// Subscribes every account, each under its stored subscription id when this group still
        /// holds that subscription, and opens a new connection for them. Accounts whose
        /// subscription fails leave the group and are reported through AccountSubscriptionFailed.
        /// </summary>
        public void Subscribe()
        {
            List<ExchangeAccount> accounts;
            lock (_syncRoot)
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException(nameof(StreamingSubscriptionGroup));
                }

                // The old connection is closed and its handlers detached first, so it cannot raise
                // events while the group is rebuilt.
                CloseConnection();
                _isSubscribed = true;
                _service = _serviceFactory();
                // Asks Exchange for server affinity on this service's requests. This works
                // together with the anchor mailbox that is set for each subscription and for the
                // connection.
                _service.HttpHeaders["X-PreferServerAffinity"] = "true";
                // A snapshot lets the accounts be subscribed outside the lock.
                accounts = _accounts.ToList();
            }

            foreach (var account in accounts)
            {
                // The result is ignored because a failing account has already been removed by
                // Fail.
                TrySubscribe(account, out _);
            }

            lock (_syncRoot)
            {
                // Every account may have failed, and then no connection is created.
                if (_isDisposed || _accounts.Count == 0)
                {
                    return;
                }

                // The anchor is the first account still present after failures. TrySubscribe
                // anchored each subscription on the first account at its own call.
                var anchor = _accounts[0];
                _service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, GetSmtpAddress(anchor));
                _service.SetAnchorMailbox(GetSmtpAddress(anchor));
                _connection = _service.CreateStreamingSubscriptionConnection(ConnectionLifetimeInMinutes);
                _connection.OnNotificationEvent += HandleNotificationEvent;
                _connection.OnSubscriptionError += HandleSubscriptionError;
                _connection.OnDisconnect += HandleDisconnect;
                // Holds both reused and newly created subscriptions for the surviving accounts.
                foreach (var subscription in _subscriptions.Values)
                {
                    _connection.AddSubscription(subscription);
                }

                // A connection is opened only when it has at least one subscription; otherwise it
                // stays closed and ConnectionStatus reports Offline.
                if (_subscriptions.Count > 0)
                {
                    _connection.Open();
                }
            }
        }

        public void Dispose()
        {
            List<StreamingSubscriptionBase> subscriptions;
            lock (_syncRoot)
            {
                if (_isDisposed)
                {
                    return;
                }

                // Set first, so that HandleDisconnect, AddUser and Resubscribe see the disposed
                // state.
                _isDisposed = true;
                _resubscribeTimer?.Dispose();
                CloseConnection();
                subscriptions = _subscriptions.Values.ToList();
                _subscriptions.Clear();
            }

            // Server unsubscribes run outside the lock, one at a time, with failures logged.
            subscriptions.ForEach(Unsubscribe);
        }

        /// <summary>
        /// Reuses the group's subscription when its id is the stored one; otherwise subscribes the
        /// account's calendar anew and reports the new id.
        /// </summary>
        private bool TrySubscribe(ExchangeAccount account, out StreamingSubscriptionBase subscription)
        {
            ExchangeBaseService service;
            string anchorAddress;
            lock (_syncRoot)
            {
                service = _service;
                // The first account anchors every subscription. If the list has emptied meanwhile,
                // the account anchors itself.
                anchorAddress = GetSmtpAddress(_accounts.Count > 0 ? _accounts[0] : account);
                _subscriptions.TryGetValue(account, out subscription);
            }

            try
            {
                // The held subscription is reused only when the provider still reports its id;
                // otherwise a new subscription replaces it in the map.
                if (subscription != null && _subscriptionInfoProvider.GetSubscriptionInfo(account, false)?.SubscriptionId == subscription.Id)
                {
                    return true;
                }

                var smtpAddress = GetSmtpAddress(account);
                // Impersonation applies only inside this scope, so each account subscribes as
                // itself on the shared service.
                using (service.Impersonate(smtpAddress))
                {
                    service.SetAnchorMailbox(anchorAddress);
                    // Moved and Copied events carry the old item id, which HandleNotificationEvent
                    // turns into CalendarItemIdChanged.
                    subscription = service.SubscribeToStreamingNotifications(
                        new[] { new FolderId(WellKnownFolderName.Calendar, new Mailbox(smtpAddress)) },
                        EventType.Created, EventType.Modified, EventType.Deleted, EventType.Moved, EventType.Copied);
                }

                lock (_syncRoot)
                {
                    _subscriptions[account] = subscription;
                }

                _logger.Debug(this, account.FormatLogMessage("Subscribed to streaming notifications in group '" + GroupId + "' with subscription id " + subscription.Id));
                // The reported group and id are what the reuse check compares against when the
                // provider returns them.
                AccountSubscriptionCreated?.Invoke(this, new AccountSubscriptionCreatedEventArgs(account, new StreamingSubscriptionInfo { SubscriptionGroup = GroupId, SubscriptionId = subscription.Id }));
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(this, account.FormatLogMessage("Subscription to streaming notifications failed in group '" + GroupId + "'"), e);
                subscription = null;
                // Any exception from the provider or the server drops the account from the group.
                Fail(account, e);
                return false;
            }
        }

        /// <summary>
        /// The account leaves the group before the failure is reported, so handlers see the group
        /// without it.
        /// </summary>
        private void Fail(ExchangeAccount account, Exception error)
        {
            lock (_syncRoot)
            {
                _accounts.Remove(account);
                _subscriptions.Remove(account);
            }

            AccountSubscriptionFailed?.Invoke(this, new AccountSubscriptionFailedEventArgs(account, error));
        }

        private void HandleNotificationEvent(object sender, NotificationEventArgs args)
        {
            // Notifications for subscriptions this group no longer holds are ignored.
            var account = FindAccount(args.Subscription?.Id);
            if (account == null)
            {
                return;
            }

            foreach (var itemEvent in args.Events.OfType<ItemEvent>())
            {
                // Each moved or copied item with a known old id is reported, so listeners can
                // remap the old id to the new one.
                if ((itemEvent.EventType == EventType.Moved || itemEvent.EventType == EventType.Copied) && itemEvent.OldItemId != null)
                {
                    CalendarItemIdChanged?.Invoke(this, new CalendarItemIdChangedEventArgs { OldItemId = itemEvent.OldItemId, ItemId = itemEvent.ItemId });
                }
            }

            // Raised once per notification batch, whatever it holds. A batch with three modified
            // items gives one event for the account.
            CalendarItemsChanged?.Invoke(this, new CalendarItemsChangedEventArgs { Account = account });
        }

        private void HandleSubscriptionError(object sender, SubscriptionErrorEventArgs args)
        {
            var account = FindAccount(args.Subscription?.Id);
            if (account == null)
            {
                return;
            }

            lock (_syncRoot)
            {
                // The subscription may already be gone, for example after RemoveUser.
                if (_subscriptions.TryGetValue(account, out var subscription))
                {
                    _subscriptions.Remove(account);
                    if (_connection != null)
                    {
                        ReopenWith(() => _connection.RemoveSubscription(subscription));
                    }
                }
            }

            // A substitute exception is supplied, so failure handlers always receive one.
            Fail(account, args.Exception ?? new ServiceLocalException("The streaming subscription failed without an error."));
        }

        /// <summary>
        /// The server closes the connection when its lifetime ends or on an error; it is reopened,
        /// and when that fails every account is subscribed again after a delay.
        /// </summary>
        private void HandleDisconnect(object sender, SubscriptionErrorEventArgs args)
        {
            lock (_syncRoot)
            {
                // A disposed group, or a connection already dropped, is not reopened.
                if (_isDisposed || _connection == null)
                {
                    return;
                }

                if (args.Exception != null)
                {
                    _logger.Error(this, "Streaming connection of group '" + GroupId + "' was disconnected", args.Exception);
                }

                // With no subscriptions left, the connection stays closed.
                if (_subscriptions.Count == 0)
                {
                    return;
                }

                try
                {
                    // Reopens the same connection with the subscriptions it already holds.
                    _connection.Open();
                    return;
                }
                catch (Exception e)
                {
                    _logger.Error(this, "Reopening the streaming connection of group '" + GroupId + "' failed. Subscribing again in " + ResubscribeDelay, e);
                }

                _resubscribeTimer?.Dispose();
                // The Timeout.InfiniteTimeSpan period makes the timer fire once, one minute from
                // now.
                _resubscribeTimer = new Timer(_ => Resubscribe(), null, ResubscribeDelay, Timeout.InfiniteTimeSpan);
            }
        }

        private void Resubscribe()
        {
            try
            {
                // Runs on a timer thread, so Subscribe's exceptions are logged instead of being
                // thrown.
                if (!_isDisposed)
                {
                    Subscribe();
                }
            }
            catch (Exception e)
            {
                _logger.Error(this, "Subscribing group '" + GroupId + "' again failed", e);
            }
        }

        /// <summary>
        /// Subscriptions can only change on a closed connection, so an open one is closed for the
        /// change; it is opened whenever subscriptions remain.
        /// </summary>
        private void ReopenWith(Action change)
        {
            // Callers hold _syncRoot and have checked that _connection is not null.
            if (_connection.IsOpen)
            {
                _connection.Close();
            }

            change();
            // The count is read after the change, so removing the last subscription leaves the
            // connection closed.
            if (_subscriptions.Count > 0)
            {
                _connection.Open();
            }
        }

        private void CloseConnection()
        {
            if (_connection == null)
            {
                return;
            }

            // Handlers are detached before closing, so events raised while closing no longer reach
            // this group.
            _connection.OnNotificationEvent -= HandleNotificationEvent;
            _connection.OnSubscriptionError -= HandleSubscriptionError;
            _connection.OnDisconnect -= HandleDisconnect;
            try
            {
                if (_connection.IsOpen)
                {
                    _connection.Close();
                }
                _connection.Dispose();
            }
            catch (Exception e)
            {
                _logger.Error(this, "Closing the streaming connection of group '" + GroupId + "' failed", e);
            }

            // The connection is dropped even when closing or disposing it failed.
            _connection = null;
        }

        private void Unsubscribe(StreamingSubscriptionBase subscription)
        {
            try
            {
                subscription.Unsubscribe();
            }
            catch (Exception e)
            {
                _logger.Error(this, "Unsubscribing " + subscription.Id + " failed", e);
            }
        }

        private ExchangeAccount FindAccount(string subscriptionId)
        {
            lock (_syncRoot)
            {
                // Returns null when no held subscription has the id.
                return _subscriptions.Where(x => x.Value.Id == subscriptionId).Select(x => x.Key).FirstOrDefault();
            }
        }

        private static string GetSmtpAddress(ExchangeAccount account)
        {
            // A resolved account is addressed by its primary SMTP address, and an unresolved one
            // by the address it was given.
            return account.IsResolved ? account.PrimarySmtpAddress : account.SmtpAddress;
        }
    }
}
