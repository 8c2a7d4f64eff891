/*
 * Replaces a "#git" marker in a SQL Server connection string with a database named after the
 * current git branch. Parse walks up from the executing assembly's folder to the nearest folder
 * holding ".git" and reads the branch name there. It then lists databases through a copy of the
 * string pointed at "master", and either picks a matching database or, if allowed, creates one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LibGit2Sharp;
using Tallerel;
using Tallerel.Data;

namespace SyreTor.Data
{
    public static class GitConnectionStringParser
    {
        public static string Parse(string connectionString, bool createDatabaseIfNotExists)
        {
            // Strings without the marker are returned unchanged, with no repository or server
            // access.
            if (!connectionString.Contains("#git"))
            {
                return connectionString;
            }

            string startingPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);

            bool done = false;
            var currentPath = startingPath;
            while (!done)
            {
                done = Directory.Exists(Path.Combine(currentPath, ".git"));

                if (!done)
                {
                    // The walk stops at the drive root, and an exception is thrown if no
                    // repository was found on the way.
                    if (Directory.GetDirectoryRoot(currentPath).Equals(currentPath))
                    {
                        throw new InvalidOperationException("Was unable to find a git repo.");
                    }

                    currentPath = Path.GetFullPath(Path.Combine(currentPath, ".."));
                }
            }

            var branchName = GetCurrentGitBranchName(currentPath);

            // Renamed so the branch database stays distinct from the system "master" database that
            // the lookup connection below uses.
            if (branchName == "master")
            {
                branchName += "_branch";
            }

            var masterDataBaseConnectionString = connectionString.Replace("#git", "master");
            var availableDatabases = GetAvailableDatabasesOnServer(masterDataBaseConnectionString);

            // Matches are tried in order: the exact branch name, then the name with "_branch",
            // ignoring case. For branch "feature", "feature" wins over "feature_branch". If
            // neither exists and creation is off, the string comes back with "#git" still in it.
            if (availableDatabases.Contains(branchName))
            {
                connectionString = connectionString.Replace("#git", branchName);
            }
            else if (availableDatabases.Contains(branchName + "_branch"))
            {
                connectionString = connectionString.Replace("#git", branchName + "_branch");
            }
            else if (createDatabaseIfNotExists)
            {

                Tallerel.Log.Info(UncategorizedLogEvents.Uncategorized_887, $"GIT: Was unable to find an existing database for the current branch. Creating database: {branchName}");
                using (var masterDatabase = new SqlServerDatabase(masterDataBaseConnectionString))
                {
                    // The name goes in square brackets, with any "]" doubled to "]]" as T-SQL
                    // identifier quoting requires.
                    masterDatabase.ExecuteNonQuery($"CREATE DATABASE [{branchName.Replace("]", "]]")}]");
                    Tallerel.Log.Info(UncategorizedLogEvents.Uncategorized_888, $"GIT: Successfully created database: {branchName}");
                }
                connectionString = connectionString.Replace("#git", branchName);
            }

            return connectionString;
        }

        private static string GetCurrentGitBranchName(string repoDirectory)
        {
            using (var repo = new Repository(repoDirectory))
            {
                return repo.Head.FriendlyName;
            }
        }

        /// <summary>
        /// Returns a case-insensitive set of database names. It leaves out master, model, msdb,
        /// tempdb and any database flagged as a distributor.
        /// </summary>
        private static HashSet<string> GetAvailableDatabasesOnServer(string masterDbConnectionString)
        {
            using (var db = new SqlServerDatabase(masterDbConnectionString))
            {
                return new HashSet<string>(db
                        .ExecuteQuery("SELECT name FROM sys.databases WHERE is_distributor <> 1;")
                        .Rows
                        .Cast<System.Data.DataRow>()
                        .Select(x => x.ItemArray[0])
                        .Cast<string>()
                        .ToList()
                        .Except(new[] { "master", "model", "msdb", "tempdb" }), StringComparer.OrdinalIgnoreCase);
            }
        }
    }
}
