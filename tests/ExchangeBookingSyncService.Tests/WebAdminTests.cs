/*
 * Runs App start-up, the Nancy web admin and the API against the SqlServerStandIn database,
 * following start-up's progress through its log messages. The constructor drops the booking
 * database and sends every log level to two targets: a memory target, which WaitForLog polls, and
 * a rolling file target in a temporary folder, which the diag log routes serve. Dispose restores
 * the previous logging and deletes that folder. StartApi hosts the modules on a free port, and Get
 * returns status, content type and body instead of throwing on error statuses.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using ExchangeBookingSyncService.Configuration;
using Nancy.Hosting.Self;
using Newtonsoft.Json.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace ExchangeBookingSyncService.Tests
{
    /// <summary>Start-up, the web admin and the API against the SQL Server stand-in; start-up also needs RabbitMQ (.ci/rabbitmq).</summary>
    [Collection("SQL Server stand-in")]
    public class WebAdminTests : IDisposable
    {
        private readonly SqlServerStandIn _standIn;
        /// <summary>
        /// Captured before the constructor replaces the configuration, so Dispose can put it back.
        /// </summary>
        private readonly LoggingConfiguration _previousLog = LogManager.Configuration;
        /// <summary>
        /// The ${message} layout keeps each line to the bare message, whose start WaitForLog
        /// matches.
        /// </summary>
        private readonly MemoryTarget _memory = new MemoryTarget("memory") { Layout = "${message}" };
        private readonly string _logFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public WebAdminTests(SqlServerStandIn standIn)
        {
            _standIn = standIn;
            _standIn.DropBookingDatabase();
            var log = new LoggingConfiguration();
            // Rolling numbering gives archives names of the form service.N.log under an archive
            // subfolder.
            var file = new FileTarget("log") { FileName = Path.Combine(_logFolder, "service.log"), ArchiveFileName = Path.Combine(_logFolder, "archive", "service.{#}.log"), ArchiveNumbering = ArchiveNumberingMode.Rolling };
            log.AddRuleForAllLevels(_memory);
            log.AddRuleForAllLevels(file);
            LogManager.Configuration = log;
        }

        public void Dispose()
        {
            LogManager.Configuration = _previousLog;
            if (Directory.Exists(_logFolder)) Directory.Delete(_logFolder, true);
        }

        [Fact]
        public void Start_up_waits_for_the_database_and_its_version_stores_the_api_endpoint_and_waits_for_the_queue_prefix_and_an_ews_account()
        {
            // A fresh Config (own AppDomain) that never loaded its accounts: the account wait gets null, not an exception.
            var fresh = AppDomain.CreateDomain("Config never loaded", null, AppDomain.CurrentDomain.SetupInformation);
            // The connection string is handed over as domain data, because the new domain reads
            // its configuration afresh and lacks the port rewrite made in this one.
            fresh.SetData("db", Config.DbConnectionString);
            fresh.DoCallBack(() =>
            {
                ConfigurationManager.ConnectionStrings["dbConnectionString"].ConnectionString = (string)AppDomain.CurrentDomain.GetData("db");
                // The callback runs in the other domain, so its answer comes back as domain data
                // as well.
                AppDomain.CurrentDomain.SetData("account", Config.GetEwsConfiguration() == null);
            });
            Assert.True((bool)fresh.GetData("account"));
            AppDomain.Unload(fresh);

            var prefix = "webtests" + Guid.NewGuid().ToString("N");
            // RunAsync runs on the thread pool so the test can act on each log line while start-up
            // blocks waiting.
            var first = Task.Run(() => new App().RunAsync(CancellationToken.None));
            WaitForLog("The database doesn't exist.");
            // Runs the shipped schema with VALUES (134) turned into VALUES (133). The database now
            // exists, but start-up reports it incompatible until SchemaInfo is set to 134 below.
            _standIn.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "Schema.sql")).Replace("VALUES (134)", "VALUES (133)"));
            WaitForLog("The database is incompatible");
            // The prefix row goes in before the version is fixed. Once the version check passes,
            // start-up finds the prefix and waits only for an EWS account.
            _standIn.Execute("INSERT INTO [configuration] ([fieldname], [fieldvalue]) VALUES ('MessageQueuePrefix', @prefix)", new { prefix });
            typeof(Config).GetMethod("RefreshEwsConfiguration", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            _standIn.Execute("UPDATE [SchemaInfo] SET [Version] = 134;");
            // Cuts the endpoint out of the log line after its fixed prefix, to compare it with the
            // row start-up stores.
            var firstEndpoint = WaitForLog("API is available at: ").Substring("API is available at: ".Length);
            try
            {
                WaitForLog("An EWS service account hasn't been configured yet.");
                // Adding one account ends the account wait, after which start-up has 60 seconds to
                // finish.
                AddAccount(1, "https://a.example.com/EWS/Exchange.asmx");
                Assert.True(first.Wait(TimeSpan.FromSeconds(60)), "start-up did not run through");
                Assert.Equal(firstEndpoint, StoredEndpoint());
                WaitForLog("Monitoring started...");

                // The next start finds the stored port busy (the first API still listens), takes another and updates the row.
                _standIn.Execute("DELETE FROM [configuration] WHERE [fieldname] = 'MessageQueuePrefix';");
                // Clearing the memory log makes the following WaitForLog calls match only lines
                // from the second start.
                _memory.Logs.Clear();
                using (var cancellation = new CancellationTokenSource())
                {
                    var second = Task.Run(() => new App().RunAsync(cancellation.Token));
                    var secondEndpoint = WaitForLog("API is available at: ").Substring("API is available at: ".Length);
                    Assert.Matches(@"^http://localhost:\d+/$", secondEndpoint);
                    Assert.NotEqual(firstEndpoint, secondEndpoint);
                    Assert.Equal(secondEndpoint, StoredEndpoint());
                    WaitForLog("MessageQueuePrefix has not been defined in database.");
                    cancellation.Cancel();
                    // After cancellation the second run ends cancelled or faulted, so Wait throws
                    // AggregateException. If the run is still going after 10 seconds, Wait returns
                    // false instead and the assert fails.
                    Assert.Throws<AggregateException>(() => second.Wait(TimeSpan.FromSeconds(10)));
                }
            }
            finally
            {
                // Removes the queues created under this test's prefix even when an assert above
                // fails.
                foreach (var queue in new[] { $@".\private$\{prefix}.MeetingNotificationMessage", $@".\private$\{prefix}.SyncRequestMessage" })
                {
                    if (System.Messaging.MessageQueue.Exists(queue)) System.Messaging.MessageQueue.Delete(queue);
                }
            }
        }

        [Fact]
        public void Every_route_answers_with_its_view_as_html_and_its_model_as_json_and_the_log_routes_serve_the_log_target_files()
        {
            // A freshly created schema lets the diag route report OK before the database is
            // dropped further down.
            _standIn.CreateBookingDatabase();
            var api = StartApi();

            Assert.Contains("href=\"/diag/log-archive\"", Get(api, "").Body);
            var stats = JObject.Parse(Get(api, "users/", "application/json").Body);
            // As JSON, the users/ model holds only Stats, which holds exactly these five counters
            // in this order.
            Assert.Equal(new[] { "Stats" }, stats.Properties().Select(p => p.Name));
            Assert.Equal(new[] { "SumAll", "SumActive", "SumPending", "SumInitializing", "SumFault" }, ((JObject)stats["Stats"]).Properties().Select(p => p.Name));
            Assert.Contains("<title>Users</title>", Get(api, "users/").Body);
            foreach (var list in new[] { "all", "active", "init", "pending", "errors", "inactive", "ignored" })
            {
                Assert.IsType<JArray>(JObject.Parse(Get(api, "users/" + list, "application/json").Body)["Users"]);
                var html = Get(api, "users/" + list);
                Assert.StartsWith("text/html", html.ContentType);
                Assert.Contains("<th>SMTP address</th>", html.Body);
            }

            Assert.Equal("OK", (string)JObject.Parse(Get(api, "diag/", "application/json").Body)["DbStatus"]);
            Assert.Contains("<td>OK</td>", Get(api, "diag/").Body);
            // Dropping the database while the API runs must turn DbStatus into an ERROR: text
            // rather than fail the route.
            _standIn.DropBookingDatabase();
            Assert.StartsWith("ERROR: ", (string)JObject.Parse(Get(api, "diag/", "application/json").Body)["DbStatus"]);
            Assert.Contains("CALENDAR MONITORS", Get(api, "diag/monitorsummary").Body);

            // Both log routes answer 204 No Content while their files don't exist yet. A name that
            // matches no target gives 404.
            Assert.Equal(HttpStatusCode.NoContent, Get(api, "diag/log").Status);
            Assert.Equal(HttpStatusCode.NoContent, Get(api, "diag/log-archive").Status);
            Assert.Equal(HttpStatusCode.NotFound, Get(api, "diag/log?name=unknown").Status);
            LogManager.GetLogger("test").Info("Written to the log target");
            Directory.CreateDirectory(Path.Combine(_logFolder, "archive"));
            // Written by hand under the archive subfolder as service.0.log, which the log-archive
            // route must serve as the latest archive.
            File.WriteAllText(Path.Combine(_logFolder, "archive", "service.0.log"), "The latest archive");
            Assert.Contains("Written to the log target", Get(api, "diag/log").Body);
            Assert.Equal("The latest archive", Get(api, "diag/log-archive").Body);
        }

        [Fact]
        public void Refresh_loads_the_accounts_again_so_a_new_account_is_used_by_clients_created_afterwards()
        {
            _standIn.CreateBookingDatabase();
            // The account is in place before the first refresh, so that refresh loads it and the
            // client created next uses it.
            AddAccount(1, "https://a.example.com/EWS/Exchange.asmx");
            var api = StartApi();
            Assert.Equal(HttpStatusCode.OK, Get(api, "api/RefreshEwsConfiguration", method: "POST").Status);
            Assert.Equal("https://a.example.com/EWS/Exchange.asmx", Factory.CreateExchangeService().Url.AbsoluteUri);

            _standIn.Execute("DELETE FROM [EwsServiceAccount];");
            AddAccount(2, "https://b.example.com/EWS/Exchange.asmx");
            // Until the refresh route is called again, new clients still get account a, although
            // the table now holds only b.
            Assert.Equal("https://a.example.com/EWS/Exchange.asmx", Factory.CreateExchangeService().Url.AbsoluteUri);
            Assert.Equal(HttpStatusCode.OK, Get(api, "api/RefreshEwsConfiguration", method: "POST").Status);
            Assert.Equal("https://b.example.com/EWS/Exchange.asmx", Factory.CreateExchangeService().Url.AbsoluteUri);
        }

        private string WaitForLog(string start)
        {
            // Polls up to 300 times at 100 ms, about 30 seconds. Each pass copies the lines with
            // ToList, since the running start-up may add lines meanwhile.
            for (var attempt = 0; attempt < 300; attempt++)
            {
                var line = _memory.Logs.ToList().FirstOrDefault(l => l.StartsWith(start, StringComparison.Ordinal));
                if (line != null) return line;
                Thread.Sleep(100);
            }

            throw new TimeoutException("No log line starting with: " + start);
        }

        private void AddAccount(int id, string url)
            => _standIn.Execute("INSERT INTO [EwsServiceAccount] ([Id], [Url], [Version], [UserName], [Password]) VALUES (@id, @url, 'Exchange2013_SP1', 'svc', 'secret')", new { id, url });

        private static string StoredEndpoint()
        {
            using (var connection = new SqlConnection(Config.DbConnectionString))
            {
                // QuerySingle throws unless exactly one ExchangeSyncApiEndpoint row exists, so a
                // second start must update the row, not add another.
                return connection.QuerySingle<string>("SELECT [fieldvalue] FROM [configuration] WHERE [fieldname] = 'ExchangeSyncApiEndpoint'");
            }
        }

        /// <summary>Starts the API as App does, on a free port, once App's assembly (with the modules) is loaded.</summary>
        private static string StartApi()
        {
            // Touching typeof(App) loads App's assembly, so the modules it holds are there for
            // Nancy to find.
            GC.KeepAlive(typeof(App));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var api = $"http://localhost:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            new NancyHost(new HostConfiguration(), new Uri(api)).Start();
            return api;
        }

        private static (HttpStatusCode Status, string ContentType, string Body) Get(string api, string path, string accept = "text/html", string method = "GET")
        {
            var request = (HttpWebRequest)WebRequest.Create(api + path);
            request.Accept = accept;
            request.Method = method;
            if (method == "POST") request.ContentLength = 0;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return (response.StatusCode, response.ContentType, reader.ReadToEnd());
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                return (response.StatusCode, response.ContentType, null);
            }
        }
    }
}
