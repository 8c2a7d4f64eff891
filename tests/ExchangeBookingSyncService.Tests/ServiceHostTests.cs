/*
 * Drives the service's Topshelf host set-up and Config, partly by reflection, against the
 * SqlServerStandIn database. It covers starting and stopping the background job, the API port
 * rules, the starred connection string, the rotation over EWS accounts and the refusal of an OAuth
 * account without a certificate. Program keeps its job in the static _task field, so the held-up
 * case runs in a separate AppDomain that is unloaded afterwards.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ExchangeBookingSyncService.Configuration;
using NLog;
using NLog.Config;
using NLog.Filters;
using NLog.Targets;
using Topshelf.HostConfigurators;
using Xunit;

namespace ExchangeBookingSyncService.Tests
{
    [Collection("SQL Server stand-in")]
    public class ServiceHostTests
    {
        private readonly SqlServerStandIn _standIn;

        public ServiceHostTests(SqlServerStandIn standIn)
        {
            _standIn = standIn;
            // xUnit makes a new instance for each test, so each test starts from a freshly
            // created, empty booking database.
            _standIn.DropBookingDatabase();
            _standIn.CreateBookingDatabase();
        }

        [Fact]
        public void Program_starts_the_service_job_in_the_background_and_stops_it()
        {
            // Without a database the job waits for one, so stopping it cancels that wait.
            _standIn.DropBookingDatabase();
            var host = new HostConfigurator();
            var program = typeof(App).Assembly.GetType("ExchangeBookingSyncService.Program");
            program.GetMethod("ConfigureServiceHost", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { host });
            // Output is captured only around the start call and restored in finally, so a failing
            // start can't leave the console redirected.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                host.ServiceConfigurator.Start();
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("Service version: " + Config.Version, output.ToString());
            Assert.Contains("Connection string: ", output.ToString());

            host.ServiceConfigurator.Stop();
            // The job is read from Program's private static _task field. IsCanceled, rather than
            // just IsCompleted, shows that the stop went through cancellation.
            Assert.True(((Task)program.GetField("_task", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).IsCanceled);

            // Program's state is static, so a job still running after the 30 second wait is stopped in a fresh AppDomain.
            var domain = AppDomain.CreateDomain("Job held up", null, AppDomain.CurrentDomain.SetupInformation);
            domain.DoCallBack(StopAJobHeldUpInItsFirstLogLine);
            AppDomain.Unload(domain);
        }

        private static void StopAJobHeldUpInItsFirstLogLine()
        {
            var held = new ManualResetEventSlim();
            // Every Info-or-higher event goes to a target that blocks on held. The filter ignores
            // every message other than "Starting service...", so only that first line stalls the
            // job.
            var rule = new LoggingRule("*", LogLevel.Info, new MethodCallTarget("hold", (logEvent, parameters) => held.Wait()));
            rule.Filters.Add(new WhenNotEqualFilter { Layout = "${message}", CompareTo = "Starting service...", Action = FilterResult.Ignore });
            var log = new LoggingConfiguration();
            log.LoggingRules.Add(rule);
            LogManager.Configuration = log;
            var host = new HostConfigurator();
            var program = typeof(App).Assembly.GetType("ExchangeBookingSyncService.Program");
            program.GetMethod("ConfigureServiceHost", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { host });
            host.ServiceConfigurator.Start();

            // Stop is called while the job is stuck in that first line, so the job must still be
            // running afterwards. Once held is released, it must end as cancelled within 30
            // seconds.
            host.ServiceConfigurator.Stop();
            var job = (Task)program.GetField("_task", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.False(job.IsCompleted);
            held.Set();
            Assert.True(SpinWait.SpinUntil(() => job.IsCanceled, TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void Api_port_below_one_counts_as_zero_and_only_a_set_port_is_shown()
        {
            var api = ((ServiceConfigurationSection)ConfigurationManager.GetSection("serviceConfiguration")).ApiConfiguration;
            try
            {
                api.Port = -5;
                Assert.Equal(0, Config.ApiPort);
                Assert.DoesNotContain("API is available at", Config.GetCurrentConfigurationSettings());

                api.Port = 8123;
                Assert.Equal(8123, Config.ApiPort);
                Assert.Contains("API is available at: http://localhost:8123/", Config.GetCurrentConfigurationSettings());
            }
            finally
            {
                api.Port = 0;
            }
        }

        [Fact]
        public void Configuration_settings_star_the_connection_string_from_its_password_on()
        {
            // All 16 characters after Password= become 16 stars, so the settings that follow the
            // password are hidden too. The line must also end the settings text.
            Assert.EndsWith("\tConnection string: Data Source=127.0.0.1," + SqlServerStandIn.Port + ";Initial Catalog=ExchangeBooking;User ID=sa;Password=" + new string('*', "sa;Encrypt=False".Length) + Environment.NewLine,
                Config.GetCurrentConfigurationSettings());
        }

        [Fact]
        public void Ews_accounts_are_handed_out_in_turn_and_none_without_accounts()
        {
            var refresh = typeof(Config).GetMethod("RefreshEwsConfiguration", BindingFlags.NonPublic | BindingFlags.Static);
            // With no account rows, the refresh leaves nothing to hand out, and
            // GetEwsConfiguration returns null instead of throwing.
            refresh.Invoke(null, null);
            Assert.Null(Config.GetEwsConfiguration());

            _standIn.Execute("INSERT INTO [EwsServiceAccount] ([Id], [Url], [UserName]) VALUES (1, 'https://a/ews', 'a'), (2, 'https://b/ews', 'b'), (3, 'https://c/ews', 'c');");
            refresh.Invoke(null, null);
            // Four calls over three accounts: the first three cover each account once, in any
            // order, and the fourth wraps round to the same account as the first.
            var urls = Enumerable.Range(0, 4).Select(_ => Config.GetEwsConfiguration().Url).ToList();

            Assert.Equal(new[] { "https://a/ews", "https://b/ews", "https://c/ews" }, urls.Take(3).OrderBy(u => u));
            Assert.Equal(urls[0], urls[3]);
        }

        [Fact]
        public void An_OAuth_account_without_a_certificate_is_refused_before_Azure_AD_is_asked()
        {
            _standIn.Execute("INSERT INTO [EwsServiceAccount] ([Id], [Url], [UseOAuth], [ClientId], [TenantId], [CertificatePassword]) VALUES (@Id, @Url, @UseOAuth, @ClientId, @TenantId, @CertificatePassword)",
                new { Id = 1, Url = "https://outlook.office365.com/EWS/Exchange.asmx", UseOAuth = true, ClientId = "client", TenantId = "tenant", CertificatePassword = "secret" });
            typeof(Config).GetMethod("RefreshEwsConfiguration", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

            // Assert.Throws requires exactly Exception, not a subclass, with this message.
            var e = Assert.Throws<Exception>(() => Factory.CreateExchangeService());

            Assert.Equal("Please generate a certificate and upload it to Azure AD", e.Message);
        }
    }
}
