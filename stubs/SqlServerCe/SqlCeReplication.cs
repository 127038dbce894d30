// Stands in for SQL Server Compact merge replication (System.Data.SqlServerCe) and for the
// replication server: the publisher is a SQLite file on this machine, named by the environment
// variable GPSTRAINER_PUBLISHER (default: publisher.sqlite beside this dll). It is created on first use
// from GpsTrainer.schema.sql (found beside the program or this dll) and seeded with the sports, the
// racing categories and one account, login "demo" password "demo", not active.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	/// <summary>How AddSubscription treats the subscriber's database.</summary>
	public enum AddOption
	{
		/// <summary>The first synchronization creates the database file.</summary>
		CreateDatabase = 1
	}

	/// <summary>Validation after synchronizing (not done here).</summary>
	public enum ValidateType
	{
		/// <summary>Row counts only.</summary>
		RowCountOnly = 1
	}

	/// <summary>Called as a table's upload starts.</summary>
	public delegate void OnStartTableUpload(IAsyncResult ar, string tableName);
	/// <summary>Called as a table's download starts.</summary>
	public delegate void OnStartTableDownload(IAsyncResult ar, string tableName);
	/// <summary>Called with the percentage done.</summary>
	public delegate void OnSynchronization(IAsyncResult ar, int percentComplete);

	/// <summary>
	/// Merge replication between the device database and the local publisher. The publisher login
	/// must be an account of the publisher's Users. The device keeps its rows as of the last
	/// synchronization in tables of its own (created with the database); the courses, races,
	/// waypoints, positions, Download rows and the row of Users that it added or changed since then go
	/// up, unless the publisher changed the same row (the account's IsActive stays the server's), and
	/// the Download rows it dropped are dropped on the publisher. Then the device gets the login's
	/// Users row and Download rows, the courses, races, waypoints and positions they name, and the
	/// lookup tables.
	/// </summary>
	public sealed class SqlCeReplication : IDisposable
	{
		private const string SchemaFile = "GpsTrainer.schema.sql";
		/// <summary>The prefix of the device's tables that keep its rows as of the last synchronization.</summary>
		private const string Tracked = "__sysTracked";
		private static readonly object publisherLock = new object();
		private bool createDatabase;

		/// <summary>The server's URL (not used).</summary>
		public string InternetUrl { get; set; }
		/// <summary>The web login (not used).</summary>
		public string InternetLogin { get; set; }
		/// <summary>The web password (not used).</summary>
		public string InternetPassword { get; set; }
		/// <summary>The publisher's name (not used).</summary>
		public string Publisher { get; set; }
		/// <summary>The publisher's database (not used).</summary>
		public string PublisherDatabase { get; set; }
		/// <summary>The account login, checked against the publisher's Users.</summary>
		public string PublisherLogin { get; set; }
		/// <summary>The account password.</summary>
		public string PublisherPassword { get; set; }
		/// <summary>The publication (not used).</summary>
		public string Publication { get; set; }
		/// <summary>The subscriber's name (not used).</summary>
		public string Subscriber { get; set; }
		/// <summary>The device database's connection string.</summary>
		public string SubscriberConnectionString { get; set; }
		/// <summary>Validation (not done).</summary>
		public ValidateType Validate { get; set; }

		/// <summary>
		/// Subscribes; with CreateDatabase the next synchronization creates the device file.
		/// </summary>
		public void AddSubscription(AddOption addOption)
		{
			createDatabase = addOption == AddOption.CreateDatabase;
		}

		/// <summary>
		/// Synchronizes, calling the table and percent callbacks, then onSyncCompletion. It runs on the
		/// calling thread, so the result is already complete; EndSynchronize raises any failure.
		/// </summary>
		public IAsyncResult BeginSynchronize(AsyncCallback onSyncCompletion, OnStartTableUpload onStartTableUpload,
			OnStartTableDownload onStartTableDownload, OnSynchronization onSynchronization, object state)
		{
			SyncResult result = new SyncResult(state);
			try
			{
				lock (publisherLock)
					Merge(result, onStartTableUpload, onStartTableDownload, onSynchronization);
			}
			catch (Exception e)
			{
				result.Error = Wrap(e);
			}
			try
			{
				if (onSyncCompletion != null)
					onSyncCompletion(result);
			}
			catch (Exception e)
			{
				if (result.Error == null)
					result.Error = Wrap(e);
			}
			return result;
		}

		/// <summary>
		/// Ends a synchronization; throws its SqlCeException if it failed.
		/// </summary>
		public void EndSynchronize(IAsyncResult ar)
		{
			SqlCeException error = ((SyncResult)ar).Error;
			if (error != null)
				throw error;
		}

		/// <summary>
		/// Nothing to free.
		/// </summary>
		public void Dispose()
		{
		}

		private static SqlCeException Wrap(Exception e)
		{
			return e as SqlCeException ?? new SqlCeException("Synchronization failed: " + e.Message, 0, e);
		}

		private void Merge(IAsyncResult ar, OnStartTableUpload up, OnStartTableDownload down, OnSynchronization progress)
		{
			string publisher = Environment.GetEnvironmentVariable("GPSTRAINER_PUBLISHER");
			if (string.IsNullOrEmpty(publisher))
				publisher = Path.Combine(Path.GetDirectoryName(typeof(SqlCeReplication).Assembly.Location), "publisher.sqlite");
			using (SqliteConnection p = SqlCeConnection.Connect(publisher))
			{
				object password;
				using (SqliteCommand cmd = Command(p, "SELECT count(*) FROM sqlite_master WHERE name = 'Users'"))
				{
					if ((long)cmd.ExecuteScalar() == 0)
						Seed(p);
				}
				using (SqliteCommand cmd = Command(p, "SELECT Password FROM Users WHERE Login = ?", PublisherLogin))
					password = cmd.ExecuteScalar();
				if (password == null || password is DBNull || ((string)password).Trim() != PublisherPassword)
					throw new SqlCeException("Login failed for publisher login '" + PublisherLogin + "': unknown login or wrong password.", 29060);
			}
			string device = SqlCeConnection.PathOf(SubscriberConnectionString);
			if (!createDatabase && !File.Exists(device))
				throw new SqlCeException("The database file cannot be found. [ Data Source = " + device + " ]", 25046);
			string login = PublisherLogin;
			using (SqliteConnection c = SqlCeConnection.Connect(device))
			{
				if (createDatabase)
					Exec(c, Schema());
				Exec(c, "ATTACH DATABASE ? AS pub", publisher);
				using (SqliteTransaction t = c.BeginTransaction())
				{
					// Each upload changes the publisher by what the device added, changed or dropped since
					// the last synchronization; a row the publisher changed meanwhile keeps the publisher's.
					string[,] upload =
					{
						{ "Users", Changed("main", "Users"), "JOIN pub.Users p ON p.Login = m.Login WHERE m.Login = ? AND m.Login NOT IN (SELECT Login FROM " + Changed("pub", "Users") + ")", "" },
						{ "Course", Changed("main", "Course"), "WHERE m.CourseId NOT IN (SELECT CourseId FROM " + Changed("pub", "Course") + ")", "" },
						{ "Race", Changed("main", "Race"), "WHERE m.RaceId NOT IN (SELECT RaceId FROM " + Changed("pub", "Race") + ")", "" },
						{ "Waypoint", "main.Waypoint", "WHERE m.CourseId IN (SELECT CourseId FROM " + Changed("main", "Waypoint") + ")",
							"DELETE FROM pub.Waypoint WHERE CourseId IN (SELECT CourseId FROM " + Changed("main", "Waypoint") + ")" },
						{ "Position", "main.Position", "WHERE m.RaceID IN (SELECT RaceID FROM " + Changed("main", "Position") + ")",
							"DELETE FROM pub.Position WHERE RaceID IN (SELECT RaceID FROM " + Changed("main", "Position") + ")" },
						{ "DownloadCourse", Changed("main", "DownloadCourse"), "WHERE m.Login = ?",
							"DELETE FROM pub.DownloadCourse WHERE Login = ? AND CourseId IN (SELECT CourseId FROM main." + Tracked + "DownloadCourse EXCEPT SELECT CourseId FROM main.DownloadCourse)" },
						{ "DownloadRace", Changed("main", "DownloadRace"), "WHERE m.Login = ?",
							"DELETE FROM pub.DownloadRace WHERE Login = ? AND RaceId IN (SELECT RaceId FROM main." + Tracked + "DownloadRace EXCEPT SELECT RaceId FROM main.DownloadRace)" },
					};
					string[,] download =
					{
						{ "Users", "WHERE Login = ?" },
						{ "ActivityCodes", "" },
						{ "RacingCategories", "" },
						{ "DownloadCourse", "WHERE Login = ?" },
						{ "DownloadRace", "WHERE Login = ?" },
						{ "Course", "WHERE CourseId IN (SELECT CourseId FROM pub.DownloadCourse WHERE Login = ?)" },
						{ "Race", "WHERE RaceId IN (SELECT RaceId FROM pub.DownloadRace WHERE Login = ?)" },
						{ "Waypoint", "WHERE CourseId IN (SELECT CourseId FROM pub.DownloadCourse WHERE Login = ?)" },
						{ "Position", "WHERE RaceID IN (SELECT RaceId FROM pub.DownloadRace WHERE Login = ?)" },
					};
					for (int i = 0; i < upload.GetLength(0); i++)
						Exec(c, "CREATE TABLE IF NOT EXISTS main." + Tracked + upload[i, 0] + " AS SELECT * FROM main." + upload[i, 0] + " WHERE 0");
					int steps = upload.GetLength(0) + download.GetLength(0);
					for (int i = 0; i < upload.GetLength(0); i++)
					{
						if (up != null)
							up(ar, upload[i, 0]);
						if (upload[i, 3].Length > 0)
							Exec(c, upload[i, 3], login);
						Copy(c, upload[i, 0], upload[i, 1], "pub", upload[i, 2], login);
						if (progress != null)
							progress(ar, (i + 1) * 100 / steps);
					}
					for (int i = 0; i < download.GetLength(0); i++)
					{
						if (down != null)
							down(ar, download[i, 0]);
						Exec(c, "DELETE FROM main." + download[i, 0]);
						Copy(c, download[i, 0], "pub." + download[i, 0], "main", download[i, 1], login);
						if (progress != null)
							progress(ar, (upload.GetLength(0) + i + 1) * 100 / steps);
					}
					for (int i = 0; i < upload.GetLength(0); i++)
						Exec(c, "DELETE FROM main." + Tracked + upload[i, 0] + "; INSERT INTO main." + Tracked + upload[i, 0] + " SELECT * FROM main." + upload[i, 0]);
					t.Commit();
				}
				Exec(c, "DETACH DATABASE pub");
			}
		}

		/// <summary>
		/// The rows of the table in the device's ("main") or the publisher's ("pub") database that were
		/// added or changed since the device's last synchronization.
		/// </summary>
		private static string Changed(string database, string table)
		{
			return "(SELECT * FROM " + database + "." + table + " EXCEPT SELECT * FROM main." + Tracked + table + ")";
		}

		/// <summary>
		/// Copies the rows of a table, or of a query over it, between the attached databases by column
		/// name, replacing rows of the same primary key. The server's IsActive is kept.
		/// </summary>
		private static void Copy(SqliteConnection c, string table, string from, string to, string where, string login)
		{
			List<string> columns = new List<string>();
			using (SqliteCommand cmd = c.CreateCommand())
			{
				cmd.CommandText = "PRAGMA main.table_info(" + table + ")";
				using (SqliteDataReader r = cmd.ExecuteReader())
				{
					while (r.Read())
						columns.Add((string)r["name"]);
				}
			}
			string select = "m." + string.Join(", m.", columns).Replace("m.IsActive", where.StartsWith("JOIN") ? "p.IsActive" : "m.IsActive");
			Exec(c, "INSERT OR REPLACE INTO " + to + "." + table + " (" + string.Join(", ", columns) + ") SELECT " + select +
				" FROM " + from + " m " + where, login);
		}

		/// <summary>
		/// A command for the SQL; the i-th '?' takes values[i], or the last value when there are fewer.
		/// </summary>
		private static SqliteCommand Command(SqliteConnection c, string sql, params object[] values)
		{
			SqliteCommand cmd = c.CreateCommand();
			cmd.CommandText = sql;
			foreach (char ch in sql)
			{
				if (ch == '?')
					cmd.Parameters.Add(new SqliteParameter { Value = values[Math.Min(cmd.Parameters.Count, values.Length - 1)] });
			}
			return cmd;
		}

		private static void Exec(SqliteConnection c, string sql, params object[] values)
		{
			using (SqliteCommand cmd = Command(c, sql, values))
				cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// The CREATE TABLE statements shipped with the program.
		/// </summary>
		private static string Schema()
		{
			foreach (string dir in new string[] { AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(typeof(SqlCeReplication).Assembly.Location) })
			{
				if (File.Exists(Path.Combine(dir, SchemaFile)))
					return File.ReadAllText(Path.Combine(dir, SchemaFile));
			}
			throw new SqlCeException(SchemaFile + " not found beside the program.", 0);
		}

		/// <summary>
		/// Creates the publisher's tables and its own data: sports, racing categories, the demo account.
		/// </summary>
		private static void Seed(SqliteConnection p)
		{
			using (SqliteTransaction t = p.BeginTransaction())
			{
				Exec(p, Schema());
				string[] sports = { "Cycling", "Mountain Biking", "Running", "Trail Running", "Race Walking", "Rowing", "XCountry Classic", "XCountry Skate" };
				for (int i = 0; i < sports.Length; i++)
					Exec(p, "INSERT INTO ActivityCodes(ActKey, ActValue) VALUES(?,?)", i + 1, sports[i]);
				for (int i = 1; i <= 5; i++)
					Exec(p, "INSERT INTO RacingCategories(CatKey, CatValue, Sex) VALUES(?,?,?)", i, "Cat " + i, "M");
				for (int i = 1; i <= 4; i++)
					Exec(p, "INSERT INTO RacingCategories(CatKey, CatValue, Sex) VALUES(?,?,?)", 5 + i, "Women Cat " + i, "F");
				Exec(p, "INSERT INTO Users(Login, FirstName, LastName, Street, City, State, Email, Password, Sex, BirthDate, RacingCategory, IsActive) VALUES(?,?,?,?,?,?,?,?,?,?,?,?)",
					"demo", "Demo", "User", "", "", "", "demo@example.com", "demo", "M", new DateTime(1970, 1, 1), 5, false);
				t.Commit();
			}
		}

		/// <summary>
		/// A synchronization's result; complete when BeginSynchronize returns.
		/// </summary>
		private sealed class SyncResult : IAsyncResult
		{
			internal SqlCeException Error;

			internal SyncResult(object state)
			{
				AsyncState = state;
			}

			public object AsyncState { get; private set; }
			public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
			public bool CompletedSynchronously { get { return true; } }
			public bool IsCompleted { get { return true; } }
		}
	}
}
