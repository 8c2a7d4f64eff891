using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LibGit2Sharp;
using SyreTor;
using Xunit;

namespace ExchangeBookingSyncService.Tests
{
    public class GitConnectionStringTests
    {
        [Fact]
        public void Git_placeholder_becomes_the_current_branch_database_created_when_missing_and_master_becomes_master_branch()
        {
            // The parser walks up from the service assembly's folder, so the repository is made there for the test.
            var exeFolder = Path.GetDirectoryName(new Uri(typeof(ConnectionStringProvider).Assembly.CodeBase).AbsolutePath);
            var dataFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var standIn = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "ExchangeBookingSyncService.Tests"), Path.Combine("stubs", "SqlServer"));
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(standIn, "SqlServer.exe")}\" \"{dataFolder}\" {port}") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                WaitForPort(port);
                Repository.Init(exeFolder);
                var connectionString = $"Data Source=127.0.0.1,{port};Initial Catalog=#git;User ID=sa;Password=sa;Encrypt=False";
                using (var repo = new Repository(exeFolder))
                {
                    var signature = new Signature("test", "test@example.com", DateTimeOffset.Now);
                    repo.Commit("first", signature, signature, new CommitOptions { AllowEmptyCommit = true });
                    Commands.Checkout(repo, repo.Branches["master"] ?? repo.CreateBranch("master"));
                    Assert.Contains("Initial Catalog=master_branch;", new ConnectionStringProvider(connectionString).ConnectionString);

                    Commands.Checkout(repo, repo.CreateBranch("feature-x"));
                    var resolved = new ConnectionStringProvider(connectionString).ConnectionString;
                    Assert.Contains("Initial Catalog=feature-x;", resolved);
                    using (var connection = new SqlConnection(resolved))
                    {
                        connection.Open();
                    }
                }
            }
            finally
            {
                server.Kill();
                Directory.Delete(Path.Combine(exeFolder, ".git"), true);
                Directory.Delete(dataFolder, true);
            }
        }

        private static void WaitForPort(int port)
        {
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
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
}
