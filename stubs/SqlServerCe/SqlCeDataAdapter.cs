// Stands in for SQL Server Compact (System.Data.SqlServerCe): fills a DataTable from a query, by SQLite.
using System;
using System.Data;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Fills DataTables from a select command.
	/// </summary>
	public sealed class SqlCeDataAdapter
	{
		/// <summary>
		/// An adapter for the query on the connection.
		/// </summary>
		public SqlCeDataAdapter(string selectCommandText, SqlCeConnection selectConnection)
		{
			SelectCommand = new SqlCeCommand(selectCommandText, selectConnection);
		}

		/// <summary>
		/// The query, with its parameters.
		/// </summary>
		public SqlCeCommand SelectCommand { get; private set; }

		/// <summary>
		/// Adds the query's rows (and missing columns) to the table; returns the number of rows.
		/// </summary>
		public int Fill(DataTable dataTable)
		{
			return SqlCeException.Run(() => new SqliteDataAdapter(SelectCommand.Build()).Fill(dataTable));
		}
	}
}
