// Stands in for SQL Server Compact (System.Data.SqlServerCe): commands and their positional
// parameters, handed to SQLite through Mono.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// An SQL statement; each '?' takes the next parameter in the order they were added.
	/// </summary>
	public sealed class SqlCeCommand
	{
		private static readonly Regex deleteWithoutFrom = new Regex(@"^\s*delete\s+(?!from\b)", RegexOptions.IgnoreCase);
		private readonly SqlCeConnection connection;
		private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

		internal SqlCeCommand(string commandText, SqlCeConnection connection)
		{
			CommandText = commandText;
			this.connection = connection;
		}

		/// <summary>
		/// The SQL text.
		/// </summary>
		public string CommandText { get; set; }

		/// <summary>
		/// The parameters, bound in the order added.
		/// </summary>
		public SqlCeParameterCollection Parameters
		{
			get { return parameters; }
		}

		/// <summary>
		/// Runs the statement and returns the number of rows changed.
		/// </summary>
		public int ExecuteNonQuery()
		{
			return SqlCeException.Run(() =>
			{
				using (SqliteCommand c = Build())
					return c.ExecuteNonQuery();
			});
		}

		/// <summary>
		/// Runs the query and returns a reader over its rows.
		/// </summary>
		public SqlCeDataReader ExecuteReader()
		{
			return SqlCeException.Run(() => new SqlCeDataReader(Build().ExecuteReader()));
		}

		/// <summary>
		/// The SQLite command for this statement; SQL Server's "DELETE table" becomes "DELETE FROM table".
		/// </summary>
		internal SqliteCommand Build()
		{
			SqliteCommand c = connection.Inner.CreateCommand();
			c.CommandText = deleteWithoutFrom.Replace(CommandText, "DELETE FROM ");
			foreach (SqlCeParameter p in parameters.List)
				c.Parameters.Add(new SqliteParameter { Value = p.Value ?? DBNull.Value });
			return c;
		}
	}

	/// <summary>
	/// A statement parameter; only its name (for lookup) and value count.
	/// </summary>
	public sealed class SqlCeParameter
	{
		internal readonly string Name;

		/// <summary>
		/// A parameter of the given name and type.
		/// </summary>
		public SqlCeParameter(string parameterName, SqlDbType dbType)
		{
			Name = parameterName;
		}

		/// <summary>
		/// A parameter of the given name, type and size.
		/// </summary>
		public SqlCeParameter(string parameterName, SqlDbType dbType, int size) : this(parameterName, dbType)
		{
		}

		/// <summary>
		/// A parameter of the given name and value.
		/// </summary>
		public SqlCeParameter(string parameterName, object value)
		{
			Name = parameterName;
			Value = value;
		}

		/// <summary>
		/// The value bound; null binds NULL.
		/// </summary>
		public object Value { get; set; }
	}

	/// <summary>
	/// The parameters of a command, in the order added.
	/// </summary>
	public sealed class SqlCeParameterCollection
	{
		internal readonly List<SqlCeParameter> List = new List<SqlCeParameter>();

		/// <summary>
		/// Adds a parameter and returns it.
		/// </summary>
		public SqlCeParameter Add(SqlCeParameter value)
		{
			List.Add(value);
			return value;
		}

		/// <summary>
		/// The first parameter of the given name (case-insensitive).
		/// </summary>
		public SqlCeParameter this[string parameterName]
		{
			get
			{
				SqlCeParameter p = List.Find(x => string.Equals(x.Name, parameterName, StringComparison.OrdinalIgnoreCase));
				if (p == null)
					throw new IndexOutOfRangeException(parameterName);
				return p;
			}
		}
	}
}
