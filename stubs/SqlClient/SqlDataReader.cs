// Stand-in for SQL Server (System.Data.SqlClient): the data reader, over a MySqlConnector reader.
// Values come out with the types SQL Server gives: MariaDB's BIGINT results (COUNT(...),
// LAST_INSERT_ID(), integer literals) and unsigned integers are returned as int, the type of
// every id and count in this database. BOOLEAN (TINYINT(1)) columns already come back as bool.
// GetFieldType and GetSchemaTable report the same types, for DataTable.Load, data binding and
// Dapper. See SqlConnection.cs.

using System.Collections;
using System.Data.Common;
using MySqlConnector;

namespace System.Data.SqlClient
{
	public sealed class SqlDataReader : DbDataReader
	{
		private readonly MySqlDataReader _inner;
		private Type[] _types;

		internal SqlDataReader(MySqlDataReader inner)
		{
			_inner = inner;
			SkipResultsWithoutColumns(true);
		}

		// As in SqlClient, the results of INSERT/UPDATE/DELETE in a batch are passed over.
		private bool SkipResultsWithoutColumns(bool more)
		{
			while (more && _inner.FieldCount == 0)
				more = _inner.NextResult();
			_types = null;
			return more;
		}

		private static Type ClientType(Type type)
		{
			return type == typeof(long) || type == typeof(ulong) || type == typeof(uint) ? typeof(int) : type;
		}

		public override Type GetFieldType(int ordinal)
		{
			if (_types == null)
			{
				_types = new Type[_inner.FieldCount];
				for (int i = 0; i < _types.Length; i++)
					_types[i] = ClientType(_inner.GetFieldType(i));
			}
			return _types[ordinal];
		}

		public override object GetValue(int ordinal)
		{
			object value = _inner.GetValue(ordinal);
			if (value is DBNull || value is int || GetFieldType(ordinal) != typeof(int))
				return value;
			return Convert.ToInt32(value);
		}

		public override int GetValues(object[] values)
		{
			int count = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < count; i++)
				values[i] = GetValue(i);
			return count;
		}

		public override DataTable GetSchemaTable()
		{
			// DataTable.Load asks for key information. SqlClient gives none without
			// CommandBehavior.KeyInfo, so no key, uniqueness, length or null constraint is passed
			// on: a join that repeats a key must still load.
			DataTable schema = _inner.GetSchemaTable();
			if (schema == null)
				return null;
			foreach (DataRow row in schema.Rows)
			{
				row["DataType"] = GetFieldType(Convert.ToInt32(row["ColumnOrdinal"]));
				row["IsKey"] = false;
				row["IsUnique"] = false;
				row["AllowDBNull"] = true;
				row["IsReadOnly"] = false;
				row["ColumnSize"] = -1;
			}
			return schema;
		}

		public override bool Read() => _inner.Read();
		public override bool NextResult() => SkipResultsWithoutColumns(_inner.NextResult());
		public override void Close() => _inner.Close();
		public override bool HasRows => _inner.HasRows;
		public override bool IsClosed => _inner.IsClosed;
		public override int RecordsAffected => _inner.RecordsAffected;
		public override int Depth => 0;
		public override int FieldCount => _inner.FieldCount;
		public override object this[int ordinal] => GetValue(ordinal);
		public override object this[string name] => GetValue(GetOrdinal(name));
		public override string GetName(int ordinal) => _inner.GetName(ordinal);
		public override int GetOrdinal(string name) => _inner.GetOrdinal(name);
		public override string GetDataTypeName(int ordinal) => _inner.GetDataTypeName(ordinal);
		public override bool IsDBNull(int ordinal) => _inner.IsDBNull(ordinal);
		public override IEnumerator GetEnumerator() => new DbEnumerator(this);

		public override bool GetBoolean(int ordinal) => (bool)GetValue(ordinal);
		public override byte GetByte(int ordinal) => (byte)GetValue(ordinal);
		public override char GetChar(int ordinal) => (char)GetValue(ordinal);
		public override DateTime GetDateTime(int ordinal) => (DateTime)GetValue(ordinal);
		public override decimal GetDecimal(int ordinal) => (decimal)GetValue(ordinal);
		public override double GetDouble(int ordinal) => (double)GetValue(ordinal);
		public override float GetFloat(int ordinal) => (float)GetValue(ordinal);
		public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);
		public override short GetInt16(int ordinal) => (short)GetValue(ordinal);
		public override int GetInt32(int ordinal) => (int)GetValue(ordinal);
		public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal));
		public override string GetString(int ordinal) => (string)GetValue(ordinal);
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
