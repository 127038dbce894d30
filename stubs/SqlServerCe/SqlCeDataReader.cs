// Stands in for SQL Server Compact (System.Data.SqlServerCe): a forward-only reader over SQLite rows.
using System;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Reads the rows of a query; values come back as the CLR types of the declared column types.
	/// </summary>
	public sealed class SqlCeDataReader
	{
		private readonly SqliteDataReader reader;

		internal SqlCeDataReader(SqliteDataReader reader)
		{
			this.reader = reader;
		}

		/// <summary>
		/// Moves to the next row; false after the last.
		/// </summary>
		public bool Read()
		{
			return SqlCeException.Run(() => reader.Read());
		}

		/// <summary>
		/// Closes the reader.
		/// </summary>
		public void Close()
		{
			SqlCeException.Run(() =>
			{
				reader.Close();
				return 0;
			});
		}

		/// <summary>
		/// The value of a column of the current row (DBNull for NULL).
		/// </summary>
		public object this[int ordinal]
		{
			get { return SqlCeException.Run(() => reader.GetValue(ordinal)); }
		}

		/// <summary>
		/// The value of the named column of the current row (DBNull for NULL).
		/// </summary>
		public object this[string name]
		{
			get { return this[GetOrdinal(name)]; }
		}

		/// <summary>
		/// The index of the named column, case-insensitive.
		/// </summary>
		public int GetOrdinal(string name)
		{
			for (int i = 0; i < reader.FieldCount; i++)
			{
				if (string.Equals(reader.GetName(i), name, StringComparison.OrdinalIgnoreCase))
					return i;
			}
			throw new IndexOutOfRangeException(name);
		}

		/// <summary>
		/// True if the column of the current row is NULL.
		/// </summary>
		public bool IsDBNull(int ordinal)
		{
			return SqlCeException.Run(() => reader.IsDBNull(ordinal));
		}
	}
}
