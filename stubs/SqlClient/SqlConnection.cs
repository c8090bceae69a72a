// Stand-in for SQL Server (System.Data.SqlClient): the connection.
// The application was written for SQL Server; here MariaDB stands in for it. These classes keep
// the SqlClient names the code uses and hand the work on to MySqlConnector. The connection string
// (web.config "DBConnectionString") is a MySqlConnector connection string. Only the members the
// code and Dapper call are here; the SQL is translated by TSqlTranslator when a command runs.

using System.Data.Common;
using MySqlConnector;

namespace System.Data.SqlClient
{
	public sealed class SqlConnection : DbConnection
	{
		internal readonly MySqlConnection Inner;

		public SqlConnection()
			: this("")
		{
		}

		public SqlConnection(string connectionString)
		{
			Inner = new MySqlConnection(connectionString);
		}

		public override string ConnectionString
		{
			get { return Inner.ConnectionString; }
			set { Inner.ConnectionString = value; }
		}

		public override string Database => Inner.Database;
		public override string DataSource => Inner.DataSource;
		public override string ServerVersion => Inner.ServerVersion;
		public override ConnectionState State => Inner.State;

		public override void Open()
		{
			Inner.Open();
		}

		public override void Close()
		{
			Inner.Close();
		}

		public new SqlTransaction BeginTransaction()
		{
			return new SqlTransaction(this, Inner.BeginTransaction());
		}

		public new SqlCommand CreateCommand()
		{
			return new SqlCommand { Connection = this };
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return new SqlTransaction(this, Inner.BeginTransaction(isolationLevel));
		}

		protected override DbCommand CreateDbCommand()
		{
			return CreateCommand();
		}

		public override void ChangeDatabase(string databaseName)
		{
			Inner.ChangeDatabase(databaseName);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
