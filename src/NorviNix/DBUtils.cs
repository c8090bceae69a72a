/*
 * Builds SQL Server connections and commands from the "DBConnectionString" entry in the
 * application's connection strings. The caller owns every connection, command and reader returned
 * and must dispose them.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace NorviNix
{
	public static class DBUtils
	{
		public static string _connStr
		{
			get
			{
				return ConfigurationManager.ConnectionStrings["DBConnectionString"].ConnectionString;
			}
		}

		public static SqlConnection GetNewConnection()
		{
			return new SqlConnection(_connStr);
		}

		public static SqlConnection GetNewOpenConnection()
		{
			SqlConnection conn = GetNewConnection();
			conn.Open();
			return conn;
		}

		/// <summary>
		/// With no connection passed, the command gets a new, unopened connection that the caller
		/// must open and later dispose.
		/// </summary>
		public static SqlCommand GetNewCommandObject(SqlConnection connection = null)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = connection ?? GetNewConnection();
			return cmd;
		}

		public static SqlDataReader ExecuteReader(SqlConnection conn, string sql)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;
			cmd.CommandText = sql;
			// The command is not disposed here, and the connection stays open until the caller
			// closes it.
			return cmd.ExecuteReader();
		}

		/// <summary>
		/// Turns null into DBNull.Value for use as a parameter value, because a parameter whose
		/// Value is null counts as not supplied and fails when the query uses it.
		/// </summary>
		public static object NullToDBNull(object o)
		{
			return o ?? DBNull.Value;
		}
	}
}
