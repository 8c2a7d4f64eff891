// Stand-in for SQL Server: the command line. Serves TDS on 127.0.0.1, or runs a T-SQL script into a database.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    internal static class Program
    {
        private const string Usage =
            "Stand-in for SQL Server (TDS 7.4 over SQLite, one <database>.db file per database in <dataFolder>).\n" +
            "  serve:      SqlServer.exe <dataFolder> <port>\n" +
            "  run script: SqlServer.exe <dataFolder> <database> <script.sql>   (creates the database if missing; batches split on GO lines)";

        private static int Main(string[] args)
        {
            if (args.Length == 2 && int.TryParse(args[1], out var port))
            {
                Serve(new Databases(args[0]), port);
                return 0;
            }

            if (args.Length == 3)
            {
                return RunScript(new Databases(args[0]), args[1], args[2]);
            }

            Console.Error.WriteLine(Usage);
            return 2;
        }

        private static void Serve(Databases databases, int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1,{port}, data folder {databases.Folder}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new TdsSession(client, databases).Run()) { IsBackground = true }.Start();
            }
        }

        private static int RunScript(Databases databases, string database, string scriptPath)
        {
            databases.Create(database, ifMissing: true);
            using (var connection = databases.Open(database))
            {
                // Only a bare GO, optionally followed by a semicolon, separates batches; sqlcmd's
                // "GO n" repeat form doesn't match, so that line stays in the batch text.
                var batches = Regex.Split(File.ReadAllText(scriptPath), @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                foreach (var batch in batches)
                {
                    if (batch.Trim().Length == 0) continue;
                    try
                    {
                        databases.Execute(connection, batch, null);
                    }
                    catch (SqlError e)
                    {
                        Console.Error.WriteLine($"Msg {e.Number}: {e.Message}");
                        // The script stops at the first failing batch with exit code 1; sqlcmd
                        // without -b goes on to the next batch.
                        return 1;
                    }
                }
            }

            Console.WriteLine($"{scriptPath} run into database {database}");
            return 0;
        }
    }
}
