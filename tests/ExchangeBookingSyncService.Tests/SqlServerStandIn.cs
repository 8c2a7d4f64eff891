using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dapper;
using Xunit;

namespace ExchangeBookingSyncService.Tests
{
    /// <summary>
    /// Runs the SQL Server stand-in (stubs/SqlServer) for the tests that need the booking database, with a fresh
    /// data folder, on a free port that it writes into the tests' dbConnectionString (Mono lets the loaded
    /// configuration be changed).
    /// </summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        public static readonly int Port = FreePort();

        private static readonly string StandInFolder = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "ExchangeBookingSyncService.Tests"), Path.Combine("stubs", "SqlServer"));
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Process _server;

        public SqlServerStandIn()
        {
            _server = StartStandIn($"{Port}");
            WaitForPort();
            var settings = ConfigurationManager.ConnectionStrings["dbConnectionString"];
            settings.ConnectionString = settings.ConnectionString.Replace("127.0.0.1,14339", "127.0.0.1," + Port);
        }

        /// <summary>Creates the booking database from the schema that ships with the service (drop it first if it exists).</summary>
        public void CreateBookingDatabase()
        {
            Run("ExchangeBooking " + Quote(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "Schema.sql")));
        }

        /// <summary>Runs T-SQL into the booking database through the stand-in's script mode.</summary>
        public void Execute(string sql)
        {
            var script = Path.Combine(_dataFolder, Guid.NewGuid().ToString("N") + ".sql");
            File.WriteAllText(script, sql);
            Run("ExchangeBooking " + Quote(script));
        }

        /// <summary>Runs one statement into the booking database with its values as parameters.</summary>
        public void Execute(string sql, object parameters)
        {
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["dbConnectionString"].ConnectionString))
            {
                connection.Execute(sql, parameters);
            }
        }

        /// <summary>Deletes the booking database; pooled connections are dropped, as the stand-in keeps a session's database file open.</summary>
        public void DropBookingDatabase()
        {
            SqlConnection.ClearAllPools();
            File.Delete(Path.Combine(_dataFolder, "ExchangeBooking.db"));
        }

        public void Dispose()
        {
            _server.Kill();
            _server.WaitForExit();
            Directory.Delete(_dataFolder, true);
        }

        private void Run(string arguments)
        {
            using (var process = StartStandIn(arguments))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("The SQL Server stand-in failed: " + process.StandardError.ReadToEnd());
                }
            }
        }

        private Process StartStandIn(string arguments)
        {
            Directory.CreateDirectory(_dataFolder);
            return Process.Start(new ProcessStartInfo("mono", $"{Quote(Path.Combine(StandInFolder, "SqlServer.exe"))} {Quote(_dataFolder)} {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
        }

        private static string Quote(string value) => "\"" + value + "\"";

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void WaitForPort()
        {
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                    {
                        return;
                    }
                }
                catch (SocketException) when (attempt < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }

    [CollectionDefinition("SQL Server stand-in", DisableParallelization = true)]
    public class SqlServerStandInCollection : ICollectionFixture<SqlServerStandIn>
    {
    }
}
