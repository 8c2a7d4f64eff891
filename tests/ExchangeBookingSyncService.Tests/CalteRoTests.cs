using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using CalteRo;
using ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions.Helpers;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace ExchangeBookingSyncService.Tests
{
    public class CalteRoTests
    {
        private static string Interpret(Exception error)
        {
            var interpret = typeof(CalendarMonitorErrorQueue).GetMethod("Interpret", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(Exception) }, null);
            return interpret.Invoke(null, new object[] { error }).ToString();
        }

        [Fact]
        public void Interpret_ClassifiesErrorsByCause()
        {
            Assert.Equal("NonExistingMailbox", Interpret(new MailboxNotFoundException("a@b.c")));
            Assert.Equal("NonExistingMailbox", Interpret(ServiceError.ErrorNonExistentMailbox.WrapAsServiceResponseException()));
            Assert.Equal("InsufficientPermissions", Interpret(ServiceError.ErrorImpersonateUserDenied.WrapAsServiceResponseException()));
            Assert.Equal("MailboxConfiguration", Interpret(ServiceError.ErrorMailReceiveQuotaExceeded.WrapAsServiceResponseException()));
            Assert.Equal("Throttling", Interpret(new AggregateException(ServiceError.ErrorServerBusy.WrapAsServiceResponseException())));
            Assert.Equal("Transient", Interpret(ServiceError.ErrorMailboxStoreUnavailable.WrapAsServiceResponseException()));
            Assert.Equal("Transient", Interpret(new ServiceRequestException("connection reset")));
            Assert.Equal("ApplicationError", Interpret(new NullReferenceException()));
            Assert.Equal("General", Interpret(ServiceError.ErrorItemNotFound.WrapAsServiceResponseException()));
        }

        [Fact]
        public void ErrorQueue_RetriesByCause_AndReadyMonitorsAtOnce()
        {
            var now = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc);
            var clock = Tallerel.SystemTime.UtcNow;
            Tallerel.SystemTime.UtcNow = () => now;
            try
            {
                using (var queue = new CalendarMonitorErrorQueue(new CalendarMonitorInitializationQueue()))
                {
                    var monitor = (CalendarMonitor)FormatterServices.GetUninitializedObject(typeof(CalendarMonitor));
                    Func<Exception, TimeSpan> delay = e => queue.PrepareErrorQueueEntry(monitor, e).EligableForRetryAt - now;

                    Assert.Equal(TimeSpan.FromMinutes(2), delay(new ServiceRequestException()));
                    Assert.Equal(TimeSpan.FromMinutes(30), delay(ServiceError.ErrorServerBusy.WrapAsServiceResponseException()));
                    Assert.Equal(TimeSpan.FromHours(1), delay(ServiceError.ErrorAccessDenied.WrapAsServiceResponseException()));
                    Assert.Equal(TimeSpan.FromHours(8), delay(ServiceError.ErrorMailReceiveQuotaExceeded.WrapAsServiceResponseException()));
                    Assert.Equal(TimeSpan.FromHours(12), delay(new MailboxNotFoundException("a@b.c")));
                    Assert.Equal(TimeSpan.FromMinutes(5), delay(new Exception()));

                    monitor._isReady = true;
                    Assert.Equal(TimeSpan.Zero, delay(new Exception()));
                    Assert.Equal(TimeSpan.FromMinutes(2), delay(new IOException()));
                }
            }
            finally
            {
                Tallerel.SystemTime.UtcNow = clock;
            }
        }

        private class ScriptedExecutor : ExchangeServiceRequestExecutor
        {
            public ScriptedExecutor(EnhancedExchangeServiceWrapper service) : base(service, service, NullLogger.Instance)
            {
            }

            protected override TimeSpan GetRetryBackoffDuration(int retryNumber) => TimeSpan.Zero;
        }

        private static EnhancedExchangeServiceWrapper CreateService(string host)
        {
            return new EnhancedExchangeServiceWrapper(new ExchangeService(ExchangeVersion.Exchange2010) { Url = new Uri("https://" + host + "/EWS/Exchange.asmx") });
        }

        /// <summary>
        /// Each call throws the next scripted error, or succeeds once the script is used up.
        /// </summary>
        private static Func<int> Script(List<int> calls, params Exception[] errors)
        {
            return () =>
            {
                calls.Add(calls.Count);
                if (calls.Count <= errors.Length) throw errors[calls.Count - 1];
                return calls.Count;
            };
        }

        [Fact]
        public void ExecuteInternal_RetriesTemporaryErrorsUpToTheLimit()
        {
            var service = CreateService("retry.test");
            var calls = new List<int>();
            Assert.Equal(3, new ScriptedExecutor(service) { InitialNumberOfRetries = 2 }.Execute(
                Script(calls, ServiceError.ErrorServerBusy.WrapAsServiceResponseException(), new ServiceRequestException("reset"))));

            calls.Clear();
            var busy = ServiceError.ErrorServerBusy.WrapAsServiceResponseException();
            Assert.Same(busy, Assert.Throws<ServiceResponseException>(() => new ScriptedExecutor(service) { InitialNumberOfRetries = 1 }.Execute(Script(calls, busy, busy))));
            Assert.Equal(2, calls.Count);

            calls.Clear();
            Assert.Throws<ServiceResponseException>(() => new ScriptedExecutor(service).Execute(Script(calls, ServiceError.ErrorItemNotFound.WrapAsServiceResponseException())));
            Assert.Single(calls);
        }

        [Fact]
        public void ExecuteInternal_RepeatsAtAnotherVersionWhenTheVersionIsRejected()
        {
            var service = CreateService("version.test");
            var calls = new List<int>();
            Assert.Equal(2, new ScriptedExecutor(service) { InitialNumberOfRetries = 0 }.Execute(Script(calls, new ServiceVersionException("needs a newer version"))));
            Assert.Equal(ExchangeVersionHelper.AvailableVersions.Max(), service.RequestedServerVersion);
            Assert.Equal(new Uri("https://version.test/EWS/Exchange.asmx"), service.Url);

            // Already at the newest version, a request needing a newer one has nowhere to go.
            calls.Clear();
            Assert.Throws<ServiceVersionException>(() => new ScriptedExecutor(service).Execute(Script(calls, new ServiceVersionException(), new ServiceVersionException())));
            Assert.Single(calls);
        }

        private class Changes : ChangeCollectionBase<ItemChangeBase>
        {
            private readonly List<ItemChangeBase> _changes;

            public Changes(string syncState, bool more, params ItemChangeBase[] changes)
            {
                SyncState = syncState;
                MoreChangesAvailable = more;
                _changes = changes.ToList();
            }

            public override int Count => _changes.Count;
            public override ItemChangeBase this[int index] => _changes[index];
            public override string SyncState { get; }
            public override bool MoreChangesAvailable { get; }
            public override IEnumerator<ItemChangeBase> GetEnumerator() => _changes.GetEnumerator();
        }

        private class Change : ItemChangeBase
        {
            public Change(string id, ItemBase item = null)
            {
                ItemId = new ItemId(id);
                Item = item;
            }

            public override ChangeType ChangeType => ChangeType.Create;
            public override ItemBase Item { get; }
            public override ItemId ItemId { get; }
        }

        private class SyncService : ExchangeServiceWrapper
        {
            public readonly List<string> RequestedStates = new List<string>();
            public readonly Queue<Changes> Pages = new Queue<Changes>();

            public SyncService() : base(new ExchangeService())
            {
            }

            public override ChangeCollectionBase<ItemChangeBase> SyncFolderItems(FolderId syncFolderId, PropertySet propertySet, IEnumerable<ItemId> ignoredItemIds, int maxChangesReturned, SyncFolderItemsScope syncScope, string syncState)
            {
                Assert.Equal("room@b.c", syncFolderId.Mailbox.Address);
                RequestedStates.Add(syncState);
                return Pages.Dequeue();
            }
        }

        [Fact]
        public void CalendarChangeScanner_PagesUntilNoMoreChanges_AndDropsPastItemsOnInitialSync()
        {
            var cutOff = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var service = new SyncService();
            var past = new Appointment(new ExchangeService()) { Start = cutOff.AddHours(-2), End = cutOff.AddHours(-1) };
            service.Pages.Enqueue(new Changes("s1", true, new Change("a"), new Change("past", new AppointmentWrapper(past, service))));
            service.Pages.Enqueue(new Changes("s2", true, new Change("b")));
            service.Pages.Enqueue(new Changes("s3", false));
            var scanner = new CalendarChangeScanner(service, "room@b.c", PropertySet.FirstClassProperties, cutOff);

            var result = scanner.GetItemChanges(null);

            Assert.Equal(new string[] { null, "s1", "s2" }, service.RequestedStates);
            Assert.Equal(new[] { "a", "b" }, result.Changes.Select(c => c.ItemId.UniqueId));
            Assert.Equal("s3", result.SyncState);

            service.RequestedStates.Clear();
            service.Pages.Enqueue(new Changes("s4", false, new Change("past", new AppointmentWrapper(past, service))));
            result = scanner.GetItemChanges("s3");
            Assert.Equal(new[] { "s3" }, service.RequestedStates);
            Assert.Equal(new[] { "past" }, result.Changes.Select(c => c.ItemId.UniqueId));
        }
    }
}
