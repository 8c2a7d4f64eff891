/*
 * Holds one SQL Server connection, opened in the constructor and closed by Dispose, and runs raw
 * SQL text on it for row counts or filled tables.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Tallerel.Data
{
    /// <summary>
    /// One open SQL Server connection for running plain statements.
    /// </summary>
    public class SqlServerDatabase : IDisposable
    {
        private readonly SqlConnection _connection;

        public SqlServerDatabase(string connectionString)
        {
            _connection = new SqlConnection(connectionString);
            _connection.Open();
        }

        public int ExecuteNonQuery(string sql)
        {
            using (var command = new SqlCommand(sql, _connection))
            {
                // Returns the rows affected by the statement, or -1 for statements that report
                // none.
                return command.ExecuteNonQuery();
            }
        }

        public DataTable ExecuteQuery(string sql)
        {
            using (var command = new SqlCommand(sql, _connection))
            using (var adapter = new SqlDataAdapter(command))
            {
                var table = new DataTable();
                // Runs the query on the already open connection and loads every result row into
                // the table.
                adapter.Fill(table);
                return table;
            }
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
