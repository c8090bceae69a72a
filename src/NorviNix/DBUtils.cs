using System;
using System.Configuration;
using System.Data.SqlClient;

namespace NorviNix
{
	/// <summary>
	/// Connections and commands on the application database. The connection string is the
	/// "DBConnectionString" entry of web.config's connectionStrings, the same entry the pages
	/// use, and it is read without a request, so timers and background jobs can use it too.
	/// </summary>
	public static class DBUtils
	{
		/// <summary>
		/// The connection string of the application database.
		/// </summary>
		public static string _connStr
		{
			get
			{
				ConnectionStringSettings entry = ConfigurationManager.ConnectionStrings["DBConnectionString"];
				if (entry == null)
					throw new ConfigurationErrorsException("The connection string 'DBConnectionString' is missing from web.config.");
				return entry.ConnectionString;
			}
		}

		/// <summary>
		/// A new connection, not opened yet.
		/// </summary>
		public static SqlConnection GetNewConnection()
		{
			return new SqlConnection(_connStr);
		}

		/// <summary>
		/// A new connection, already opened. The caller closes it.
		/// </summary>
		public static SqlConnection GetNewOpenConnection()
		{
			SqlConnection conn = GetNewConnection();
			conn.Open();
			return conn;
		}

		/// <summary>
		/// A command with no text and no parameters. With no connection given (or null) it gets a
		/// new connection of its own, not opened yet; the caller opens and closes it.
		/// </summary>
		public static SqlCommand GetNewCommandObject(SqlConnection connection = null)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = connection ?? GetNewConnection();
			return cmd;
		}

		/// <summary>
		/// Runs a query on an open connection and returns the reader before its first row. The
		/// caller reads it and closes the connection.
		/// </summary>
		public static SqlDataReader ExecuteReader(SqlConnection conn, string sql)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;
			cmd.CommandText = sql;
			return cmd.ExecuteReader();
		}

		/// <summary>
		/// DBNull.Value for null, otherwise the value itself: a parameter whose value is null
		/// counts as not supplied.
		/// </summary>
		public static object NullToDBNull(object o)
		{
			return o ?? DBNull.Value;
		}
	}
}
