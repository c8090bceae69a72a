// Stand-in for SQL Server (System.Data.SqlClient): the command. When it runs, the
// T-SQL text is translated into MariaDB's dialect (TSqlTranslator.cs) and executed through a
// MySqlConnector command carrying the same parameters. See SqlConnection.cs.

using System.Collections.Generic;
using System.Data.Common;
using MySqlConnector;

namespace System.Data.SqlClient
{
	public sealed class SqlCommand : DbCommand
	{
		private readonly SqlParameterCollection _parameters = new SqlParameterCollection();
		private SqlTransaction _transaction;

		public override string CommandText { get; set; } = "";
		public override int CommandTimeout { get; set; } = 30;
		public override CommandType CommandType { get; set; } = CommandType.Text;
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }

		public new SqlConnection Connection { get; set; }

		public new SqlParameterCollection Parameters => _parameters;

		// The transaction, until it is committed or rolled back.
		public new SqlTransaction Transaction
		{
			get { return _transaction != null && _transaction.IsActive ? _transaction : null; }
			set { _transaction = value; }
		}

		protected override DbConnection DbConnection
		{
			get { return Connection; }
			set { Connection = (SqlConnection)value; }
		}

		protected override DbParameterCollection DbParameterCollection => _parameters;

		protected override DbTransaction DbTransaction
		{
			get { return Transaction; }
			set { Transaction = (SqlTransaction)value; }
		}

		public override int ExecuteNonQuery()
		{
			using (MySqlCommand command = CreateMySqlCommand())
				return command.ExecuteNonQuery();
		}

		// The first column of the first row of the first result that has columns.
		public override object ExecuteScalar()
		{
			using (SqlDataReader reader = ExecuteReader())
				return reader.Read() ? reader.GetValue(0) : null;
		}

		public new SqlDataReader ExecuteReader()
		{
			return ExecuteReader(CommandBehavior.Default);
		}

		public new SqlDataReader ExecuteReader(CommandBehavior behavior)
		{
			return new SqlDataReader(CreateMySqlCommand().ExecuteReader(behavior));
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return ExecuteReader(behavior);
		}

		protected override DbParameter CreateDbParameter()
		{
			return new SqlParameter();
		}

		// Nothing to stop: closing the reader reads what is left.
		public override void Cancel()
		{
		}

		public override void Prepare()
		{
		}

		private MySqlCommand CreateMySqlCommand()
		{
			if (Connection == null)
				throw new InvalidOperationException("The command has no connection.");

			var referenced = new HashSet<string>();
			string sql = TSqlTranslator.Translate(CommandText, referenced);
			var command = new MySqlCommand(sql, Connection.Inner, Transaction?.Inner) { CommandTimeout = CommandTimeout };
			foreach (SqlParameter parameter in _parameters.Items)
			{
				string name = SqlParameterCollection.Normalize(parameter.ParameterName);
				if (parameter.Value == null)
				{
					if (referenced.Contains(name))
						throw new InvalidOperationException("The parameterized query expects the parameter '" + parameter.ParameterName + "', which was not supplied.");
					continue;
				}
				command.Parameters.AddWithValue(name, parameter.Value);
			}
			return command;
		}
	}
}
