/*
 * Tests the monitoring and Exchange request layers without a live server. They cover the error
 * queue's retry delay for each kind of failure, with the clock pinned through Tallerel.SystemTime,
 * and ExchangeServiceRequestExecutor's retries and its switch of Exchange version, driven by
 * scripted failures. They also cover the impersonation scope of EnhancedExchangeServiceWrapper.
 * The executor subclass waits zero time between retries, so the retry tests finish at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        [Fact]
        public void ErrorQueue_RetriesByCause_AndReadyMonitorsAtOnce()
        {
            var now = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc);
            // Kept so that the finally block can restore the real clock for other tests.
            var clock = Tallerel.SystemTime.UtcNow;
            Tallerel.SystemTime.UtcNow = () => now;
            try
            {
                using (var queue = new CalendarMonitorErrorQueue(new CalendarMonitorInitializationQueue()))
                {
                    // Created without running a constructor; _isReady is the only field the test
                    // sets.
                    var monitor = (CalendarMonitor)FormatterServices.GetUninitializedObject(typeof(CalendarMonitor));
                    // The delay is EligableForRetryAt minus the pinned now; for example, 10:02
                    // minus 10:00 gives 2 minutes.
                    Func<Exception, TimeSpan> delay = e => queue.PrepareErrorQueueEntry(monitor, e).EligableForRetryAt - now;

                    Assert.Equal(TimeSpan.FromMinutes(2), delay(new ServiceRequestException()));
                    Assert.Equal(TimeSpan.FromMinutes(30), delay(ServiceError.ErrorServerBusy.WrapAsServiceResponseException()));
                    Assert.Equal(TimeSpan.FromHours(1), delay(ServiceError.ErrorAccessDenied.WrapAsServiceResponseException()));
                    Assert.Equal(TimeSpan.FromHours(8), delay(ServiceError.ErrorMailReceiveQuotaExceeded.WrapAsServiceResponseException()));
                    Assert.Equal(TimeSpan.FromHours(12), delay(new MailboxNotFoundException("a@b.c")));
                    Assert.Equal(TimeSpan.FromMinutes(5), delay(new Exception()));

                    // Once the monitor is ready, a general error is retried at once, while an
                    // IOException keeps the 2-minute delay of a request failure.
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

            /// <summary>
            /// No backoff, so retries run without waiting.
            /// </summary>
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
                // With two errors, call 1 throws the first, call 2 throws the second, and call 3
                // returns 3.
                if (calls.Count <= errors.Length) throw errors[calls.Count - 1];
                return calls.Count;
            };
        }

        [Fact]
        public void ExecuteInternal_RetriesTemporaryErrorsUpToTheLimit()
        {
            var service = CreateService("retry.test");
            var calls = new List<int>();
            // A busy server and then a reset request are both temporary, so two retries reach the
            // third call, which returns 3.
            Assert.Equal(3, new ScriptedExecutor(service) { InitialNumberOfRetries = 2 }.Execute(
                Script(calls, ServiceError.ErrorServerBusy.WrapAsServiceResponseException(), new ServiceRequestException("reset"))));

            calls.Clear();
            var busy = ServiceError.ErrorServerBusy.WrapAsServiceResponseException();
            // With one retry, the second busy error is rethrown as the same instance after two
            // calls.
            Assert.Same(busy, Assert.Throws<ServiceResponseException>(() => new ScriptedExecutor(service) { InitialNumberOfRetries = 1 }.Execute(Script(calls, busy, busy))));
            Assert.Equal(2, calls.Count);

            calls.Clear();
            // ErrorItemNotFound is not retried: after one call the error propagates.
            Assert.Throws<ServiceResponseException>(() => new ScriptedExecutor(service).Execute(Script(calls, ServiceError.ErrorItemNotFound.WrapAsServiceResponseException())));
            Assert.Single(calls);
        }

        [Fact]
        public void ExecuteInternal_RepeatsAtAnotherVersionWhenTheVersionIsRejected()
        {
            var service = CreateService("version.test");
            var calls = new List<int>();
            // No retries are allowed, yet a version rejection earns one repeat: it raises the
            // requested version to the newest available, and call 2 then returns 2, with the Url
            // unchanged.
            Assert.Equal(2, new ScriptedExecutor(service) { InitialNumberOfRetries = 0 }.Execute(Script(calls, new ServiceVersionException("needs a newer version"))));
            Assert.Equal(ExchangeVersionHelper.AvailableVersions.Max(), service.RequestedServerVersion);
            Assert.Equal(new Uri("https://version.test/EWS/Exchange.asmx"), service.Url);

            // Already at the newest version, a request needing a newer one has nowhere to go.
            calls.Clear();
            Assert.Throws<ServiceVersionException>(() => new ScriptedExecutor(service).Execute(Script(calls, new ServiceVersionException(), new ServiceVersionException())));
            Assert.Single(calls);
        }

        private static int StaticCall() => 7;

        [Fact]
        public void Execute_RunsAStaticMethodGroup()
        {
            // A static method group, which has no target object, must still execute.
            Assert.Equal(7, new ScriptedExecutor(CreateService("static.test")).Execute(StaticCall));
        }

        [Fact]
        public void Impersonation_LeavesAServiceThatImpersonatedNoOneAsItWas()
        {
            var service = CreateService("impersonation.test");
            // Inside the scope, the anchor mailbox follows the impersonated user.
            using (service.Impersonate("anna@example.com"))
            {
                Assert.Equal("anna@example.com", service.GetAnchorMailbox());
            }

            // Disposing the scope returns the service to no impersonated user and no anchor
            // mailbox.
            Assert.Null(service.ImpersonatedUserId);
            Assert.Null(service.GetAnchorMailbox());
        }
    }
}
