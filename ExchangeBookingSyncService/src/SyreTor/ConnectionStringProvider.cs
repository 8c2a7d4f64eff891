/*
 * Holds a connection string resolved once at construction through GitConnectionStringParser. By
 * default it reads the "dbConnectionString" config entry, and null is rejected with
 * ArgumentNullException.
 */
using System;
using System.Configuration;

namespace SyreTor
{
	public class ConnectionStringProvider
	{
		private readonly string _connectionString;

		public ConnectionStringProvider(string connectionString)
		{
		    _connectionString = Data.GitConnectionStringParser.Parse(connectionString ?? throw new ArgumentNullException(nameof(connectionString)), true);
		}

		public ConnectionStringProvider() : this(ConfigurationManager.ConnectionStrings["dbConnectionString"].ConnectionString)
		{
		}
		
		public string ConnectionString => _connectionString;
	}
}
