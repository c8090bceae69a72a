// Stand-in for SQL Server (System.Data.SqlClient): a parameter, held here and copied
// to a MySqlConnector parameter when the command runs. See SqlConnection.cs.

using System.Data.Common;

namespace System.Data.SqlClient
{
	public sealed class SqlParameter : DbParameter
	{
		public SqlParameter()
		{
		}

		public SqlParameter(string parameterName, object value)
		{
			ParameterName = parameterName;
			Value = value;
		}

		public SqlParameter(string parameterName, SqlDbType dbType)
		{
			ParameterName = parameterName;
			SqlDbType = dbType;
		}

		public SqlParameter(string parameterName, SqlDbType dbType, int size)
			: this(parameterName, dbType)
		{
			Size = size;
		}

		// Kept as given; MariaDB gets the value with the type the value has.
		public SqlDbType SqlDbType { get; set; } = SqlDbType.NVarChar;

		public override DbType DbType { get; set; } = DbType.String;
		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; } = "";
		public override int Size { get; set; }
		public override string SourceColumn { get; set; } = "";
		public override bool SourceColumnNullMapping { get; set; }
		public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

		// null means "not supplied" (as in SqlClient); DBNull.Value is NULL.
		public override object Value { get; set; }

		public override void ResetDbType()
		{
			DbType = DbType.String;
		}
	}
}
