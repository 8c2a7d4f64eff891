/*
 * Exercises calls that post their own SOAP against an ExchangeHttp process, and parses an example
 * GetItem reply read from the repository. ExchangeHttpStandIn is a class fixture that xUnit builds
 * once for the class. It creates a store of two mailbox folders, starts the server under mono on a
 * free port and waits for its first output line; Dispose kills it and removes the store. Each test
 * points EWS_STANDIN_STORE at that store and restores the earlier value afterwards, which is why
 * the class is in the non-parallel "Process-wide state" collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CalteRo;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace ExchangeBookingSyncService.Tests
{
    /// <summary>
    /// The calls that post their own SOAP, against the Exchange HTTP stand-in, and the GetItem reply parser on
    /// the example reply. Autodiscover, which finds the offline address book, is the in-process EWS stand-in
    /// over the same store, hence EWS_STANDIN_STORE.
    /// </summary>
    [Collection("Process-wide state")]
    public class ExchangeHttpTests : IClassFixture<ExchangeHttpStandIn>, IDisposable
    {
        readonly ExchangeHttpStandIn exchange;
        /// <summary>
        /// Captured when the field is initialized, before the constructor overwrites the variable.
        /// </summary>
        readonly string previousRoot = Environment.GetEnvironmentVariable("EWS_STANDIN_STORE");

        public ExchangeHttpTests(ExchangeHttpStandIn exchange)
        {
            this.exchange = exchange;
            Environment.SetEnvironmentVariable("EWS_STANDIN_STORE", exchange.Store);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EWS_STANDIN_STORE", previousRoot);
        }

        [Fact]
        public void FindAllPeopleListsTheStoresMailboxes()
        {
            var service = new EnhancedExchangeServiceWrapper(new ExchangeService(ExchangeVersion.Exchange2013_SP1))
            {
                Url = new Uri(exchange.Url + "EWS/Exchange.asmx"),
                Credentials = new WebCredentials("anna@contoso.com", "secret")
            };

            // One persona comes back per mailbox folder of the store, with the folder's address as
            // its id.
            Assert.Equal(new[] { "anna@contoso.com", "bob@fabrikam.com" }, service.FindAllPeople().Select(p => p.PersonaId.UniqueId));
        }

        [Fact]
        public void FederationInformationListsTheStoresDomainsAndRejectsAnUnknownOne()
        {
            var autodiscover = new AutodiscoverServiceWrapper(new AutodiscoverService { Url = new Uri(exchange.Url + "Autodiscover/Autodiscover.svc") });

            // Asking about one known domain lists the domains of every mailbox in the store.
            Assert.Equal(new[] { "contoso.com", "fabrikam.com" }, autodiscover.GetFederationInformation("contoso.com"));
            // A domain with no mailbox fails with InvalidDomain; no empty list is returned.
            Assert.Equal(AutodiscoverErrorCode.InvalidDomain, Assert.Throws<AutodiscoverResponseException>(() => autodiscover.GetFederationInformation("example.org")).ErrorCode);
        }

        [Fact]
        public void GetItemReplyIsParsedIntoAnAppointment()
        {
            // Only parsing of saved text is involved here, with no server call.
            var appointment = EwsResponseParser.ParseGetItemResponse<AppointmentBase>(File.ReadAllText(Path.Combine(ExchangeHttpStandIn.RepositoryRoot, "examples", "getitem-response.xml")));

            Assert.Equal("Planning", appointment.Subject);
            // The parsed start is a UTC DateTime.
            Assert.Equal(new DateTime(2030, 1, 7, 9, 0, 0, DateTimeKind.Utc), appointment.Start);
        }
    }

    /// <summary>
    /// Runs the Exchange HTTP stand-in (stubs/ExchangeHttp) on a free port over a fresh store of two mailboxes.
    /// </summary>
    public sealed class ExchangeHttpStandIn : IDisposable
    {
        /// <summary>
        /// Cuts the base directory at the last test-project segment:
        /// "/r/tests/ExchangeBookingSyncService.Tests/bin/Debug/" gives "/r/". The test binaries
        /// must sit under that segment, or LastIndexOf returns -1 and Substring throws.
        /// </summary>
        public static readonly string RepositoryRoot = AppDomain.CurrentDomain.BaseDirectory.Substring(0, AppDomain.CurrentDomain.BaseDirectory.LastIndexOf(Path.Combine("tests", "ExchangeBookingSyncService.Tests")));

        public readonly string Store = Path.Combine(Path.GetTempPath(), "exchange-http-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The port comes from SqlServerStandIn.FreePort.
        /// </summary>
        public readonly string Url = $"http://127.0.0.1:{SqlServerStandIn.FreePort()}/";
        private readonly Process _server;

        public ExchangeHttpStandIn()
        {
            Directory.CreateDirectory(Path.Combine(Store, "anna@contoso.com"));
            Directory.CreateDirectory(Path.Combine(Store, "bob@fabrikam.com"));
            // Swaps the test-project segment for the stub's, so
            // ".../tests/ExchangeBookingSyncService.Tests/bin/Debug" becomes
            // ".../stubs/ExchangeHttp/bin/Debug".
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "ExchangeBookingSyncService.Tests"), Path.Combine("stubs", "ExchangeHttp")), "ExchangeHttp.exe");
            // The store path and the port are passed as arguments; standard output is redirected
            // so the constructor can read it.
            _server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" \"{Store}\" {new Uri(Url).Port}") { UseShellExecute = false, RedirectStandardOutput = true });
            _server.StandardOutput.ReadLine(); // "… listening on …", once it listens
        }

        public void Dispose()
        {
            // Waiting for exit before deleting the store makes sure the process has ended first.
            _server.Kill();
            _server.WaitForExit();
            Directory.Delete(Store, true);
        }
    }
}
