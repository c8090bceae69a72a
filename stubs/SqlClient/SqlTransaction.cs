// Stand-in for SQL Server (System.Data.SqlClient): the transaction, a MySqlConnector
// transaction under SqlClient's name. See SqlConnection.cs.

using System.Data.Common;
using MySqlConnector;

namespace System.Data.SqlClient
{
	public sealed class SqlTransaction : DbTransaction
	{
		private readonly SqlConnection _connection;
		internal readonly MySqlTransaction Inner;

		// False once committed or rolled back; a command then no longer uses it.
		internal bool IsActive { get; private set; }

		internal SqlTransaction(SqlConnection connection, MySqlTransaction inner)
		{
			_connection = connection;
			Inner = inner;
			IsActive = true;
		}

		public new SqlConnection Connection => IsActive ? _connection : null;
		protected override DbConnection DbConnection => Connection;
		public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

		public override void Commit()
		{
			Inner.Commit();
			IsActive = false;
		}

		public override void Rollback()
		{
			Inner.Rollback();
			IsActive = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Inner.Dispose();
				IsActive = false;
			}
			base.Dispose(disposing);
		}
	}
}
