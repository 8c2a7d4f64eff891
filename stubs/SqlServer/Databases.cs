// Stand-in for SQL Server: the databases (one SQLite file each in the data folder) and the T-SQL handed to SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>An error with SQL Server's number, sent to the client as an ERROR token.</summary>
    internal sealed class SqlError : Exception
    {
        public SqlError(int number, string message, byte severity = 16) : base(message)
        {
            Number = number;
            Severity = severity;
        }

        public int Number { get; }

        public byte Severity { get; }
    }

    internal enum ColumnType { TinyInt, SmallInt, Int, BigInt, Bit, Float, DateTime, DateTime2, NVarChar, VarBinary }

    internal sealed class ResultSet
    {
        public string[] Names;
        public ColumnType[] Types;
        public List<object[]> Rows = new List<object[]>();
    }

    internal sealed class Databases
    {
        private static readonly string[] SystemDatabases = { "master", "model", "msdb", "tempdb" };

        public Databases(string folder)
        {
            Folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(Folder);
        }

        public string Folder { get; }

        /// <summary>The database's stored name (names ignore case, as on SQL Server), or null when it does not exist.</summary>
        public string Find(string name)
        {
            return Names().FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        }

        private IEnumerable<string> Names()
        {
            return SystemDatabases.Concat(Directory.GetFiles(Folder, "*.db").Select(Path.GetFileNameWithoutExtension)).Distinct(StringComparer.OrdinalIgnoreCase);
        }

        public void Create(string name, bool ifMissing)
        {
            if (Find(name) != null)
            {
                if (ifMissing) return;
                throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
            }

            if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new SqlError(102, $"Incorrect syntax near '{name}'.", 15);
            SqliteConnection.CreateFile(Path.Combine(Folder, name + ".db"));
        }

        public SqliteConnection Open(string name)
        {
            var connection = new SqliteConnection($"Data Source={Path.Combine(Folder, Find(name) + ".db")};Version=3;Default Timeout=30;Synchronous=Off");
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs a batch: CREATE DATABASE here, anything else translated and handed to SQLite. Returns the result
        /// sets; recordsAffected is the INSERT/UPDATE/DELETE row count, -1 when the batch changed no rows.
        /// </summary>
        public List<ResultSet> Execute(SqliteConnection connection, string sql, IEnumerable<KeyValuePair<string, object>> parameters, out int recordsAffected)
        {
            var results = new List<ResultSet>();
            recordsAffected = -1;
            // Only a batch that holds nothing but CREATE DATABASE and a name is taken here. SQL
            // Server also takes options such as ON or COLLATE, which here fall through to SQLite.
            var create = Regex.Match(sql, @"^\s*CREATE\s+DATABASE\s+(?:\[((?:[^\]]|\]\])+)\]|(\w+))\s*;?\s*$", RegexOptions.IgnoreCase);
            if (create.Success)
            {
                Create(create.Groups[1].Success ? create.Groups[1].Value.Replace("]]", "]") : create.Groups[2].Value, false);
                return results;
            }

            using (var command = connection.CreateCommand())
            {
                command.CommandText = new Translator(Names()).Translate(sql);
                foreach (var parameter in parameters ?? Enumerable.Empty<KeyValuePair<string, object>>())
                    command.Parameters.Add(new SqliteParameter(parameter.Key, ToSqlite(parameter.Value)));
                try
                {
                    // One statement at a time over all connections: SQLite would otherwise make writers wait and retry.
                    lock (this)
                    using (var reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount > 0) results.Add(Read(reader));
                        } while (reader.NextResult());

                        recordsAffected = reader.RecordsAffected;
                    }
                }
                catch (SqliteException e)
                {
                    throw ToSqlError(e);
                }
            }

            return results;
        }

        public void Execute(SqliteConnection connection, string sql, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            Execute(connection, sql, parameters, out _);
        }

        /// <summary>Dates are stored as text that sorts as time does, like getdate() below.</summary>
        private static object ToSqlite(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture).TrimEnd('.');
                case bool b: return b ? 1L : 0L;
                // Decimal parameters become double here, so they lose the exact precision that SQL
                // Server's decimal keeps.
                case decimal m: return (double)m;
                case Guid g: return g.ToString();
                default: return value;
            }
        }

        /// <summary>Reads one result set; column types come from the declared column types (Mono.Data.Sqlite converts to them) or else the values.</summary>
        private static ResultSet Read(SqliteDataReader reader)
        {
            var count = reader.FieldCount;
            var result = new ResultSet { Names = new string[count], Types = new ColumnType[count] };
            var declaredTypes = Enumerable.Range(0, count).Select(i => (reader.GetDataTypeName(i) ?? "").ToLowerInvariant()).ToArray();
            while (reader.Read())
            {
                var row = new object[count];
                for (var i = 0; i < count; i++)
                {
                    row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    // Mono.Data.Sqlite knows datetime but not datetime2.
                    if (row[i] is string text && declaredTypes[i].StartsWith("date"))
                        row[i] = DateTime.Parse(text, CultureInfo.InvariantCulture);
                }

                result.Rows.Add(row);
            }

            for (var i = 0; i < count; i++)
            {
                result.Names[i] = reader.GetName(i);
                var declared = declaredTypes[i];
                var values = result.Rows.Select(r => r[i]).Where(v => v != null).ToList();
                // Column types are inferred from the values returned, not reported from the
                // declared types as SQL Server does. So a decimal column comes back as float, and
                // an empty column with no declared type comes back as nvarchar.
                var type = values.FirstOrDefault()?.GetType() ?? (declared.Length > 0 ? reader.GetFieldType(i) : typeof(string));
                result.Types[i] =
                    type == typeof(bool) ? ColumnType.Bit :
                    type == typeof(byte) ? ColumnType.TinyInt :
                    type == typeof(short) ? ColumnType.SmallInt :
                    type == typeof(int) ? ColumnType.Int :
                    type == typeof(long) ? (declared.StartsWith("bigint") || values.Any(v => v is long l && (l > int.MaxValue || l < int.MinValue)) ? ColumnType.BigInt : ColumnType.Int) :
                    type == typeof(double) || type == typeof(float) || type == typeof(decimal) ? ColumnType.Float :
                    type == typeof(DateTime) ? (declared.StartsWith("datetime2") ? ColumnType.DateTime2 : ColumnType.DateTime) :
                    type == typeof(byte[]) ? ColumnType.VarBinary :
                    ColumnType.NVarChar;
            }

            return result;
        }

        private static SqlError ToSqlError(SqliteException e)
        {
            var message = Regex.Replace(e.Message.Replace("SQLite error", ""), @"\s+", " ").Trim();
            var match = Regex.Match(message, @"no such table: \[?([^\s\]]+)");
            if (match.Success) return new SqlError(208, $"Invalid object name '{match.Groups[1].Value}'.");
            match = Regex.Match(message, @"no such column: \[?([^\s\]]+)");
            if (match.Success) return new SqlError(207, $"Invalid column name '{match.Groups[1].Value}'.");
            // Every unique failure gets 2627 here, while SQL Server reports a unique index
            // violation as 2601.
            if (message.Contains("UNIQUE constraint failed")) return new SqlError(2627, $"Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key ({message}).", 14);
            match = Regex.Match(message, @"table \[?([^\s\]]+)\]? already exists");
            if (match.Success) return new SqlError(2714, $"There is already an object named '{match.Groups[1].Value}' in the database.");
            return new SqlError(message.Contains("syntax error") ? 102 : 50000, message, 15);
        }

        /// <summary>
        /// Rewrites the T-SQL that SQLite does not take, outside string literals, quoted names and comments:
        /// getdate(), sys.databases, N'' literals, (max) lengths; in CREATE TABLE the character columns compare
        /// ignoring case, as under SQL Server's default collation.
        /// </summary>
        private sealed class Translator
        {
            private static readonly Regex Tokens = new Regex(@"'(?:[^']|'')*'|\[(?:[^\]]|\]\])*\]|""(?:[^""]|"""")*""|--[^\n]*|/\*.*?\*/", RegexOptions.Singleline);
            private static readonly Regex CreateTableParts = new Regex(@"\bCREATE\s+TABLE\b|\(|\)|\b(?:n?(?:var)?char|n?text)\b(?:\s*\(\s*\d+\s*\))?", RegexOptions.IgnoreCase);

            private readonly string _databases;
            private bool _inCreateTable;
            private int _depth;

            public Translator(IEnumerable<string> databases)
            {
                _databases = "(" + string.Join(" UNION ALL ", databases.Select(n => $"SELECT '{n.Replace("'", "''")}' AS name, 0 AS is_distributor")) + ")";
            }

            public string Translate(string sql)
            {
                var text = new StringBuilder();
                var position = 0;
                foreach (Match token in Tokens.Matches(sql))
                {
                    var code = Code(sql.Substring(position, token.Index - position));
                    if (token.Value[0] == '\'') code = Regex.Replace(code, @"(?<![\w@#$])N$", "");
                    text.Append(code).Append(token.Value);
                    position = token.Index + token.Length;
                }

                return text.Append(Code(sql.Substring(position))).ToString();
            }

            private string Code(string code)
            {
                // SQLite's 'now' is UTC, so getdate() gives UTC time here, unlike SQL Server,
                // which returns the server's local time.
                code = Regex.Replace(code, @"\bgetdate\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now')", RegexOptions.IgnoreCase);
                // This sys.databases has only the name and is_distributor columns, unlike SQL
                // Server's view with many more.
                code = Regex.Replace(code, @"\bsys\.databases\b", _databases, RegexOptions.IgnoreCase);
                code = Regex.Replace(code, @"\(\s*max\s*\)", "", RegexOptions.IgnoreCase);
                return CreateTableParts.Replace(code, m =>
                {
                    if (m.Value[0] == '(' || m.Value[0] == ')')
                    {
                        if (_inCreateTable && (_depth += m.Value[0] == '(' ? 1 : -1) == 0) _inCreateTable = false;
                        return m.Value;
                    }

                    if (m.Value.StartsWith("CREATE", StringComparison.OrdinalIgnoreCase))
                    {
                        _inCreateTable = true;
                        _depth = 0;
                        return m.Value;
                    }

                    // SQLite's NOCASE folds only ASCII letters, so other letters still compare by
                    // case here, unlike SQL Server's case-insensitive collation.
                    return _inCreateTable && _depth > 0 ? m.Value + " COLLATE NOCASE" : m.Value;
                });
            }
        }
    }
}
