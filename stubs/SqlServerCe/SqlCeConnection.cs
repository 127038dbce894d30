// Stands in for SQL Server Compact (System.Data.SqlServerCe): a connection to a database file,
// handed to SQLite through Mono.Data.Sqlite.
using System;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// A connection to a database file. Of the connection string only the Data Source counts.
	/// </summary>
	public sealed class SqlCeConnection : IDisposable
	{
		private readonly string path;
		internal SqliteConnection Inner;

		/// <summary>
		/// Takes "Data Source = path; password=...; temp file directory=...".
		/// </summary>
		public SqlCeConnection(string connectionString)
		{
			path = PathOf(connectionString);
		}

		/// <summary>
		/// Open or Closed.
		/// </summary>
		public ConnectionState State
		{
			get { return Inner == null ? ConnectionState.Closed : Inner.State; }
		}

		/// <summary>
		/// Opens the file; a missing file fails.
		/// </summary>
		public void Open()
		{
			if (!File.Exists(path))
				throw new SqlCeException("The database file cannot be found. [ Data Source = " + path + " ]", 25046);
			Inner = SqlCeException.Run(() => Connect(path));
		}

		/// <summary>
		/// Closes the connection.
		/// </summary>
		public void Close()
		{
			if (Inner != null)
				Inner.Close();
		}

		/// <summary>
		/// Closes the connection and frees it.
		/// </summary>
		public void Dispose()
		{
			if (Inner != null)
				Inner.Dispose();
			Inner = null;
		}

		/// <summary>
		/// A new command on this connection.
		/// </summary>
		public SqlCeCommand CreateCommand()
		{
			return new SqlCeCommand(null, this);
		}

		/// <summary>
		/// The file named by the Data Source of a connection string, with '\' read as '/'.
		/// </summary>
		internal static string PathOf(string connectionString)
		{
			foreach (string part in (connectionString ?? "").Split(';'))
			{
				int eq = part.IndexOf('=');
				if (eq > 0 && part.Substring(0, eq).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
					return part.Substring(eq + 1).Trim().Replace('\\', '/');
			}
			return "";
		}

		/// <summary>
		/// Opens (and creates if missing) the SQLite file; times are stored as ticks.
		/// </summary>
		internal static SqliteConnection Connect(string file)
		{
			SqliteConnection c = new SqliteConnection("Data Source=" + file + ";DateTimeFormat=Ticks");
			c.Open();
			return c;
		}
	}
}
