/*
 * Checks ConnectionStringProvider's handling of the catalog name #git. It becomes the branch
 * checked out in a git repository found from the service assembly's folder, master becomes
 * master_branch, and a connection to the branch database on the SqlServerStandIn server opens. The
 * test makes a repository in the binaries folder and commits once, then reads the connection
 * string after each checkout. It then copies the whole folder to a path containing a space and
 * resolves again inside a separate AppDomain based there. The finally block removes .git even if
 * an assertion fails.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using LibGit2Sharp;
using SyreTor;
using Xunit;

namespace ExchangeBookingSyncService.Tests
{
    [Collection("SQL Server stand-in")]
    public class GitConnectionStringTests
    {
        [Fact]
        public void Git_placeholder_becomes_the_current_branch_database_created_when_missing_and_master_becomes_master_branch()
        {
            // The parser walks up from the service assembly's folder, so the repository is made there for the test.
            var exeFolder = Path.GetDirectoryName(new Uri(typeof(ConnectionStringProvider).Assembly.CodeBase).AbsolutePath);
            try
            {
                Repository.Init(exeFolder);
                var connectionString = $"Data Source=127.0.0.1,{SqlServerStandIn.Port};Initial Catalog=#git;User ID=sa;Password=sa;Encrypt=False";
                using (var repo = new Repository(exeFolder))
                {
                    var signature = new Signature("test", "test@example.com", DateTimeOffset.Now);
                    // An empty commit gives the repository a commit, since a branch needs one to
                    // point at.
                    repo.Commit("first", signature, signature, new CommitOptions { AllowEmptyCommit = true });
                    // The default branch may or may not be master, so it is created when it is
                    // missing.
                    Commands.Checkout(repo, repo.Branches["master"] ?? repo.CreateBranch("master"));
                    Assert.Contains("Initial Catalog=master_branch;", new ConnectionStringProvider(connectionString).ConnectionString);

                    Commands.Checkout(repo, repo.CreateBranch("feature-x"));
                    var resolved = new ConnectionStringProvider(connectionString).ConnectionString;
                    Assert.Contains("Initial Catalog=feature-x;", resolved);
                    using (var connection = new SqlConnection(resolved))
                    {
                        // Opening succeeds only if the feature-x database now exists.
                        connection.Open();
                    }

                    // Run from a folder whose path holds a space, it finds the repository all the same.
                    var spaced = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + " with space");
                    // Each file is copied to the same relative path under the new folder.
                    foreach (var file in Directory.GetFiles(exeFolder, "*", SearchOption.AllDirectories))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(spaced + file.Substring(exeFolder.Length)));
                        File.Copy(file, spaced + file.Substring(exeFolder.Length));
                    }
                    var setup = AppDomain.CurrentDomain.SetupInformation;
                    // Basing the new domain on the copied folder makes the provider search upward
                    // from there.
                    setup.ApplicationBase = spaced;
                    var domain = AppDomain.CreateDomain("Folder with a space", null, setup);
                    domain.SetData("connectionString", connectionString);
                    // The lambda runs inside the other domain, so its input and output pass
                    // through that domain's SetData and GetData.
                    domain.DoCallBack(() => AppDomain.CurrentDomain.SetData("resolved", new ConnectionStringProvider((string)AppDomain.CurrentDomain.GetData("connectionString")).ConnectionString));
                    Assert.Contains("Initial Catalog=feature-x;", (string)domain.GetData("resolved"));
                    // The domain is unloaded before the folder it was based in is deleted.
                    AppDomain.Unload(domain);
                    Directory.Delete(spaced, true);
                }
            }
            finally
            {
                Directory.Delete(Path.Combine(exeFolder, ".git"), true);
            }
        }
    }
}
