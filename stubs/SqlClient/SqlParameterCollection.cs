// Stand-in for SQL Server (System.Data.SqlClient): the parameters of a command.
// Names are compared without regard to case and with or without the leading '@', as SQL Server
// does. See SqlConnection.cs.

using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.SqlClient
{
	public sealed class SqlParameterCollection : DbParameterCollection
	{
		internal readonly List<SqlParameter> Items = new List<SqlParameter>();

		// "@name" in lower case, the form the command sends to MariaDB.
		internal static string Normalize(string name)
		{
			return "@" + (name ?? "").TrimStart('@').ToLowerInvariant();
		}

		/// <summary>
		/// Both Add methods append whatever they are given, including null or a parameter already
		/// held by another collection. SqlClient throws for both. It also names an unnamed
		/// parameter "Parameter1", "Parameter2" and so on, which this stub does not do.
		/// </summary>
		public SqlParameter Add(SqlParameter value)
		{
			Items.Add(value);
			return value;
		}

		public SqlParameter AddWithValue(string parameterName, object value)
		{
			return Add(new SqlParameter(parameterName, value));
		}

		public override int Add(object value)
		{
			Items.Add((SqlParameter)value);
			return Items.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (object value in values)
				Add(value);
		}

		public override void Clear()
		{
			Items.Clear();
		}

		public override bool Contains(object value) => Items.Contains(value as SqlParameter);
		public override bool Contains(string value) => IndexOf(value) >= 0;
		public override int IndexOf(object value) => Items.IndexOf(value as SqlParameter);
		public override int IndexOf(string parameterName) => Items.FindIndex(p => Normalize(p.ParameterName) == Normalize(parameterName));
		public override void Insert(int index, object value) => Items.Insert(index, (SqlParameter)value);
		public override void Remove(object value) => Items.Remove((SqlParameter)value);
		public override void RemoveAt(int index) => Items.RemoveAt(index);
		public override void RemoveAt(string parameterName) => Items.RemoveAt(IndexOfExisting(parameterName));
		public override int Count => Items.Count;
		public override bool IsFixedSize => false;
		public override bool IsReadOnly => false;
		public override bool IsSynchronized => false;
		public override object SyncRoot => Items;
		public override IEnumerator GetEnumerator() => Items.GetEnumerator();
		public override void CopyTo(Array array, int index) => ((ICollection)Items).CopyTo(array, index);
		protected override DbParameter GetParameter(int index) => Items[index];
		protected override DbParameter GetParameter(string parameterName) => Items[IndexOfExisting(parameterName)];
		protected override void SetParameter(int index, DbParameter value) => Items[index] = (SqlParameter)value;
		protected override void SetParameter(string parameterName, DbParameter value) => Items[IndexOfExisting(parameterName)] = (SqlParameter)value;

		private int IndexOfExisting(string parameterName)
		{
			int index = IndexOf(parameterName);
			if (index < 0)
				throw new IndexOutOfRangeException("An SqlParameter with ParameterName '" + parameterName + "' is not contained by this SqlParameterCollection.");
			return index;
		}
	}
}
