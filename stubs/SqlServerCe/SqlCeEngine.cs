// Stands in for SQL Server Compact (System.Data.SqlServerCe): database maintenance, by SQLite.
using System;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Maintenance of one database file.
	/// </summary>
	public sealed class SqlCeEngine : IDisposable
	{
		private readonly string connectionString;

		/// <summary>
		/// The engine for the database of the connection string.
		/// </summary>
		public SqlCeEngine(string connectionString)
		{
			this.connectionString = connectionString;
		}

		/// <summary>
		/// Compacts the database in place (VACUUM); the argument is not used.
		/// </summary>
		public void Compact(string connectionString)
		{
			using (SqlCeConnection c = new SqlCeConnection(this.connectionString))
			{
				c.Open();
				SqlCeCommand cmd = c.CreateCommand();
				cmd.CommandText = "VACUUM";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Nothing to free.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
