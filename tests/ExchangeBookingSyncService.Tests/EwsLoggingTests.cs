/*
 * Checks that EWS clients built by Factory.CreateExchangeService write request and response traces
 * to NLog only while the section's LoggingEnabled flag is on. The constructor prepares shared
 * state in order: a fresh booking database with one service account row, a reload of Config's EWS
 * settings through its private static RefreshEwsConfiguration, a calendar folder for one mailbox
 * in a temporary store, and then EWS_STANDIN_STORE pointing at that store. Dispose clears the
 * variable and deletes the store.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using CalteRo;
using ExchangeBookingSyncService.Configuration;
using Microsoft.Exchange.WebServices.Data;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace ExchangeBookingSyncService.Tests
{
    /// <summary>
    /// &lt;ews loggingEnabled&gt;: the services Factory makes log their EWS requests and responses while it is on.
    /// </summary>
    [Collection("SQL Server stand-in")]
    public class EwsLoggingTests : IDisposable
    {
        /// <summary>
        /// A new folder per test instance, because xUnit constructs the class again for each test.
        /// </summary>
        private readonly string _store = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public EwsLoggingTests(SqlServerStandIn standIn)
        {
            standIn.DropBookingDatabase();
            standIn.CreateBookingDatabase();
            standIn.Execute("INSERT INTO [EwsServiceAccount] ([Id], [Url], [Version], [UserName], [Password]) VALUES (1, 'https://exchange.example.com/EWS/Exchange.asmx', 'Exchange2016', 'svc@example.com', 'secret');");
            // The method is non-public and static, so it is called through reflection with no
            // target and no arguments.
            typeof(Config).GetMethod("RefreshEwsConfiguration", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Directory.CreateDirectory(Path.Combine(_store, "carol@example.com", "Calendar"));
            Environment.SetEnvironmentVariable("EWS_STANDIN_STORE", _store);
        }

        public void Dispose()
        {
            // The variable is cleared before the folder goes, so nothing is left pointing at a
            // deleted path.
            Environment.SetEnvironmentVariable("EWS_STANDIN_STORE", null);
            Directory.Delete(_store, true);
        }

        [Fact]
        public void With_logging_on_an_ews_call_logs_its_request_and_response_and_with_logging_off_nothing()
        {
            var ews = ((ServiceConfigurationSection)ConfigurationManager.GetSection("serviceConfiguration")).EwsConfiguration;
            // Putting the thread id in the layout lets this test pick out its own lines later.
            var memory = new MemoryTarget { Layout = "${threadid} ${message}" };
            var logging = new LoggingConfiguration();
            logging.AddRuleForAllLevels(memory);
            // The global NLog configuration is swapped and restored in finally, so later tests log
            // as before even if a call throws.
            var previous = LogManager.Configuration;
            LogManager.Configuration = logging;
            void FindAppointments(bool loggingEnabled)
            {
                ews.LoggingEnabled = loggingEnabled;
                // The flag is read when the client is built, so each call gets a client that
                // follows the setting just made.
                Factory.CreateExchangeService(ExchangeAccount.AssumeResolved("carol@example.com"))
                    .FindAppointments(WellKnownFolderName.Calendar, new CalendarView(new DateTime(2030, 1, 7), new DateTime(2030, 1, 8)) { PropertySet = PropertySet.IdOnly });
            }
            try
            {
                FindAppointments(true);
                FindAppointments(false);
            }
            finally
            {
                // The flag is reset as well, because the section object is process-wide.
                ews.LoggingEnabled = false;
                LogManager.Configuration = previous;
            }

            // Lines of this thread only: monitors of other tests may still run in the background.
            var thread = System.Threading.Thread.CurrentThread.ManagedThreadId + " ";
            // Lines are kept only if they carry this thread's prefix, which is then stripped.
            var logged = memory.Logs.Where(l => l.StartsWith(thread)).Select(l => l.Substring(thread.Length)).ToList();
            // Exactly two lines are expected: the request and the response of the first call. The
            // call with logging off must add none.
            Assert.Equal(2, logged.Count);
            Assert.StartsWith("EwsRequest:<Trace Tag=\"EwsRequest\"", logged[0]);
            // The request shows impersonation of the mailbox and the calendar view start as sent.
            Assert.Contains("<t:SmtpAddress>carol@example.com</t:SmtpAddress></t:ConnectingSID></t:ExchangeImpersonation></s:Header><s:Body><m:FindItem><m:ParentFolderId>Calendar</m:ParentFolderId><m:CalendarView StartDate=\"2030-01-07T00:00:00.0000000\"", logged[0]);
            Assert.StartsWith("EwsResponse:<Trace Tag=\"EwsResponse\"", logged[1]);
            Assert.Contains("<m:FindItemResponseMessage ResponseClass=\"Success\"><m:ResponseCode>NoError</m:ResponseCode>", logged[1]);
        }
    }
}
