/*
 * Stores GPS training data in a local SQL Server Compact database and derives lap, split and
 * waypoint values from it: courses with their waypoints, races with their recorded positions,
 * users, and category lookup tables. Every query goes through one static connection, sqlConn. Each
 * method first reopens it on demand with Open() and then uses it inside lock(sqlConnLock). Close()
 * drops the connection so that replication, compaction, file deletion or a login switch can work
 * on the file. The database file is named after the current user's login, so changing that login
 * and reopening sends all later calls to another file. Most SQL errors are caught and handed to
 * ShowErrors, which reports them through Globals.CurrentRunState, and the method then returns an
 * empty or default result.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.Common;
using System.Data.Sql;
using GeoFramework;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using CalraNia.GpsTrainer.com.gpstrainer.www;
using System.Globalization;
using static CalraNia.GpsTrainer.Logging;
using Microsoft.Win32;
using System.Collections.ObjectModel;

using GeoFramework.Gps;
using GeoFramework.Gps.Nmea;
namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Summary description for DataLayer.
	/// </summary>
	public sealed class DataLayer
    {
        /// <summary>
        /// The single connection shared by every query here. Open() replaces it when it is missing
        /// or no longer open, and ImportCourse briefly swaps another database's connection into it.
        /// </summary>
        static SqlCeConnection		sqlConn;
        /// <summary>
        /// Set only after a connection opened successfully. Close() clears it, and so does Open()
        /// when it finds the connection no longer open. Open() builds a new connection only while
        /// this is false.
        /// </summary>
        static bool					open = false;
		/// <summary>
		/// Serializes use of sqlConn across threads. The methods call Open() before taking the
		/// lock. Monitor locks are re-entrant, so a method holding the lock can call other
		/// DataLayer methods that lock it again on the same thread.
		/// </summary>
		static object				sqlConnLock = new object();
		/// <summary>
		/// Private, so no instance can be created from outside the class.
		/// </summary>
		private DataLayer()
		{
		}

		/// <summary>
		/// Recomputes the lap count of each course that Courses() returns and writes it back with
		/// UpdateCourseLaps. Courses() filters on DownloadCourse, so only courses with such a row
		/// are visited.
		/// </summary>
		public static void UpdateLaps()
		{
			foreach(Course c in Courses())
			{
				c.Laps = NumberLaps(c);
				UpdateCourseLaps(c);
			}
		}

		/// <summary>
		/// Counts laps as the number of times the course's first race passes the finish position,
		/// plus one for the final finish. The search window starts 10 s after the start and ends 10
		/// s before the finish, so neither the start moment nor the recorded finish counts as a
		/// crossing. Example: crossings found at 12:00 and 24:10 leave laps = 2, and the method
		/// returns 3; a race that never passes the finish in between returns 1. A null course
		/// returns 0.
		/// </summary>
		public static int NumberLaps(Course c)
		{
			if (c == null)
				return 0;
			Race r = c.Races[0];
			int laps = 0;
			DateTime low = r.StartTime.Add(TimeSpan.FromSeconds(10.0));
			DateTime max = r.FinishTime.Subtract(TimeSpan.FromSeconds(10.0));
			while (true)
			{
				// high and max are both the window end, and the quit distance is zero. Find
				// returns DateTime.MinValue when no pair of positions in [low, max] interpolates
				// to the finish position, and that ends the loop.
				DateTime finish = Find(r, (double)r.Course.FinishPosition.Latitude,
					   (double)r.Course.FinishPosition.Longitude, 
					   ref low, max, max, Distance.FromMeters(0));
			
				if (finish == DateTime.MinValue)
					break;
				laps++;
				// low moves 10 s past the crossing, which replaces the segment start that Find
				// wrote into it. This keeps the same crossing from being found again on the next
				// pass.
				low = finish.Add(TimeSpan.FromSeconds(10.0));
			}
			return laps + 1;

		}

		/// <summary>
		/// Builds one Lap per finish-line crossing, each timed from the previous crossing (or the
		/// race start) to this one, then adds a last lap from the final crossing to FinishTime.
		/// Example: start 0:00, crossings at 10:00 and 20:30, finish 31:00 give lap 1 = 10:00, lap
		/// 2 = 10:30, lap 3 = 10:30. With no crossing it returns a single lap as long as the whole
		/// race. It uses the same 10-second windows as NumberLaps, so for the same race the list
		/// length equals that count.
		/// </summary>
		public static List<Lap> FindLapTimes(Race r)
		{
			List<Lap> laps = new List<Lap>();
			int index = 0;
			DateTime low = r.StartTime.Add(TimeSpan.FromSeconds(10.0));
			DateTime max = r.FinishTime.Subtract(TimeSpan.FromSeconds(10.0));
			// lastTime starts at the race start, not at low (which is 10 s later), so the first
			// lap is measured from the real start.
			DateTime lastTime = r.StartTime;
			while (true)
			{
				DateTime finish = Find(r, (double)r.Course.FinishPosition.Latitude,
					                   (double)r.Course.FinishPosition.Longitude, 
					                   ref low, max, max, Distance.FromMeters(0));
			
				if (finish == DateTime.MinValue)
					break;
				low = finish.Add(TimeSpan.FromSeconds(10.0));
				index++;
				laps.Add(new Lap(index, finish.Subtract(lastTime)));
				lastTime = finish;
			}
			// index + 1 numbers the final lap, the one after the last crossing.
			laps.Add(new Lap(index + 1,r.FinishTime.Subtract(lastTime)));
			return laps;
		}

		/// <summary>
		/// Removes only the race's DownloadRace row; the Race and Position rows stay. Races(Course)
		/// joins on DownloadRace, so the race no longer appears in that list afterwards. A null
		/// race does nothing.
		/// </summary>
		public static void MoveRaceToServer(Race r)
		{
			if (r == null)
				return;
			try
			{			
				Open();
				int n;

				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "DELETE FROM DownloadRace where RaceID = ?";
					// SQL Server Compact binds ? placeholders by position, so the parameter name
					// here only serves as a key for setting its value.
					cmd.Parameters.Add(new SqlCeParameter("Guid", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["Guid"].Value = r.RaceId;
					n = cmd.ExecuteNonQuery();
				}
					
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
		}
		
		/// <summary>
		/// Deletes the race and its positions only when its Publish flag is 0, then deletes its
		/// DownloadRace row whether or not the race row went. The same command and its single
		/// parameter are reused for all three statements, so each statement must keep exactly one
		/// ?, bound to the race id.
		/// </summary>
		public static void DeleteRace(Race r)
		{
			if (r == null)
				return;
			try
			{			
				Open();
				int n;

				SqlCeCommand cmd;
				lock (sqlConnLock)
				{
					cmd = sqlConn.CreateCommand();
					cmd.CommandText = "DELETE FROM Race where RaceID = ? AND Publish=0";
					cmd.Parameters.Add(new SqlCeParameter("Guid", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["Guid"].Value = r.RaceId;
					n = cmd.ExecuteNonQuery();
					// n counts the Race rows removed. Positions are deleted only when the race
					// itself was, so a published race keeps its track.
					if (n > 0)
					{
						cmd.CommandText = "DELETE FROM Position where RaceID = ?";
						n = cmd.ExecuteNonQuery();
					}

					cmd.CommandText = "DELETE FROM DownloadRace where RaceID = ?";
					n = cmd.ExecuteNonQuery();
				}
					
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
		}
		
		/// <summary>
		/// Writes the race with Publish = 0 and then a DownloadRace row linking r.Login to it, in
		/// that order and under one lock; without the second row Races(Course) would not return the
		/// race. Elapsed and goal times are stored as tick counts and distances in kilometres.
		/// r.Course must be set, because its CourseId is written. A null race does nothing.
		/// </summary>
		public static void InsertRace(Race r)
		{
			if (r == null)
				return;
			try
			{			
				Open();

				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					// Parameters are added in the order of the column list below, and that order
					// is what binds them to the ? placeholders. Adding or moving a column means
					// moving its parameter to the same position.
					cmd.Parameters.Add(new SqlCeParameter("ElapsedTime", System.Data.SqlDbType.BigInt));
					cmd.Parameters["ElapsedTime"].Value = r.ElapsedTime.Ticks;
					cmd.Parameters.Add(new SqlCeParameter("CourseID", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["CourseID"].Value = r.Course.CourseId;
					cmd.Parameters.Add(new SqlCeParameter("RaceId", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["RaceId"].Value = r.RaceId;
					cmd.Parameters.Add(new SqlCeParameter("Comments", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["Comments"].Value = r.Comments;
					cmd.Parameters.Add(new SqlCeParameter("GoalTimeTicks", System.Data.SqlDbType.BigInt));
					cmd.Parameters["GoalTimeTicks"].Value = r.GoalTime.Ticks;
					cmd.Parameters.Add(new SqlCeParameter("StartTime", System.Data.SqlDbType.DateTime));
					cmd.Parameters["StartTime"].Value = r.StartTime;
					cmd.Parameters.Add(new SqlCeParameter("FinishTime", System.Data.SqlDbType.DateTime));
					cmd.Parameters["FinishTime"].Value = r.FinishTime;
					cmd.Parameters.Add(new SqlCeParameter("DistanceKM", System.Data.SqlDbType.Float));
					cmd.Parameters["DistanceKM"].Value = r.ElapsedDistance.ToKilometers().Value;
					cmd.Parameters.Add(new SqlCeParameter("AltitudeGainKM", System.Data.SqlDbType.Float));
					cmd.Parameters["AltitudeGainKM"].Value = r.AltitudeGain.ToKilometers().Value;
					cmd.Parameters.Add(new SqlCeParameter("AltitudeLossKM", System.Data.SqlDbType.Float));
					cmd.Parameters["AltitudeLossKM"].Value = r.AltitudeLoss.ToKilometers().Value; 
					cmd.Parameters.Add(new SqlCeParameter("TargetRaceId", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["TargetRaceId"].Value = r.TargetRaceId;
					cmd.Parameters.Add(new SqlCeParameter("Login", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["Login"].Value = r.Login;
					
					cmd.CommandText = "INSERT INTO Race(ElapsedTimeTicks, CourseID, RaceId, Comments, GoalTimeTicks, StartTime, FinishTime, DistanceKM, AltitudeGainKM, AltitudeLossKM, TargetRaceId, Login, Publish) VALUES(?,?,?,?,?,?,?,?,?,?,?,?,0)";
					cmd.ExecuteNonQuery();
					
					// A fresh command is used so the twelve parameters of the first statement are
					// not bound to this two-placeholder insert.
					cmd = sqlConn.CreateCommand();
					cmd.Parameters.Add(new SqlCeParameter("Login", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["Login"].Value = r.Login;
					cmd.Parameters.Add(new SqlCeParameter("RaceId", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["RaceId"].Value = r.RaceId;
					cmd.CommandText = "INSERT INTO DownloadRace(Login, RaceId) VALUES(?,?)";
					cmd.ExecuteNonQuery();
				}
					
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
		}
		
		/// <summary>
		/// Changes only the comments of an existing race; every other column keeps its inserted
		/// value.
		/// </summary>
		public static void UpdateRace(Race r)
		{
			if (r == null)
				return;
			try
			{			
				Open();

				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.Parameters.Add(new SqlCeParameter("Comments", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["Comments"].Value = r.Comments;
					cmd.Parameters.Add(new SqlCeParameter("RaceId", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["RaceId"].Value = r.RaceId;

					cmd.CommandText = "UPDATE Race SET Comments=? WHERE RaceID = ?";
					cmd.ExecuteNonQuery();
				}
					
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
		}
		
		/// <summary>
		/// Loads the course's races that have a DownloadRace row, ordered by ascending elapsed
		/// ticks, each linked to c. Positions are not loaded; callers such as ImportCourse fetch
		/// them with Positions(r). A null course, or a SQL error, yields an empty list.
		/// </summary>
		public static RaceList Races(Course c)
		{
			if (c == null)
				return new RaceList();
			try
			{
				Open();
				
				lock (sqlConnLock)
				{
					RaceList list = new RaceList();
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.Parameters.Add(new SqlCeParameter("CourseID", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["CourseID"].Value = c.CourseId;

					// DISTINCT collapses the repeated rows the join produces when one race has
					// several DownloadRace rows.
					cmd.CommandText = "SELECT DISTINCT Race.ElapsedTimeTicks,Race.RaceId,Race.Comments,Race.GoalTimeTicks,Race.StartTime,Race.FinishTime,Race.DistanceKM,Race.AltitudeGainKM,Race.AltitudeLossKM,Race.TargetRaceId,Race.Login FROM Race INNER JOIN DownloadRace ON Race.RaceId = DownloadRace.RaceId  WHERE Race.CourseId=? ORDER BY Race.ElapsedTimeTicks ASC";
					SqlCeDataReader rdr = cmd.ExecuteReader();
			
					while (rdr.Read())
					{
						Race r = new Race(c);
						r.StartTime = (DateTime)rdr["StartTime"];
						r.FinishTime = (DateTime)rdr["FinishTime"];
						r.ElapsedDistance = new Distance((double)rdr["DistanceKM"],DistanceUnit.Kilometers);
						r.AltitudeGain = new Distance((double)rdr["AltitudeGainKM"],DistanceUnit.Kilometers);
						r.AltitudeLoss = new Distance((double)rdr["AltitudeLossKM"],DistanceUnit.Kilometers);
						r.TargetRaceId = (Guid)rdr["TargetRaceId"];
						r.GoalTime = new TimeSpan((long)rdr["GoalTimeTicks"]);
						r.Login = rdr["Login"].ToString().Trim();
						r.RaceId = (Guid)rdr["RaceId"];
						// Comments may be NULL in the table. The check leaves r.Comments at its
						// default instead of failing the string cast.
						if (!rdr.IsDBNull(rdr.GetOrdinal("Comments")))
							r.Comments = (string)rdr["Comments"];
				
						list.Add(r);
					}
					rdr.Close();
					return list;
				}
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
			return new RaceList();
		}
		
		/// <summary>
		/// Returns the point that lies increment along the course from its first waypoint. It walks
		/// the waypoints in timestamp order, adding up segment lengths. Example: with increment 100
		/// m and segments of 60 m and 70 m, the first segment leaves cumulative at 60 m and the
		/// second reaches 130 m, so the result is 40 m from the second waypoint toward the third.
		/// If the course is shorter than increment, or a SQL error occurs, it throws
		/// InvalidOperationException. The finally clause closes the reader on every path, including
		/// the early return.
		/// </summary>
		public static Position MoveStartPosition(Guid courseId,Distance increment)
		{
			Position p1 = Position.Empty;
			Position p2 = Position.Empty;
			Distance cumulative = new Distance();		
			SqlCeDataReader rdr =  null;
			try
			{
				Open();
				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.Parameters.Add(new SqlCeParameter("CourseID", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["CourseID"].Value = courseId;
					cmd.CommandText = "SELECT Longitude,Latitude FROM Waypoint WHERE CourseId=? ORDER BY Timestamp ASC";
					rdr = cmd.ExecuteReader();
					while (rdr.Read())
					{
						p2 =  new Position(new Latitude((double)rdr["Latitude"]),new Longitude((double)rdr["Longitude"]));
						// The first row only seeds p1; distances are summed from the second row
						// on.
						if (p1 != Position.Empty)
						{
							Distance dist = cumulative.Add(p1.DistanceTo(p2, true));
							if (dist.IsGreaterThanOrEqualTo(increment))
								return p1.TranslateTo(p1.BearingTo(p2),increment.Subtract(cumulative));
							cumulative = dist;
						}
						p1 = p2;
					}
				}
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
			finally
			{
				if (rdr != null)
					rdr.Close();
			}
			throw new InvalidOperationException("The course is too short to race");
		}
		
		/// <summary>
		/// Copies one course from another .sdf file in the application folder into the current
		/// database: its waypoints, its downloadable races and their positions. It points sqlConn
		/// at the other file, reads everything into memory, restores the previous connection and
		/// disposes the other one, and only then inserts. This keeps reads and writes from mixing
		/// the two files. The swap needs the open flag to be true already; otherwise the first
		/// Open() inside the readers replaces sqlConn with a connection to the user's own file. If
		/// no course has that name, a message box is shown and nothing is written.
		/// </summary>
		public static void ImportCourse(string name,string database)
		{
			SqlCeConnection conn = new SqlCeConnection("Data Source = " + Utilities.GetPath + database + ".sdf; password=YOUR_DB_PASSWORD");
			conn.Open();
			SqlCeConnection current = sqlConn;
			// The reassignment happens outside sqlConnLock. Until the restore below, calls made
			// from other threads also read from the imported file.
			sqlConn = conn;
			Course c = FindCourseDefinition(name);
			if (c == null)
			{
				MessageBox.Show("Course not found");
				sqlConn = current;
				conn.Dispose();
			}
			else
			{
				c.Waypoints.Clear();
				foreach (Waypoint w in Waypoints(c.CourseId))
					c.Waypoints.Add(w);
			
				// Races(c) returns only races with DownloadRace rows in the source file, so other
				// races of the course are not copied.
				c.Races.Clear();
				foreach (Race r in Races(c))
				{
					c.Races.Add(r);
					r.Positions.Clear();
					r.Positions.AddRange(Positions(r));
				}
				// at this point, the complete course is copied into memory
				sqlConn = current;
				conn.Dispose();
			
				// InsertCourse adds the DownloadCourse row under the current user's login, and
				// InsertRace adds each DownloadRace row under the race's own login. These rows
				// make the copied data show up in Courses() and Races() of this database.
				InsertCourse(c);
				foreach (Waypoint w in c.Waypoints)
					InsertWaypoint(w);
				foreach (Race r in c.Races)
				{
					InsertRace(r);
					foreach (PositionNode p in r.Positions)
						InsertPosition(p.Position,p.Timestamp,r);
				}
			}
		}

		/// <summary>
		/// Removes the course's DownloadCourse row, then each race's DownloadRace row through
		/// MoveRaceToServer. The course drops out of Courses(), while its Course, Waypoint, Race
		/// and Position rows remain. The races come from c.Races in memory, not from the database.
		/// </summary>
		public static void MoveCourseToServer(Course c)
		{
			if (c == null)
				return;
			try
			{
				Open();
				int n;
				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "DELETE FROM DownloadCourse where CourseID = ?";
					cmd.Parameters.Add(new SqlCeParameter("Guid", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["Guid"].Value = c.CourseId;
					n = cmd.ExecuteNonQuery();
				}
				foreach (Race r in c.Races)
				{
					MoveRaceToServer(r);
				}
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
		}
	
		/// <summary>
		/// Deletes an unpublished course with its waypoints and its DownloadCourse row. It then
		/// deletes each race in c.Races through DeleteRace, which applies its own Publish check. A
		/// published course keeps its Course and Waypoint rows but still loses its DownloadCourse
		/// row, so it leaves Courses() either way.
		/// </summary>
		public static void DeleteCourse(Course c)
		{
			try
			{
				Open();
				int n;
				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "DELETE FROM Course where CourseID = ? AND Publish=0";
					cmd.Parameters.Add(new SqlCeParameter("Guid", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["Guid"].Value = c.CourseId;
					n = cmd.ExecuteNonQuery();
					// n counts the Course rows removed. Waypoints are deleted only when the course
					// itself was, so a published course keeps its route.
					if (n != 0)
					{
						cmd.CommandText = "DELETE FROM Waypoint where CourseID = ?";
						n = cmd.ExecuteNonQuery();
					}
					cmd.CommandText = "DELETE FROM DownloadCourse where CourseID = ?";
					n = cmd.ExecuteNonQuery();
				}
				foreach (Race r in c.Races)
				{
					DeleteRace(r);
				}
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
		}
		
		/// <summary>
		/// Looks up a course by its trimmed name and builds it from the first matching row only. It
		/// returns null for a null name, for no match, or after a SQL error. The returned course
		/// carries name exactly as passed, untrimmed, and has no waypoints or races loaded. It does
		/// not filter on DownloadCourse, so it also finds courses that Courses() leaves out;
		/// GenName uses it to test whether a name exists at all.
		/// </summary>
		public static Course FindCourseDefinition(string name)
		{
			
			Course c = null;
			if (name == null)
				return c;
			try
			{			
				Open();
				
				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "SELECT * FROM Course where Name = ?";
					cmd.Parameters.Add(new SqlCeParameter("Name", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["Name"].Value = name.Trim();
					
					
					SqlCeDataReader rdr = cmd.ExecuteReader();
			
					while (rdr.Read())
					{
						Guid id = (Guid)rdr["CourseID"];
						Distance gain = new Distance((double)rdr["AltitudeGainKM"],DistanceUnit.Kilometers);
						Distance loss = new Distance((double)rdr["AltitudeLossKM"],DistanceUnit.Kilometers);
						bool verified = (bool)rdr["WaypointsVerified"];

						// ActivityCode goes through ToString and int.Parse, so it reads the same
						// whether the column holds a number or numeric text. InsertCourse binds it
						// as NVarChar and UpdateCourse binds it as Int.
						int cat = int.Parse(rdr["ActivityCode"].ToString(),CultureInfo.InvariantCulture);
						string comm = "";

						if (!rdr.IsDBNull(rdr.GetOrdinal("Comments")))
							comm = (string)rdr["Comments"];

						string login = rdr["Login"].ToString();
						int laps = (int)rdr["Laps"];
						c = new Course(name, id, new Distance((double)rdr["DistanceKM"],DistanceUnit.Kilometers), gain,loss,cat,comm,login,laps,verified);
						// break keeps only the first row when several courses share the name.
						break;
					}
					rdr.Close();
				}
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
			return c;
		}
		
		/// <summary>
		/// Inserts the course with Publish = 0 and then a DownloadCourse row for the signed-in
		/// user; that second row is what lists the course in Courses(). Values follow the order of
		/// the column list, because the placeholders are positional. Waypoints and races are not
		/// written here; callers insert them separately, as ImportCourse does.
		/// </summary>
		public static void	InsertCourse(Course c)
		{
			if (c == null)
				return;
			try
			{			
				Open();

				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "INSERT INTO Course(CourseId, Name, DistanceKM, Comments, AltitudeGainKM, AltitudeLossKM, ActivityCode, Login, Publish,Laps,WaypointsVerified ) VALUES(?,?,?,?,?,?,?,?,0,?,?)";
					cmd.Parameters.Add(new SqlCeParameter("CourseID", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["CourseID"].Value = c.CourseId;
					cmd.Parameters.Add(new SqlCeParameter("Name", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["Name"].Value = c.Name;
					cmd.Parameters.Add(new SqlCeParameter("DistanceKM", System.Data.SqlDbType.Float));
					cmd.Parameters["DistanceKM"].Value = c.ElapsedDistance.ToKilometers().Value;
					cmd.Parameters.Add(new SqlCeParameter("Comments", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["Comments"].Value = c.Comments;
					cmd.Parameters.Add(new SqlCeParameter("AltitudeGainKM", System.Data.SqlDbType.Float));
					cmd.Parameters["AltitudeGainKM"].Value = c.AltitudeGain.ToKilometers().Value;
					cmd.Parameters.Add(new SqlCeParameter("AltitudeLossKM", System.Data.SqlDbType.Float));
					cmd.Parameters["AltitudeLossKM"].Value = c.AltitudeLoss.ToKilometers().Value; 
					cmd.Parameters.Add(new SqlCeParameter("ActivityCode", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["ActivityCode"].Value = c.CourseCategoryKey;
					cmd.Parameters.Add(new SqlCeParameter("Login", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["Login"].Value = c.Login;
					cmd.Parameters.Add(new SqlCeParameter("Laps", System.Data.SqlDbType.Int));
					cmd.Parameters["Laps"].Value = c.Laps;
					cmd.Parameters.Add(new SqlCeParameter("WaypointsVerified", System.Data.SqlDbType.Bit));
					cmd.Parameters["WaypointsVerified"].Value = c.WaypointsVerified;
					cmd.ExecuteNonQuery();

					cmd = sqlConn.CreateCommand();
					cmd.Parameters.Add(new SqlCeParameter("Login", System.Data.SqlDbType.NVarChar));
					// The DownloadCourse login comes from RootClass.Root.CurrentUser, not from
					// c.Login, so a course copied from another user is listed under the current
					// one.
					cmd.Parameters["Login"].Value = RootClass.Root.CurrentUser.Login;
					cmd.Parameters.Add(new SqlCeParameter("CourseId", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["CourseId"].Value = c.CourseId;
					cmd.CommandText = "INSERT INTO DownloadCourse(Login, CourseId) VALUES(?,?)";
					cmd.ExecuteNonQuery();
				}
					
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
		}
		
		/// <summary>
		/// Shared tail for course updates: it appends the CourseID parameter and runs UPDATE Course
		/// SET &lt;column&gt; WHERE CourseID = ?. Placeholders are positional and CourseID goes
		/// last, so callers must first add one parameter per ? in column, in order. column is
		/// placed into the SQL text as it is, so it is meant to be a fixed fragment like those in
		/// UpdateCourse and UpdateCourseName. The id arrives as a string and is parsed back into a
		/// Guid, which throws FormatException for text that is not a Guid.
		/// </summary>
		static void UpdateCourse(SqlCeCommand cmd,string column,string courseID)
		{
			cmd.Parameters.Add(new SqlCeParameter("CourseID", System.Data.SqlDbType.UniqueIdentifier));
			cmd.Parameters["CourseID"].Value = new Guid(courseID);
			cmd.CommandText = "UPDATE Course SET " + column + " WHERE CourseID = ?";
			cmd.ExecuteNonQuery();
		}
		
		/// <summary>
		/// Writes only the Laps column, as computed by NumberLaps in UpdateLaps.
		/// </summary>
		public static void UpdateCourseLaps(Course c)
		{
			if (c == null)
				return;
			try
			{			
				Open();
				
				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.Parameters.Add(new SqlCeParameter("Laps", System.Data.SqlDbType.Int));
					cmd.Parameters["Laps"].Value = c.Laps;
					cmd.Parameters.Add(new SqlCeParameter("CourseId", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["CourseId"].Value = c.CourseId;
					cmd.CommandText = "UPDATE Course SET Laps=? WHERE CourseId = ?";
					cmd.ExecuteNonQuery();
				}
					
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
		}
		
		/// <summary>
		/// Length limits exposed to callers. MaxLoginLength also sizes the Login parameter in
		/// InsertUser.
		/// </summary>
		public static int MaxCommentLength 
		{
			get{return 256;}
		}
		
		public static int MaxCourseNameLength
		{
			get{return 128;}
		}
		
		public static int MaxLoginLength
		{
			get{return 32;}
		}
		/// <summary>
		/// Updates comments and activity code together. The two parameters are added in the order
		/// of the "Comments = ?, ActivityCode = ?" fragment, and the helper adds the id last.
		/// </summary>
		public static void UpdateCourse(Course c)
		{
			if (c == null)
				return;
			try
			{			
				Open();

				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					
					cmd.Parameters.Add(new SqlCeParameter("Comments", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["Comments"].Value = c.Comments;
					cmd.Parameters.Add(new SqlCeParameter("ActivityCode", System.Data.SqlDbType.Int));
					cmd.Parameters["ActivityCode"].Value = c.CourseCategoryKey;
				
				
					UpdateCourse(cmd,"Comments = ?, ActivityCode = ?",c.CourseId.ToString());
				}
					
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
		}
		
		/// <summary>
		/// Renames the course. Nothing here checks that the new name is unused; GenName makes that
		/// check when it builds a name.
		/// </summary>
		public static void UpdateCourseName(Course c)
		{
			if (c == null)
				return;
			try
			{			
				Open();

				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.Parameters.Add(new SqlCeParameter("Name", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["Name"].Value = c.Name;

					UpdateCourse(cmd, "Name = ?", c.CourseId.ToString());
				}
					
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
		}
		
		/// <summary>
		/// Lists every course that has at least one DownloadCourse row, without loading waypoints
		/// or races. Besides SQL errors it catches any other exception, such as a failed cast of a
		/// column, reports it, and returns an empty list. Logins are trimmed here but not in
		/// FindCourseDefinition.
		/// </summary>
		public static CourseList Courses()
		{
			try
			{			
				Open();

				lock (sqlConnLock)
				{
					CourseList list = new CourseList();
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "SELECT * FROM Course WHERE (CourseId IN (SELECT CourseId FROM DownloadCourse))";
					SqlCeDataReader rdr = cmd.ExecuteReader();
			
					while (rdr.Read())
					{
						Guid id = (Guid)rdr["CourseID"];
						Distance gain = new Distance((double)rdr["AltitudeGainKM"],DistanceUnit.Kilometers);
						Distance loss = new Distance((double)rdr["AltitudeLossKM"],DistanceUnit.Kilometers);
						bool verified = (bool)rdr["WaypointsVerified"];

						int cat = int.Parse(rdr["ActivityCode"].ToString(),CultureInfo.InvariantCulture);
						string comm = "";
						if (!rdr.IsDBNull(rdr.GetOrdinal("Comments")))
							comm = (string)rdr["Comments"];
						string login = rdr["Login"].ToString().Trim();
						int laps = (int)rdr["Laps"];
						Course c = new Course((string)rdr["Name"], id, new Distance((double)rdr["DistanceKM"],DistanceUnit.Kilometers), gain,loss,cat,comm,login,laps,verified);
						list.Add(c);
					}
					rdr.Close();
					return list;
				}
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
			catch (Exception e)
			{
				ShowErrors(e);
			}
			return new CourseList();
		}
		
		
		/// <summary>
		/// Removes orphan rows: positions whose race no longer exists and waypoints whose course no
		/// longer exists. Synchronize, Compact and Export call it first, so these rows are gone
		/// before the database is replicated, compacted or written to XML.
		/// </summary>
		public static void DeleteUnfinishedCourses()
		{
			int n = 0;
			try
			{			
				Open();
		
				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "DELETE FROM Position where RaceID NOT IN (select RaceID from Race)";
					n = cmd.ExecuteNonQuery();
					cmd.CommandText = "DELETE FROM Waypoint where CourseID NOT IN (select CourseID from Course)";
					n = cmd.ExecuteNonQuery();
				}
					
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
		}

		/// <summary>
		/// Creates the waypoint that lies d back along the course from its finish and stores it.
		/// Nothing is stored when CreateWaypointFromFinish returns null, which happens for a
		/// negative d or one longer than the course.
		/// </summary>
		public static void InsertFromFinish(Distance courseLen,Guid courseId,Distance d,WaypointType waypointType)
		{
			Waypoint w = CreateWaypointFromFinish(courseLen, courseId, d, waypointType, Distance.FromKilometers( 0 ) );
			if (w != null)
				InsertWaypoint(w);
		}
		/// <summary>
		/// Finds the point d before the finish by walking the course's waypoints newest first. Each
		/// step subtracts a segment's length, taken as the drop in ElapsedDistanceKM, from d until
		/// one segment covers what is left. Timestamp, altitude and elapsed distance are then
		/// interpolated with ratio = remaining d / segment length, and the heading points from the
		/// new point toward the waypoint nearer the finish. Example: courseLen 10.0 km with rows at
		/// 10.0, 9.8 and 9.5 km and d = 0.4 km. The steps are 0 km and then 0.2 km, leaving 0.2 km;
		/// the 0.3 km segment then gives ratio 2/3 and an elapsed distance of 9.6 km. Returns null
		/// for a negative d, when d is never reached, or after a SQL error.
		/// </summary>
		public static Waypoint CreateWaypointFromFinish(Distance courseLen,Guid courseId,Distance d,WaypointType waypointType,Distance distToWaypoint)
		{	
			Waypoint result = null;
			if (d.IsLessThan( Distance.FromKilometers( 0 ) ))
				return null;
		
			try
			{			
				Open();
				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "SELECT Longitude,Latitude,AltitudeKM,Timestamp,ElapsedDistanceKM FROM Waypoint WHERE CourseId=? ORDER BY Timestamp DESC";
					cmd.Parameters.Add(new SqlCeParameter("CourseID", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["CourseID"].Value = courseId;
					SqlCeDataReader rdr = cmd.ExecuteReader();
					Position p1 = null;
					Position p2 = null;
					Distance cumulative = Distance.Empty;
					double a1 = Altitude.UnknownAltitude.ToKilometers().Value;
					double a2 = Altitude.UnknownAltitude.ToKilometers().Value;
					DateTime t1 = DateTime.MinValue;
					DateTime t2 = DateTime.MinValue;
					double elapsedKm1=0;
					double elapsedKm2=0;

					while (rdr.Read())
					{
						if (p1 == null)
						{
							p1 =  new Position(new Longitude((double)rdr["Longitude"]),new Latitude((double)rdr["Latitude"]));
							a1 = (double)rdr["AltitudeKM"];
							t1 = (DateTime)rdr["Timestamp"];
							// The first row's elapsed distance comes from courseLen, not from the
							// row itself. So the first step measures the gap between the stated
							// course length and the last stored waypoint.
							elapsedKm1 = courseLen.ToKilometers().Value;
						}
				
						p2 = new Position(new Longitude((double)rdr["Longitude"]),new Latitude((double)rdr["Latitude"]));
						a2 = (double)rdr["AltitudeKM"];
						t2 = (DateTime)rdr["Timestamp"];
						elapsedKm2 = (double)rdr["ElapsedDistanceKM"];
						cumulative = Distance.FromKilometers(elapsedKm1 - elapsedKm2);

						if ( cumulative.IsGreaterThanOrEqualTo(d))
						{
							// The new point lies d from p1, in the direction of p2, the earlier
							// waypoint.
							Position p = p1.TranslateTo(p1.BearingTo(p2),d);
							double ratio = d.ToKilometers().Value / cumulative.ToKilometers().Value;
							result = new Waypoint();
							result.CourseId = courseId;
							result.Timestamp = t1.Add(TimeSpan.FromSeconds(t2.Subtract(t1).TotalSeconds * ratio));
							result.Altitude = new Altitude(new Distance(a1 + ((a2-a1) *ratio),DistanceUnit.Kilometers));
							result.Heading = p.BearingTo(p1);
							result.ElapsedDistance = Distance.FromKilometers(elapsedKm1 + (elapsedKm2 - elapsedKm1) * ratio);
							result.WaypointType = waypointType;
							result.Latitude = p.Latitude;
							result.Longitude = p.Longitude;
							result.DistanceToWaypoint = distToWaypoint;
							break;
						}
						else
						{
							// d shrinks by the segment just passed, and the earlier waypoint
							// becomes p1 for the next segment.
							d = d.Subtract(cumulative);
							p1 = p2;
							a1 = a2;
							t1 = t2;
							elapsedKm1 = elapsedKm2;
						}
					
					}
					rdr.Close();
				}
					
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
			return result;
		}

		/// <summary>
		/// Fills in position, time, altitude and heading for waypoints that carry only an
		/// ElapsedDistance. It uses the stored waypoints of waypoints[0].CourseId, read in
		/// ascending elapsed distance. The list must belong to one course and be sorted by
		/// ascending ElapsedDistance. Each stored segment [elapsedKm1, elapsedKm2] places every
		/// pending waypoint that falls inside it, and the index i never goes back. An empty list
		/// returns at once. On a SQL error, the waypoints already handled keep their new values.
		/// </summary>
		public static void CreateWaypointFromFinish(Collection<Waypoint> waypoints)
		{
			if (waypoints.Count <= 0)
				return;

			try
			{			
				Open();
				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "SELECT Longitude,Latitude,AltitudeKM,Timestamp,ElapsedDistanceKM FROM Waypoint WHERE CourseId=? ORDER BY ElapsedDistanceKM";
					cmd.Parameters.Add(new SqlCeParameter("CourseID", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["CourseID"].Value = waypoints[0].CourseId;
					SqlCeDataReader rdr = cmd.ExecuteReader();
					Position p1 = null;
					Position p2 = null;
					double a1 = Altitude.UnknownAltitude.ToKilometers().Value;
					double a2 = Altitude.UnknownAltitude.ToKilometers().Value;
					DateTime t1 = DateTime.MinValue;
					DateTime t2 = DateTime.MinValue;
					double elapsedKm1=0;
					double elapsedKm2=0;

					int i = 0;
					while (rdr.Read())
					{
						if (p1 == null)
						{
							p1 =  new Position(new Longitude((double)rdr["Longitude"]),new Latitude((double)rdr["Latitude"]));
							a1 = (double)rdr["AltitudeKM"];
							t1 = (DateTime)rdr["Timestamp"];
							elapsedKm1 = (double)rdr["ElapsedDistanceKM"];
						}
						p2 = new Position(new Longitude((double)rdr["Longitude"]),new Latitude((double)rdr["Latitude"]));
						a2 = (double)rdr["AltitudeKM"];
						t2 = (DateTime)rdr["Timestamp"];
						elapsedKm2 = (double)rdr["ElapsedDistanceKM"];
						// The inner loop places every waypoint that falls in the same segment
						// before the next row is read.
						while ((elapsedKm1 <= waypoints[i].ElapsedDistance.ToKilometers().Value) &&
						       (elapsedKm2 >= waypoints[i].ElapsedDistance.ToKilometers().Value))
						{
							Waypoint wp = waypoints[i];
							Distance d = wp.ElapsedDistance.Subtract(Distance.FromKilometers(elapsedKm1));
							Position p = p1.TranslateTo(p1.BearingTo(p2),d);
							// When two rows have equal elapsed distance the segment has zero
							// length: the waypoint keeps its values, but i still moves past it.
							if (elapsedKm2 - elapsedKm1 != 0)
							{
								// Example: a segment from 2.0 to 2.5 km and a waypoint at 2.2 km
								// give d = 0.2 km and ratio 0.4. The timestamp and altitude are
								// then taken 40% of the way from the first row to the second.
								double ratio = d.ToKilometers().Value / (elapsedKm2 -elapsedKm1);
								wp.Timestamp = t1.Add(TimeSpan.FromSeconds(t2.Subtract(t1).TotalSeconds * ratio));
								wp.Altitude = new Altitude(new Distance(a1 + ((a2-a1) *ratio),DistanceUnit.Kilometers));
								wp.Heading = p.BearingTo(p2);
								wp.Latitude = p.Latitude;
								wp.Longitude = p.Longitude;
								// ElapsedDistance is recomputed as the segment end minus the
								// straight distance from the new point to p2, so it reflects where
								// the translated point actually landed.
								wp.ElapsedDistance = Distance.FromKilometers(elapsedKm2 - wp.Position.DistanceTo(p2).ToKilometers().Value);
							}
							i++;
							// Stops once every waypoint has been placed; the outer check below
							// then ends the row loop as well.
							if (i > waypoints.Count - 1)
								break;
						}
						if (i > waypoints.Count - 1)
							break;	
						p1 = p2;
						a1 = a2;
						t1 = t2;
						elapsedKm1 = elapsedKm2;
					}
					rdr.Close();
				}
					
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
		}
		
		/// <summary>
		/// Returns the waypoints of one type in their original order. Validate pairs the interval
		/// waypoints by this order.
		/// </summary>
		static private Collection<Waypoint> FindWaypointType(Collection<Waypoint> waypoints,WaypointType waypointType)
		{
			Collection<Waypoint> result = new Collection<Waypoint>();
			foreach (Waypoint w in waypoints)
			{
				if (w.WaypointType == waypointType)
					result.Add(w);
			}
			return result;
		}
		
		/// <summary>
		/// Checks a waypoint list before it is used as a course and throws
		/// InvalidOperationException naming the first rule broken; otherwise returns true. The
		/// rules are: at least two waypoints; the last ElapsedDistance at least
		/// RunState.MinCourseDistance; the first is the only Start and the last is the only Finish.
		/// StartInterval and FinishInterval must also come in equal numbers, with the nth
		/// StartInterval earlier than the nth FinishInterval. Example: S1 at 10:00, S2 at 20:00, F1
		/// at 15:00 and F2 at 19:00 fail on the second pair, because 20:00 is not before 19:00.
		/// </summary>
		public static bool Validate(Collection<Waypoint> waypoints)
		{
			if (waypoints.Count < 2)
				throw new InvalidOperationException("A start and finish waypoint must be specified");

			if (waypoints[waypoints.Count-1].ElapsedDistance.IsLessThan(RunState.MinCourseDistance))
				throw new InvalidOperationException("Course is too short");

			if (waypoints[0].WaypointType != WaypointType.Start)
				throw new InvalidOperationException("First waypoint must be start");
		
			if (waypoints[waypoints.Count-1].WaypointType != WaypointType.Finish)
				throw new InvalidOperationException("Last waypoint must be finish");

			if (FindWaypointType(waypoints,WaypointType.Start).Count != 1)
				throw new InvalidOperationException("There must be only one start waypoint");

			if (FindWaypointType(waypoints,WaypointType.Finish).Count != 1)
				throw new InvalidOperationException("There must be only one finish waypoint");

			Collection<Waypoint> si = FindWaypointType(waypoints,WaypointType.StartInterval);
			Collection<Waypoint> fi = FindWaypointType(waypoints,WaypointType.FinishInterval);
			
			if (si.Count != fi.Count)
				throw new InvalidOperationException("Must have a matching Finish Interval for each Start Interval");

			for (int i = 0; i < si.Count; i++)
				if (si[i].Timestamp >= fi[i].Timestamp)
					throw new InvalidOperationException("A FinishInterval was found before a StartInterval");

			return true;
		}
		
        /// <summary>
        /// Enumerates a course's waypoints lazily in timestamp order, ascending or descending,
        /// reading one row per MoveNext. Because the body is an iterator, sqlConnLock and the
        /// reader stay held between MoveNext calls. They are released only when enumeration ends or
        /// the enumerator is disposed, and other threads calling DataLayer wait until then.
        /// </summary>
        private class WaypointCollection : IEnumerable<Waypoint>
		{
			private Guid courseId;
			/// <summary>
			/// Holds only "ASC" or "DESC", which is what lets it be appended to the SQL text.
			/// </summary>
			private string sortOrder;
			public WaypointCollection(Guid g, bool reverse)
			{
				courseId = g;
				sortOrder = reverse ? "DESC" : "ASC";
			}
			public WaypointCollection(Guid g) : this(g,false)
			{
			}
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }
			public IEnumerator<Waypoint> GetEnumerator()
			{
				SqlCeDataReader rdr = null;
				try
				{			
					Open();
					lock (sqlConnLock)
					{
						SqlCeCommand cmd = sqlConn.CreateCommand();
						// Open() and the query run on the first MoveNext, not when the collection
						// is created.
						cmd.CommandText = "SELECT Longitude,Latitude,AltitudeKM,Heading,Timestamp,ElapsedDistanceKM,WaypointType FROM Waypoint WHERE CourseId=? ORDER BY Timestamp " + sortOrder;
						cmd.Parameters.Add(new SqlCeParameter("CourseID", System.Data.SqlDbType.UniqueIdentifier));
						cmd.Parameters["CourseID"].Value = courseId;
						rdr = cmd.ExecuteReader();
						while (rdr.Read())
						{
							Waypoint w = new Waypoint();
							w.Timestamp = (DateTime)rdr["Timestamp"];
							w.CourseId = courseId;
							w.Longitude = new Longitude((double)rdr["Longitude"]);
							w.Latitude = new Latitude((double)rdr["Latitude"]);
							w.Altitude = new Altitude((double)rdr["AltitudeKM"]);
							w.Heading = new Azimuth((double)rdr["Heading"]);
							w.ElapsedDistance = Distance.FromKilometers((double)rdr["ElapsedDistanceKM"]);
							w.WaypointType = (WaypointType)rdr["WaypointType"];
							yield return w;
						}
					}
					
				}
				finally
				{
					// A finally block in an iterator runs at the end of enumeration or on Dispose.
					// A foreach loop triggers it; an enumerator that is abandoned and never
					// disposed leaves the reader open.
					if (rdr != null)
						rdr.Close();
				}
			}
		}
	
		/// <summary>
		/// Passes -1 as the excluded type, so every row whose WaypointType is not -1 is returned,
		/// in timestamp order.
		/// </summary>
		public static Collection<Waypoint> Waypoints(Guid courseId)
		{
			  return RelevantWaypoints(courseId,-1);
		}
		
		
		/// <summary>
		/// Leaves out waypoints of type Continue; all other types are kept.
		/// </summary>
		public static Collection<Waypoint> RelevantWaypoints(Guid courseId)
		{
			return RelevantWaypoints(courseId, (int)WaypointType.Continue);
		}

		/// <summary>
		/// Loads the course's waypoints whose WaypointType differs from filter, ordered by
		/// timestamp. After a SQL error it returns whatever rows were read before it, possibly
		/// none.
		/// </summary>
		public static Collection<Waypoint> RelevantWaypoints(Guid courseId,int filter)
		{
			Collection<Waypoint> list = new Collection<Waypoint>();
			try
			{			
				Open();
				
				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "SELECT Timestamp,Longitude,Latitude,AltitudeKM,Heading,ElapsedDistanceKM,WaypointType FROM Waypoint WHERE CourseId=? AND WAYPOINTTYPE <> ? ORDER BY Timestamp ASC";
					cmd.Parameters.Add(new SqlCeParameter("CourseID", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["CourseID"].Value = courseId;
					cmd.Parameters.Add(new SqlCeParameter("WaypointType", System.Data.SqlDbType.Int));
					cmd.Parameters["WaypointType"].Value = filter;
					SqlCeDataReader rdr = cmd.ExecuteReader();
					while (rdr.Read())
					{
						Waypoint w = new Waypoint();
						w.Timestamp = (DateTime)rdr["Timestamp"];
						w.CourseId = courseId;
						w.Longitude = new Longitude((double)rdr["Longitude"]);
						w.Latitude = new Latitude((double)rdr["Latitude"]);
						w.Altitude = new Altitude((double)rdr["AltitudeKM"]);
						w.Heading = new Azimuth((double)rdr["Heading"]);
						w.ElapsedDistance = Distance.FromKilometers((double)rdr["ElapsedDistanceKM"]);
						w.WaypointType = (WaypointType)rdr["WaypointType"];
						list.Add(w);
					}
					rdr.Close();
				}
					
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
			return list;
		}
		
		/// <summary>
		/// Inserts one waypoint. Angles are stored in decimal degrees, altitude and elapsed
		/// distance in kilometres, and the type as its integer value, which is what
		/// RelevantWaypoints filters on. A null waypoint does nothing.
		/// </summary>
		public static void InsertWaypoint(Waypoint wp)
		{
			if (wp == null)
				return;
			try
			{			
				Open();

				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "INSERT INTO Waypoint(CourseId,Timestamp,Longitude,Latitude,AltitudeKM,Heading,ElapsedDistanceKM,WaypointType) VALUES(?,?,?,?,?,?,?,?)";
					cmd.Parameters.Add(new SqlCeParameter("CourseID", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["CourseID"].Value = wp.CourseId;
					cmd.Parameters.Add(new SqlCeParameter("Timestamp", System.Data.SqlDbType.DateTime));
					cmd.Parameters["Timestamp"].Value = wp.Timestamp;
					cmd.Parameters.Add(new SqlCeParameter("Longitude", System.Data.SqlDbType.Float));
					cmd.Parameters["Longitude"].Value = wp.Longitude.DecimalDegrees;
					cmd.Parameters.Add(new SqlCeParameter("Latitude", System.Data.SqlDbType.Float));
					cmd.Parameters["Latitude"].Value = wp.Latitude.DecimalDegrees;
					cmd.Parameters.Add(new SqlCeParameter("AltitudeKM", System.Data.SqlDbType.Float));
					cmd.Parameters["AltitudeKM"].Value = wp.Altitude.Distance.ToKilometers().Value;
					cmd.Parameters.Add(new SqlCeParameter("Heading", System.Data.SqlDbType.Float));
					cmd.Parameters["Heading"].Value = wp.Heading.DecimalDegrees;
					cmd.Parameters.Add(new SqlCeParameter("ElapsedDistanceKM", System.Data.SqlDbType.Float));
					cmd.Parameters["ElapsedDistanceKM"].Value = wp.ElapsedDistance.ToKilometers().Value;
					cmd.Parameters.Add(new SqlCeParameter("WaypointType", System.Data.SqlDbType.Int));
					cmd.Parameters["WaypointType"].Value = (int)wp.WaypointType;
					cmd.ExecuteNonQuery();
				}
					
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
		}
		
		/// <summary>
		/// Loads all recorded positions of a race in time order; returns an empty list after a SQL
		/// error.
		/// </summary>
		public static List<PositionNode> Positions(Race r)
		{
			
			try
			{			
				Open();

				lock (sqlConnLock)
				{
					List<PositionNode> list = new List<PositionNode>();
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "SELECT Timestamp,Latitude,Longitude FROM Position WHERE RaceId=? ORDER BY Timestamp ASC";
					cmd.Parameters.Add(new SqlCeParameter("RaceId", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["RaceId"].Value = r.RaceId;
					SqlCeDataReader rdr = cmd.ExecuteReader();
					while (rdr.Read())
					{
						PositionNode node = new PositionNode();
						node.Position =  new Position(new Latitude((double)rdr["Latitude"]),new Longitude((double)rdr["Longitude"]));
						node.Timestamp = (DateTime)rdr["Timestamp"];
						list.Add(node);
					}
					rdr.Close();
					return list;
				}
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
			return new List<PositionNode>();
		}
		
		/// <summary>
		/// Appends one recorded position for a race. Only RaceId is read from r, which is why
		/// ImportPosition can pass a Race that carries nothing else. A null position or race does
		/// nothing.
		/// </summary>
		public static void InsertPosition(Position p,DateTime t,Race r)
		{
			if (p == null)
				return;

			if (r == null)
				return;

			try
			{			
				Open();

				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					SqlCeParameter param;
		    
					param = new SqlCeParameter("Latitude", System.Data.SqlDbType.Float);
					param.Value = p.Latitude.DecimalDegrees;
					cmd.Parameters.Add(param);

					param = new SqlCeParameter("Longitude", System.Data.SqlDbType.Float);
					param.Value = p.Longitude.DecimalDegrees;
					cmd.Parameters.Add(param);

					param = new SqlCeParameter("Timestamp", System.Data.SqlDbType.DateTime);
					param.Value = t;
					cmd.Parameters.Add(param);

					param = new SqlCeParameter("RaceID", System.Data.SqlDbType.UniqueIdentifier);
					param.Value = r.RaceId;
					cmd.Parameters.Add(param);
		
					cmd.CommandText = "INSERT INTO Position(Latitude, Longitude, Timestamp, RaceID) VALUES(?,?,?,?)";
					cmd.ExecuteNonQuery();
				}
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
		}
		
		/// <summary>
		/// Rewrites one course's waypoints without duplicate distances, reading from one login's
		/// database and writing to another's. DatabasePath builds the file name from
		/// RootClass.Root.CurrentUser.Login, so changing that login and calling Close() then Open()
		/// switches files. The rows are read from the "sampleuser" file, and the course's waypoints
		/// in the "adminuser" file are replaced with them. The finally clause closes the connection
		/// and restores the original login, so the next Open() goes back to the user's own
		/// database.
		/// </summary>
		public static void RemoveWaypointDuplicates(Guid courseId)
		{
			string login = RootClass.Root.CurrentUser.Login;
			try
			{			
				ArrayList list = new ArrayList();
				// Close() comes first so that the Open() below builds a connection for the changed
				// login instead of keeping the current one.
				Close();
				RootClass.Root.CurrentUser.Login="sampleuser";				
				Open();
				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "select distinct Longitude,Latitude,Heading,CourseId,WaypointType,AltitudeKM,Timestamp,ElapsedDistanceKM from Waypoint where CourseId = ? order by Timestamp";
					cmd.Parameters.Add(new SqlCeParameter("CourseId", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["CourseId"].Value = courseId;
					SqlCeDataReader rdr = cmd.ExecuteReader();
					// prevKM starts at -1, so the first row is kept unless its distance is within
					// 1e-10 of -1.
					double prevKM = -1;
					while (rdr.Read())
					{
						// CourseId is left out of the array; the insert below uses courseId
						// directly.
						object[] values = new object[] { rdr["Longitude"], rdr["Latitude"], rdr["Heading"], rdr["WaypointType"], rdr["AltitudeKM"], rdr["Timestamp"], rdr["ElapsedDistanceKM"] };
				
						// A row is dropped when its ElapsedDistanceKM matches the previous row's
						// within 1e-10. Only neighbours in timestamp order are compared. Example:
						// distances 0, 0.1, 0.1, 0.25 keep the rows at 0, the first 0.1, and 0.25.
						if ( Math.Abs ( prevKM - (double) rdr["ElapsedDistanceKM"] ) > 1e-10 )
							list.Add(values);

						prevKM = (double) rdr["ElapsedDistanceKM"];
					}
					rdr.Close();
					// This closes the first file's connection. The Open() after the login change
					// connects to the second file, still under the same lock.
					Close();
				
					RootClass.Root.CurrentUser.Login="adminuser";
					Open();
					cmd = sqlConn.CreateCommand();
					cmd.CommandText = "delete Waypoint where CourseId = ?";
					cmd.Parameters.Add(new SqlCeParameter("CourseId", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["CourseId"].Value = courseId;
					cmd.ExecuteNonQuery();

					foreach (object[] values in list)
					{
						cmd = sqlConn.CreateCommand();
						cmd.CommandText = "INSERT INTO Waypoint(Longitude,Latitude,Heading, CourseId, WaypointType,AltitudeKM,Timestamp,ElapsedDistanceKM) VALUES(?,?,?,?,?,?,?,?)";
						// The value-only SqlCeParameter constructor infers each parameter's type
						// from the value read earlier, so each column is written back with the
						// type it was read as.
						cmd.Parameters.Add(new SqlCeParameter("Longitude", values[0]));
						cmd.Parameters.Add(new SqlCeParameter("Latitude", values[1]));
						cmd.Parameters.Add(new SqlCeParameter("Heading", values[2]));
						cmd.Parameters.Add(new SqlCeParameter("CourseId", courseId));
						cmd.Parameters.Add(new SqlCeParameter("WaypointType", values[3]));
						cmd.Parameters.Add(new SqlCeParameter("AltitudeKM", values[4]));
						cmd.Parameters.Add(new SqlCeParameter("Timestamp", values[5]));
						cmd.Parameters.Add(new SqlCeParameter("ElapsedDistanceKM", values[6]));
						cmd.ExecuteNonQuery();
					}
				}
				
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
			finally
			{
				Close();
				RootClass.Root.CurrentUser.Login = login;
			}
		}

		/// <summary>
		/// Removes exact duplicate positions across all races. It reads the distinct rows of the
		/// whole Position table into memory, deletes every row, and inserts the distinct rows back.
		/// Rows that differ in latitude, longitude, timestamp or race id are all kept. Memory use
		/// grows with the size of the table.
		/// </summary>
		public static void RemovePositionDuplicates()
		{
			try
			{			
				ArrayList list = new ArrayList();
				Open();
				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "select distinct Latitude,Longitude,Timestamp,RaceID from Position";
					SqlCeDataReader rdr = cmd.ExecuteReader();
					while (rdr.Read())
					{
						object[] values = new object[] { rdr["Latitude"], rdr["Longitude"], rdr["Timestamp"], rdr["RaceID"] };
						
						list.Add(values);
					}
					rdr.Close();
					// With no WHERE clause this empties the table; the list read above holds
					// everything that gets written back.
					cmd.CommandText = "delete position";
					cmd.ExecuteNonQuery();

					foreach (object[] values in list)
					{
						cmd = sqlConn.CreateCommand();
						cmd.CommandText = "INSERT INTO Position(Latitude, Longitude, Timestamp, RaceID) VALUES(?,?,?,?)";
						cmd.Parameters.Add(new SqlCeParameter("Latitude", values[0]));
						cmd.Parameters.Add(new SqlCeParameter("Longitude", values[1]));
						cmd.Parameters.Add(new SqlCeParameter("Timestamp", values[2]));
						cmd.Parameters.Add(new SqlCeParameter("RaceID", values[3]));
						cmd.ExecuteNonQuery();
					}
				}
				
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
			
		}

		/// <summary>
		/// Adds a user with IsActive set to 1 and returns true; after a SQL error it reports the
		/// error and returns false. Parameter sizes are 32 characters for the login
		/// (MaxLoginLength), 2 for the state, 16 for the password and 1 for the sex.
		/// </summary>
		public static bool InsertUser(User u)
		{
			if (u == null)
				return false;
			try
			{			
				Open();
				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "INSERT INTO Users(Login, FirstName, LastName, Street, City, State, email, Password, Sex, BirthDate, RacingCategory, IsActive ) VALUES(?,?,?,?,?,?,?,?,?,?,?,1)";
					cmd.Parameters.Add(new SqlCeParameter("Login", System.Data.SqlDbType.NVarChar,MaxLoginLength));
					cmd.Parameters["Login"].Value = u.Login;
					cmd.Parameters.Add(new SqlCeParameter("FirstName", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["FirstName"].Value = u.FirstName;
					cmd.Parameters.Add(new SqlCeParameter("LastName", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["LastName"].Value = u.LastName;
					cmd.Parameters.Add(new SqlCeParameter("Street", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["Street"].Value = u.Street;
					cmd.Parameters.Add(new SqlCeParameter("City", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["City"].Value = u.City;
					cmd.Parameters.Add(new SqlCeParameter("State", System.Data.SqlDbType.NChar,2));
					cmd.Parameters["State"].Value = u.State;
					cmd.Parameters.Add(new SqlCeParameter("Email", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["Email"].Value = u.Email;
					cmd.Parameters.Add(new SqlCeParameter("Password", System.Data.SqlDbType.NChar,16));
					cmd.Parameters["Password"].Value = u.Password;
					cmd.Parameters.Add(new SqlCeParameter("Sex", System.Data.SqlDbType.NChar,1));
					// u.Gender fills the one-character Sex column. Users() and SignIn turn that
					// column back into IsMale by comparing it with "M".
					cmd.Parameters["Sex"].Value = u.Gender;
					cmd.Parameters.Add(new SqlCeParameter("BirthDate", System.Data.SqlDbType.DateTime));
					cmd.Parameters["BirthDate"].Value = u.BirthDate;
					cmd.Parameters.Add(new SqlCeParameter("RacingCategoryKey", System.Data.SqlDbType.SmallInt));
					cmd.Parameters["RacingCategoryKey"].Value = u.RacingCategoryKey;
					cmd.ExecuteNonQuery();
				}
					
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Changes only the password, sex, birth date and racing category of the user with the
		/// matching login; names, address and email stay as inserted. Returns false after a SQL
		/// error and true otherwise, including when no row matched.
		/// </summary>
		public static bool UpdateUser(User u)
		{
			if (u == null)
				return false;
			try
			{			
				Open();
				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.Parameters.Add(new SqlCeParameter("Password", System.Data.SqlDbType.NChar,16));
					cmd.Parameters["Password"].Value = u.Password;
					cmd.Parameters.Add(new SqlCeParameter("Sex", System.Data.SqlDbType.NChar,1));
					cmd.Parameters["Sex"].Value = u.Gender;
					cmd.Parameters.Add(new SqlCeParameter("BirthDate", System.Data.SqlDbType.DateTime));
					cmd.Parameters["BirthDate"].Value = u.BirthDate;
					cmd.Parameters.Add(new SqlCeParameter("RacingCategoryKey", System.Data.SqlDbType.SmallInt));
					cmd.Parameters["RacingCategoryKey"].Value = u.RacingCategoryKey;
					cmd.Parameters.Add(new SqlCeParameter("Login", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["Login"].Value = u.Login;

					// Parameter order follows the placeholders: the four values first, then the
					// login for the WHERE clause.
					cmd.CommandText = "UPDATE Users SET Password=?,Sex=?,BirthDate=?,RacingCategory=? WHERE Login=?";
					cmd.ExecuteNonQuery();
				}
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Loads all users ordered by login, filling only login, sex, birth date and racing
		/// category; passwords, names and addresses are not read. ImportUsers uses the result to
		/// skip logins that already exist. Returns an empty dictionary after a SQL error.
		/// </summary>
		public static UserDictionary Users()
		{
			
			try
			{			
				Open();

				lock (sqlConnLock)
				{
					UserDictionary list = new UserDictionary();
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "SELECT * from Users ORDER BY Login ASC";
					SqlCeDataReader rdr = cmd.ExecuteReader();
					while (rdr.Read())
					{
						User u = new User();
						u.Login = rdr["Login"].ToString().Trim();
						u.IsMale = (string)rdr["Sex"] == "M";
						u.BirthDate = (DateTime)rdr["BirthDate"];
						u.RacingCategoryKey = (int)rdr["RacingCategory"];
						list.Add(u);
					}
					rdr.Close();
					return list;
				}
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
			return new UserDictionary();
		}

		/// <summary>
		/// Returns the user only when the login exists and the stored password, trimmed of
		/// surrounding spaces, equals password under an exact, case-sensitive string comparison. An
		/// unknown login or a wrong password returns null. A SQL error is reported and then thrown
		/// as FileNotFoundException, unlike most methods here.
		/// </summary>
		public static User SignIn(string theSignIn,string password)
		{
			
			User u = null;
			try
			{			
				Open();

				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
						
					cmd.CommandText = "SELECT * from Users WHERE Login = ?";
					cmd.Parameters.Add(new SqlCeParameter("Login", System.Data.SqlDbType.NVarChar));
					cmd.Parameters["Login"].Value = theSignIn;
					SqlCeDataReader rdr = cmd.ExecuteReader();
					if (rdr.Read())
					{
						u = new User();
						u.Login = rdr["Login"].ToString().Trim();;
						u.Password = rdr["Password"].ToString().Trim();
						u.IsMale = (string)rdr["Sex"] == "M";
						u.BirthDate = (DateTime)rdr["BirthDate"];
						u.RacingCategoryKey = (int)rdr["RacingCategory"];
						u.IsActive = (bool)rdr["IsActive"];
					}
					rdr.Close();
				}
				if (u != null && u.Password == password)
					return u;
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
				throw new FileNotFoundException();
			}
			return null;
		}

		/// <summary>
		/// Loads the racing categories ordered by key, each with its name and sex; returns an empty
		/// list after a SQL error.
		/// </summary>
		public static RacingCategoryList RacingCategories()
		{
			try
			{			
				Open();

				lock (sqlConnLock)
				{
					RacingCategoryList list = new RacingCategoryList();
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "SELECT * from RacingCategories ORDER BY CatKey ASC";
					SqlCeDataReader rdr = cmd.ExecuteReader();
					while (rdr.Read())
					{
						RacingCategory rc = new RacingCategory();
						rc.Key = (int)rdr["CatKey"];
						rc.Name = (string)rdr["CatValue"];
						rc.IsMale = (string)rdr["Sex"] == "M";
						list.Add(rc);
					}
					rdr.Close();
					return list;
				}
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
			return new RacingCategoryList();
		}

		/// <summary>
		/// Loads the activity codes as course categories ordered by key, with trimmed names;
		/// returns an empty dictionary after a SQL error.
		/// </summary>
		public static CourseCategoryDictionary CourseCategories()
		{
			try
			{			
				Open();

				lock (sqlConnLock)
				{
					CourseCategoryDictionary list = new CourseCategoryDictionary();
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "SELECT * from ActivityCodes ORDER BY ActKey ASC";
					SqlCeDataReader rdr = cmd.ExecuteReader();
					while (rdr.Read())
					{
						list.Add(new CourseCategory((int)rdr["ActKey"],rdr["ActValue"].ToString().Trim()));
					}
					rdr.Close();
					return list;
				}
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
			return new CourseCategoryDictionary();
		}

		/// <summary>
		/// Replication endpoint used by Synchronize and CreateDatabase.
		/// </summary>
		private static string REP_URL="http://replication.example/sqlmereplication/sqlcesa30.dll";
		/// <summary>
		/// Cache for FindStorageDirectory: null until the first call, then kept for the life of the
		/// process.
		/// </summary>
		private static string dir = null;
		/// <summary>
		/// Picks the root entry that is both a directory and marked Temporary and has the most free
		/// bytes, and caches it in dir. If none is found, or on any error, the result is "\". Free
		/// space comes from the Windows CE or the desktop native call, chosen by
		/// Environment.OSVersion.Platform. Because the result is cached, a card inserted later is
		/// not seen while the process runs.
		/// </summary>
		static public string FindStorageDirectory()
		{
			if (dir == null)
			{
				try
				{
					// Set before the scan so that the root is the answer when no entry qualifies.
					dir = @"\";
					ulong freeBytesAvailable = 0;
					ulong totalNumberOfBytes = 0;
					ulong totalFreeBytes = 0;
					ulong max = 0;

					DirectoryInfo d = new DirectoryInfo(@"\");
					  
					// we want Temporary Storage cards only
					const FileAttributes attr = FileAttributes.Directory | FileAttributes.Temporary;
					  
					foreach (FileSystemInfo fsi in d.GetFileSystemInfos())
					{
						if ((fsi.Attributes & attr) == attr)
						{
							if (Environment.OSVersion.Platform == PlatformID.WinCE)
								NativeMethods.WCEGetDiskFreeSpaceEx(fsi.FullName,out freeBytesAvailable, out totalNumberOfBytes, out totalFreeBytes);
							else
								NativeMethods.GetDiskFreeSpaceEx(fsi.FullName,out freeBytesAvailable, out totalNumberOfBytes, out totalFreeBytes);
							// Only strictly more free space replaces the current pick, so among
							// cards with equal space the first one listed wins.
							if (freeBytesAvailable > max)
							{
								max = freeBytesAvailable;
								dir = fsi.FullName;
							}
						}
					}
				}
				catch (Exception)
				{
					dir = "\\";
				}
				catch
				{
					dir = "\\";
				}
			}
			return dir;
		}

		/// <summary>
		/// Returns a temp folder for the database engine, preferring a Temp folder on the chosen
		/// card and creating folders where needed. Example: with no card, FindStorageDirectory
		/// returns "\" and cardtempDir becomes "\Temp", the same as path, so the card branch
		/// creates it. Only when both creations fail does the root separator come back.
		/// </summary>
		public static string DatabaseTempDirectory()
		{
			string cardDir = FindStorageDirectory();
			string name = "Temp";
			// The folder used when the card has no Temp folder and one cannot be made there.
			string path = Path.DirectorySeparatorChar + "Temp";

			//put it in the temp directory on the card. If there is no temp directory
			// then put it in the \temp directory of the flash.  If that doesn't exist
			// then put it in the \ as a last resort
			string cardtempDir = Path.Combine(cardDir,name);

			if (Directory.Exists(cardtempDir))
				return cardtempDir;

			if (Directory.Exists(cardDir))
			{
				try
				{
					Directory.CreateDirectory(cardtempDir);
					return cardtempDir;
				}
				catch (Exception)
				{
					// fall through to try to create the directory
				}
			}

			if (Directory.Exists(path))
				return path;

			try
			{
				Directory.CreateDirectory(path);
				return path;
			}
			catch (Exception)
			{
				// Last fallback: the root of the file system.
				return Path.DirectorySeparatorChar.ToString();
			}
		}

        /// <summary>
        ///  Finds an interpolated date.
        /// </summary>
        /// <param name="race">Race to search time</param>
        /// <param name="latitude">target latitude</param>
        /// <param name="longitude">target longitude</param>
        /// <param name="low">Low time boundary, updated to new time boundary as a side-effect</param>
        /// <param name="high">High time boundary.</param>
        /// <returns></returns>
        public static DateTime Find(Race race, double latitude,double longitude,ref DateTime low,DateTime high)
		{
			// Searches the whole window from low to high with no early stop, since high doubles as
			// max and the quit distance is zero.
			return Find(race,latitude,longitude,ref low, high, high,Distance.FromMeters(0));
        }
        /// <summary>
        /// Returns the ElapsedDistanceKM of the waypoint that ends the last segment through which
        /// targetPosition interpolates, searching waypoints at or beyond wp's elapsed distance.
        /// Segments are pairs of consecutive waypoints in timestamp order. The scan does not stop
        /// at a match, so a later match overwrites an earlier one. Returns Distance.Minimum when
        /// nothing matches, when c or wp is null, or after a SQL error.
        /// </summary>
        public Distance Resync(Course c, Waypoint wp,Position targetPosition)
        {
            Distance distError = Distance.Minimum;

            if (c == null || wp == null)
                return distError;
            try
            {
                Open();

                lock (sqlConnLock)
                {
                    SqlCeCommand cmd = sqlConn.CreateCommand();
                    cmd.CommandText = "SELECT Timestamp,Longitude,Latitude,ElapsedDistanceKM FROM Waypoint WHERE CourseId=? AND ElapsedDistanceKM >= ? ORDER BY Timestamp ASC";
                    cmd.Parameters.Add(new SqlCeParameter("CourseID", System.Data.SqlDbType.UniqueIdentifier));
                    cmd.Parameters["CourseID"].Value = c.CourseId;
                    cmd.Parameters.Add(new SqlCeParameter("ElapsedDistanceKM", System.Data.SqlDbType.Float));
                    cmd.Parameters["ElapsedDistanceKM"].Value = wp.ElapsedDistance.ToKilometers().Value;
                    SqlCeDataReader rdr = cmd.ExecuteReader();
                    Position p1 = null;
                    Position p2 = null;
                    DateTime t1 = DateTime.MinValue;
                    DateTime t2 = DateTime.MinValue;

                    while (rdr.Read())
                    {
                        if (p1 == null)
                        {
                            t1 = (DateTime)rdr["Timestamp"];
                            p1 = new Position(new Latitude((double)rdr["Latitude"]), new Longitude((double)rdr["Longitude"]));
                        }
                        else
                        {
                            t2 = (DateTime)rdr["Timestamp"];
                            p2 = new Position(new Latitude((double)rdr["Latitude"]), new Longitude((double)rdr["Longitude"]));

                            // interpolate target position to see if time is found
                            DateTime found = Utilities.InterpolatePosition(p1, p2, targetPosition, t1, t2);
                            if (found != DateTime.MinValue)
                            {
                                // The stored distance is that of the row just read, the later end
                                // of the matching segment.
                                distError = Distance.FromKilometers((double)rdr["ElapsedDistanceKM"]);
                            }

                            p1 = p2;
                            t1 = t2;
                        }

                    }
                    rdr.Close();
                }

            }
            catch (SqlCeException e)
            {
                ShowErrors(e);
            }
            return distError;
        }
        /// <summary>
		/// Finds an interpolated date.
		/// </summary>
		/// <param name="race">Race to search time</param>
		/// <param name="latitude">target latitude</param>
		/// <param name="longitude">target longitude</param>
		/// <param name="low">Low time boundary, updated to new time boundary as a side-effect</param>
		/// <param name="high">High time boundary.</param>
		/// <returns></returns>
		public static DateTime Find(Race race, double latitude,double longitude,ref DateTime low,DateTime high,DateTime max,Distance distToQuit)
		{
			// Reads the race's positions between low and max in time order and asks
			// Utilities.InterpolatePosition about each consecutive pair. The first pair that
			// yields a time other than DateTime.MinValue wins. Once positions pass high, the
			// distance covered beyond it is summed, and the search gives up when that sum exceeds
			// distToQuit. Returns DateTime.MinValue when nothing is found, for a null race, or
			// after a SQL error.
			DateTime result = DateTime.MinValue;
			if (race == null)
			{
				return result;
			}
		
			// find the 2 waypoints whose times bracket the target time
			Position target = new Position(new Latitude(latitude),new Longitude(longitude));
			try
			{
				Open();

				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "SELECT Latitude, Longitude, Timestamp FROM Position WHERE RaceID = ? AND Timestamp BETWEEN ? and ? ORDER BY Timestamp";
					cmd.Parameters.Add(new SqlCeParameter("RaceId", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters.Add(new SqlCeParameter("Low", System.Data.SqlDbType.DateTime));
					cmd.Parameters.Add(new SqlCeParameter("Max", System.Data.SqlDbType.DateTime));
					cmd.Parameters["RaceId"].Value = race.RaceId;
					cmd.Parameters["Low"].Value = low;
					cmd.Parameters["Max"].Value = max;
					SqlCeDataReader rdr = cmd.ExecuteReader();
					Position p1 = Position.Empty;
					DateTime t1 = DateTime.MinValue;
					Position p2 = Position.Empty;
					DateTime t2 = DateTime.MinValue;
					Distance distance = Distance.FromMeters(0);
					while (rdr.Read())
					{
						if (p1 == Position.Empty)
						{
							t1 = (DateTime)rdr["Timestamp"];
							p1 =  new Position(new Latitude((double)rdr["Latitude"]),new Longitude((double)rdr["Longitude"]));
						}
						else
						{
							t2 = (DateTime)rdr["Timestamp"];
							p2 = new Position(new Latitude((double)rdr["Latitude"]),new Longitude((double)rdr["Longitude"]));
						
							// filter out first laps we will check the end
							if ( t2 > high)
							{ 
								// Only distance travelled after high counts toward distToQuit.
								// When high equals max, as in NumberLaps and FindLapTimes, no row
								// can pass high, because the query stops at max.
								distance = distance + p2.DistanceTo(p1);
								if (distance.IsGreaterThan(distToQuit))
								{
									rdr.Close();
									return result;
								}
							}
						
							// interpolate target position to see if time is found
							result = Utilities.InterpolatePosition(p1,p2,target,t1,t2);
							// On a match, low becomes the time of the pair's first position, so a
							// caller that keeps it can resume the search at the segment that
							// matched.
							if (result != DateTime.MinValue)
							{
								// update call by reference low
								low = t1;
								rdr.Close();
								return result;
							}
							else
							{
								// store in case we didn't find
								p1 = p2;
								t1 = t2;
							}
						}
					
					}
					rdr.Close();
				}
					
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
			return result;
		}

        /// <summary>
        ///  Finds the recorded position of a race at a given time.
        /// </summary>
        /// <param name="race">Race to search</param>
        /// <param name="target">Time of the recorded position</param>
        /// <returns></returns>
        public static Position Find(Race race, DateTime target)
        {
            
            // This default position is returned when the race is null, no position has exactly the
            // target timestamp, or a SQL error occurs.
            Position position = new Position(new Longitude(), new Latitude());
            
            if (race == null)
            {
                return position;
            }
            try
            {
                Open();

                lock (sqlConnLock)
                {
                    SqlCeCommand cmd = sqlConn.CreateCommand();
                    // Matching uses exact equality, so target must be a timestamp as stored, such
                    // as one from Positions(r); an interpolated time finds nothing.
                    cmd.CommandText = "SELECT * FROM Position WHERE RaceID = ? AND Timestamp=?";
                    cmd.Parameters.Add(new SqlCeParameter("RaceID", System.Data.SqlDbType.UniqueIdentifier));
                    cmd.Parameters["RaceID"].Value = race.RaceId;
                    cmd.Parameters.Add(new SqlCeParameter("target", System.Data.SqlDbType.DateTime));
                    cmd.Parameters["target"].Value = target;
               
                    SqlCeDataReader rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                       
                        position = new Position(new Latitude((double)rdr["Latitude"]), new Longitude((double)rdr["Longitude"]));
                        // break keeps the first of several rows that share the timestamp.
                        break;
                    }
                    rdr.Close();
                }
            }
            catch (SqlCeException e)
            {
                ShowErrors(e);
            }

            return position;
        }

        /// <summary>
        /// Accepts only non-empty relative names with no ".." segment, splitting on both separators
        /// so either style is checked. Example: "course1/start.wav" passes, while "..\x.wav",
        /// "a/../b.wav" and "\x.wav" are rejected. DownloadAudioFiles skips rejected names before
        /// creating any folder or file.
        /// </summary>
        static private bool IsRelativeSoundName(string name)
        {
            if (String.IsNullOrEmpty(name) || Path.IsPathRooted(name))
                return false;
            foreach (string part in name.Split('\\', '/'))
            {
                if (part == "..")
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes local .wav files in the first-level subfolders of the sound folder when their
        /// folder-relative name is not in the server list. The names are sorted once, so each check
        /// is a binary search. The local name is built with Path.Combine, so it matches a server
        /// name only when both use the same separator and spelling. Files directly in the sound
        /// folder, and other file types, are left alone.
        /// </summary>
        static private void PruneSoundFiles(GpsFileInfo[] fiArray)
        {
            // create the sorted file info list for the binary search
            List<string> fileInfoList = new List<string>(fiArray.Length);
            foreach (GpsFileInfo fInfo in fiArray)
                fileInfoList.Add(fInfo.Name);
            // BinarySearch needs the list sorted with the comparer it uses itself, and the default
            // Sort provides that.
            fileInfoList.Sort();

            DirectoryInfo soundDir = new  DirectoryInfo(Utilities.GetSoundPath);
            foreach (DirectoryInfo dInfo in soundDir.GetDirectories())
            {
                foreach (FileInfo fInfo in dInfo.GetFiles("*.wav"))
                {
                    string path = Path.Combine(dInfo.Name, fInfo.Name);
                    if (fileInfoList.BinarySearch(path) < 0)
                    {
                        File.Delete(Path.Combine(Utilities.GetSoundPath, path));
                    }
                }
            }
        }

        /// <summary>
        /// Brings the sound folder in line with the server's list for this login. It first prunes
        /// local files the server does not list, then downloads each listed file that is missing
        /// locally or whose server LastWriteTime is newer. Missing subfolders are created before a
        /// download. Any exception stops the loop and is shown as an "Error:" status and logged;
        /// "Finished.. " is reported in every case.
        /// </summary>
        public static void DownloadAudioFiles(string login)
        {
            Globals.CurrentRunState.OnStatusChangedEvent("Downloading Audio Files");
            GpsFileInfo[] fiArray;

            WebService ws = new WebService();
            HttpDownloader downloader = new HttpDownloader();
            string serverPath = "http://www.audio-files.example/CourseProfiles";

            try
            {
                // get a list of files to be downloaded from the server.
                // this method also removes file from the users sound directory that ar not on the server
                fiArray = ws.GetAudioFileInfo(login);
                PruneSoundFiles(fiArray);

                foreach (GpsFileInfo fi in fiArray)
                {
                    bool downLoadFile = false;

                    if (!IsRelativeSoundName(fi.Name))
                        continue;

                    string soundPath = Path.Combine(Utilities.GetSoundPath, Path.GetDirectoryName(fi.Name));
                    if (!Directory.Exists(soundPath))
                        Directory.CreateDirectory(soundPath);

                    string filePathName = Path.Combine(Utilities.GetSoundPath, fi.Name);
                    if (File.Exists(filePathName))
                    {
                        FileInfo deviceFileInfo = new FileInfo(filePathName);
                        // CompareTo > 0 means the server copy is newer; a local copy that is equal
                        // or newer is kept.
                        if (fi.LastWriteTime.CompareTo(deviceFileInfo.LastWriteTime) > 0)
                        {
                            downLoadFile = true;
                        }
                    }
                    else
                    {
                        downLoadFile = true;
                    }

                    if (downLoadFile)
                    {
                        Globals.CurrentRunState.OnStatusChangedEvent("Downloading " + Path.GetFileName(fi.Name));
                        downloader.GetServerFile(filePathName, Path.Combine(serverPath, fi.Name), 0);
                    }
                }

            }
            catch (Exception e)
            {
                Globals.CurrentRunState.OnStatusChangedEvent("Error: " + e.Message);
                Logging.LogErrors.Log(e);
            }

            Globals.CurrentRunState.OnStatusChangedEvent("Finished.. ");

        }

		/// <summary>
		/// Full sync for a login, in this order: orphan rows are removed, the "course" publication
		/// is merged with the server, then the audio files are refreshed.
		/// </summary>
		public static void Synchronize(string login,string password)
		{
            DeleteUnfinishedCourses();
            Synchronize("course",login, password);
            DownloadAudioFiles(login);
		}

		/// <summary>
		/// Merges the local database with the given publication using the supplied credentials. The
		/// shared connection is closed first, so it does not hold the file that replication opens
		/// through ConnectionString(). BeginSynchronize runs in the background while this thread
		/// pumps window messages every 100 ms until it completes. Progress arrives through
		/// StartTableUpload, StartTableDownload, Sync and SyncCompleted. SQL errors are reported,
		/// and the replication object is disposed in every case.
		/// </summary>
		public static void Synchronize(string publication,string login,string password)
		{		
			Close();
			SqlCeReplication repl = new SqlCeReplication();
			try
			{
				repl.InternetUrl = REP_URL;
				repl.Publisher = "dbserver2";
				repl.PublisherDatabase = "gpsTrainer";
				repl.PublisherLogin = login;
				repl.PublisherPassword = password;
				repl.Publication = publication;
				repl.SubscriberConnectionString = ConnectionString();
				repl.Subscriber = "courses";								
				IAsyncResult result = repl.BeginSynchronize(new AsyncCallback(SyncCompleted), new OnStartTableUpload(StartTableUpload), new OnStartTableDownload(StartTableDownload), new OnSynchronization(Sync), repl);
				do
				{
					Application.DoEvents();
					Thread.Sleep(100);			
				}while (!result.IsCompleted);
				// EndSynchronize raises any error the background run hit, so failures surface here
				// and reach the catch.
				repl.EndSynchronize(result);
				
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
			finally
			{
				repl.Dispose();
			}
		}

		/// <summary>
		/// The same file name as DatabasePath, but in the temp folder; it also depends on the
		/// current login.
		/// </summary>
		static string TempDatabasePath()
		{
			return Path.Combine(DatabaseTempDirectory(), RootClass.Root.CurrentUser.Login + ".sdf");
		}

        /// <summary>
        /// Each login has its own .sdf file in the application folder, which is why changing
        /// RootClass.Root.CurrentUser.Login and reopening switches databases.
        /// </summary>
        static string DatabasePath()
        {
			return Utilities.GetPath + RootClass.Root.CurrentUser.Login + ".sdf";

        }

        /// <summary>
        /// The engine also gets DatabaseTempDirectory() as its temp file directory, so the first
        /// call may trigger the storage card scan.
        /// </summary>
        static string ConnectionString()
        {
			return "Data Source = " + DatabasePath() +"; password=YOUR_DB_PASSWORD; temp file directory=" + DatabaseTempDirectory();
        }
		static string TempConnectionString()
		{
			return "Data Source = " + TempDatabasePath() +"; password=YOUR_DB_PASSWORD; temp file directory=" + DatabaseTempDirectory();
		}

		static void SyncCompleted(IAsyncResult ar)
		{
			Globals.CurrentRunState.OnSyncCompletedEvent(ar);

		}
		static void StartTableUpload(IAsyncResult ar, string tableName)
		{
			Globals.CurrentRunState.OnStatusChangedEvent("Uploading " + tableName);
		}
		static void StartTableDownload(IAsyncResult ar, string tableName)
		{
			Globals.CurrentRunState.OnStatusChangedEvent("Downloading " + tableName);
		}
		static void Sync(IAsyncResult ar, int percentComplete)
		{
			Globals.CurrentRunState.OnPercentCompleteChangedEvent(percentComplete);
		}

		/// <summary>
		/// Makes sqlConn an open connection to the current login's database. A connection that
		/// exists but is no longer Open is disposed and the flag cleared, so a new one is built. If
		/// opening fails, a status message naming the file is raised and FileNotFoundException is
		/// thrown. The callers' SqlCeException handlers do not catch that exception.
		/// </summary>
		public static void Open()
		{
			if ((sqlConn != null) && (sqlConn.State != ConnectionState.Open))
			{
				sqlConn.Close();
				sqlConn.Dispose();
				sqlConn = null;
				open = false;
			}
			if (!open)
			{
				try
				{
					sqlConn = new SqlCeConnection(ConnectionString());
					sqlConn.Open();
					open = true;
				}
				catch
				{
					open = false;
				}
				if (!open)
				{
					// Remove(0,13) drops the 13 characters of "Data Source =", and the Substring
					// cuts at the first semicolon. So only the file path follows "Can't open",
					// never the rest of the connection string.
					string err = "Can't open " + ConnectionString().Remove(0,13);
					err = err.Substring(0,err.IndexOf( ";" ));
					Globals.CurrentRunState.OnStatusChangedEvent(err);
					throw new FileNotFoundException(err);
				}
			}
		}

		/// <summary>
		/// Builds a course name from n and today's short date, inserting a counter from 2 upward
		/// while FindCourseDefinition finds the name taken. Example: "Loop.&lt;date&gt;" if free,
		/// otherwise "Loop.2.&lt;date&gt;", "Loop.3.&lt;date&gt;" and so on. The candidate
		/// "n.99.&lt;date&gt;" is returned without being checked. The date uses the current
		/// culture's short format.
		/// </summary>
		public static string GenName(string n)
		{
			string name = n + "." + DateTime.Now.ToShortDateString();
			for (int index = 2; index < 100; index++)
			{
				if (FindCourseDefinition(name) == null)
					break;

				name = n + "." + index.ToString(CultureInfo.CurrentCulture) + "." + DateTime.Now.ToShortDateString();
			}
			return name;
		}
		/// <summary>
		/// Removes orphan rows, closes the shared connection and compacts the database file in
		/// place; passing null to Compact keeps the same file. The next data call reopens the
		/// connection.
		/// </summary>
		public static void Compact()
		{
			DeleteUnfinishedCourses();
			
			try
			{			
				Close();
				using (SqlCeEngine engine = new SqlCeEngine(ConnectionString()))
				{
					engine.Compact(null);
				}
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
		}

		/// <summary>
		/// Closes and disposes the shared connection only when the open flag is set; otherwise it
		/// does nothing, so it can be called repeatedly.
		/// </summary>
		public static void Close()
		{
			if (open)
			{
				sqlConn.Close();
				sqlConn.Dispose();
				sqlConn = null;
				open = false;
			}
		}

		/// <summary>
		/// Reports a general exception through the run-state event and the error log and returns
		/// its message; a null exception gives "".
		/// </summary>
		static public string ShowErrors(Exception e)
		{
			if (e == null)
				return "";
			Globals.CurrentRunState.OnExceptionEvent(e);
			LogErrors.Log(e);
			return e.Message;
		}
		
		/// <summary>
		/// Turns a SQL Server Compact exception into one user message per error. For each error a
		/// detail block is built and logged as a warning: HResult in hex, message, native error,
		/// source, and the non-zero or non-empty parameters. The user-facing text is a fixed
		/// message for the native codes listed or the one HResult, otherwise the detail block. Each
		/// error raises its own exception event, and the returned string is the message of the last
		/// error. An exception whose native error is 28802 returns "" with no event or log.
		/// </summary>
		static public string ShowErrors(SqlCeException e)
		{
			string s = "";
			if (e == null)
				return s;
			SqlCeErrorCollection errorCollection  = e.Errors;
			StringBuilder bld = new StringBuilder();
		 
			if (e.NativeError == 28802)
				return "";
			
			foreach (SqlCeError error in errorCollection)
			{
				// HResult is written in uppercase hex with "X", the same format the 80040E19
				// comparison below relies on.
				bld.Append("\r\n Error Code: " + error.HResult.ToString("X",CultureInfo.InvariantCulture));
				bld.Append("\r\n Message   : " + error.Message);
				bld.Append("\r\n Minor Err.: " + error.NativeError);
				bld.Append("\r\n Source    : " + error.Source);
				

				foreach(int numPar in error.NumericErrorParameters)
				{	
					if (0 != numPar) 
						bld.Append("\r\n Num. Par. : " + numPar);
				}
		        
				foreach(string errPar in error.ErrorParameters)
				{	
					if (!String.IsNullOrEmpty(errPar))
						bld.Append("\r\n Err. Par. : " + errPar);
	     		}

				if (error.NativeError == 25015)
					s = "Not enough free memory for database.";
				else if (error.NativeError == 25017)
					s= "Cannot read/write database.";
				else if (error.NativeError == 25037)
					s = "Not enough free memory for database.";
				else if (error.NativeError == 25038)
					s = "Not enough free memory for database.";
				else if (error.NativeError == 25039)
					s = "Cannot read/write database.";
				else if (error.NativeError == 25047)
					s = "Cannot read/write database.";
				else if (error.NativeError == 25048)
					s = "Cannot read/write database.";
				else if (error.NativeError == 25049)
					s = "Cannot read/write database.";
				else if (error.NativeError == 25050)
					s = "Cannot read/write database.";
				else if (error.NativeError == 25051)
					s = "Cannot read/write database.";
				else if (error.NativeError == 25092)
					s= "Cannot read/write database.";
				else if (error.NativeError == 25506)
					s = "Not enough free memory for database.";
				else if (error.NativeError == 28017)
					s = "Unable to connect to the gpsTrainer database server. Please check that your Pocket PC is connected to the internet.";
				else if (error.NativeError == 28018)
					s = "Unable to connect to the gpsTrainer database server. Please check that your Pocket PC is connected to the internet.";
				else if (error.NativeError == 28019)
					s = "Unable to connect to the gpsTrainer database server. Please check that your Pocket PC is connected to the internet.";
				else if (error.NativeError == 28035)
					s = "Unable to connect to the gpsTrainer database server. Please check that your Pocket PC is connected to the internet.";
				else if (error.NativeError == 28037)
					s = "Unable to connect to the gpsTrainer database server. Please check that your Pocket PC is connected to the internet.";
				else if (error.NativeError == 28038)
					s = "Unable to connect to the gpsTrainer database server. Please check that your Pocket PC is connected to the internet.";
				else if (error.NativeError == 28581)
					s = "Unable to connect to the gpsTrainer database server. Please check that your Pocket PC is connected to the internet.";
				else if (error.NativeError == 29060)
					s = "Incorrect password specified";
				else if (error.HResult.ToString("X",CultureInfo.InvariantCulture) == "80040E19")
					s = "Unable to connect to the gpsTrainer database server. Please check that your Pocket PC is connected to the internet.";
				else
					s = bld.ToString();

				Globals.CurrentRunState.OnExceptionEvent(new Exception(s));
				LogErrors.LogWarning(bld.ToString());
				// The builder is cleared so each error's detail block is logged on its own.
				bld.Remove( 0, bld.Length );
			}
			return s;
		}
		
		/// <summary>
		/// Size in bytes of the current login's database file. FileInfo.Length throws when the file
		/// does not exist, so DatabaseExists is the check to make first.
		/// </summary>
		public static long DatabaseSize()
		{
			FileInfo info = new FileInfo(DatabasePath());
			return info.Length;
		}

		/// <summary>
		/// Size in bytes of the temp copy, with the same precondition through TempDatabaseExists.
		/// </summary>
		public static long TempDatabaseSize()
		{
			FileInfo info = new FileInfo(TempDatabasePath());
			return info.Length;
		}

		public static bool DatabaseExists()
		{
			return File.Exists(DatabasePath());
		}

		public static bool TempDatabaseExists()
		{
			return File.Exists(TempDatabasePath());
		}

		/// <summary>
		/// Closes the shared connection so the file is not held open, then deletes it. An
		/// IOException is reported and rethrown.
		/// </summary>
		public static void DeleteDatabase()
		{
			try
			{
				Close();
				File.Delete(DatabasePath());
			}
			catch (IOException e)
			{
				Globals.CurrentRunState.OnExceptionEvent(e);
				throw;
			}
		}
		/// <summary>
		/// Creates a subscriber database for the "course" publication at the given connection
		/// string.
		/// </summary>
		public static bool	CreateDatabase(string login,string password,string connectionString)
		{

			return CreateDatabase("course", login,password,connectionString, AddOption.CreateDatabase);
		}
		
		/// <summary>
		/// Creates a subscriber database for the "course" publication in the current login's own
		/// database file.
		/// </summary>
		public static bool	CreateDatabase(string login,string password)
		{
			
			return CreateDatabase("course", login,password, ConnectionString(), AddOption.CreateDatabase);
		}
		
		/// <summary>
		/// Adds a subscription with the given option and runs a first synchronization, so the local
		/// file receives the publication's data. The shared connection is closed first. Unlike
		/// Synchronize, this loop pumps messages without sleeping between checks. Returns true only
		/// when the synchronization ends without a SqlCeException. Other exception types reach the
		/// caller after the replication object is disposed.
		/// </summary>
		public static bool	CreateDatabase(string publication, string user,string password, string connectionString, AddOption option)
		{
            bool result = false;
            Close();
			
			// get a subscription
			SqlCeReplication repl = new SqlCeReplication();
			try
			{
				repl.InternetUrl = REP_URL;
				repl.InternetLogin = "";
				repl.InternetPassword = "";
				repl.Publisher = "dbserver2";
				repl.PublisherDatabase = "gpsTrainer";
				repl.PublisherLogin = user;
				repl.PublisherPassword = password;
				repl.Publication = publication;
				repl.SubscriberConnectionString = connectionString;
				repl.Subscriber = "gpsTrainer";
				// Row-count validation makes the synchronization compare row counts of the
				// published tables after merging.
				repl.Validate = ValidateType.RowCountOnly;
				repl.AddSubscription(option);
				IAsyncResult asyncResult = repl.BeginSynchronize(new AsyncCallback(SyncCompleted), new OnStartTableUpload(StartTableUpload), new OnStartTableDownload(StartTableDownload), new OnSynchronization(Sync), repl);
				do
				{
					Application.DoEvents();
				}while (!asyncResult.IsCompleted);
				repl.EndSynchronize(asyncResult);
				result = true;
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
			finally
			{
				repl.Dispose();
			}
            return result;
		}



		/// <summary>
		/// Inserts each course row from the XML file through InsertCourse, which also adds a
		/// DownloadCourse row for the current user.
		/// </summary>
		static private void ImportCourse(DataTable dt)
		{
			for (int index = 0; index < dt.Rows.Count ; index++)
			{
				Course c = new Course();
				c.CourseId = (Guid)dt.Rows[index]["CourseId"];
				c.Name = (string)dt.Rows[index]["Name"];
				c.ElapsedDistance = Distance.FromKilometers((double)dt.Rows[index]["DistanceKM"]);
				if (dt.Rows[index]["Comments"] != System.DBNull.Value)
					c.Comments = (string)dt.Rows[index]["Comments"];
				c.AltitudeGain = Distance.FromKilometers((double)dt.Rows[index]["AltitudeGainKM"]);
				c.AltitudeLoss = Distance.FromKilometers((double)dt.Rows[index]["AltitudeLossKM"]);
				c.CourseCategoryKey = (int)dt.Rows[index]["ActivityCode"];
				c.Login = (string)dt.Rows[index]["Login"];
				c.Laps = (int)dt.Rows[index]["Laps"];
				c.WaypointsVerified = (bool)dt.Rows[index]["WaypointsVerified"];
				DataLayer.InsertCourse(c);
			}
		}
		
		static private void ImportRace(DataTable dt)
		{
			for (int index = 0; index < dt.Rows.Count ; index++)
			{
				Race r = new Race();
				// A stub course carrying only CourseId is enough, because InsertRace reads nothing
				// else from r.Course.
				r.Course = new Course();
				r.Course.CourseId = (Guid)dt.Rows[index]["CourseId"];
				r.RaceId = (Guid)dt.Rows[index]["RaceId"];
				if (dt.Rows[index]["Comments"] != System.DBNull.Value)
					r.Comments = (string)dt.Rows[index]["Comments"];
				r.GoalTime = TimeSpan.FromTicks((long)dt.Rows[index]["GoalTimeTicks"]);
				r.StartTime = (DateTime)dt.Rows[index]["StartTime"];
				r.FinishTime = (DateTime)dt.Rows[index]["FinishTime"];
				r.ElapsedDistance = Distance.FromKilometers((double)dt.Rows[index]["DistanceKM"]);
				r.AltitudeGain = Distance.FromKilometers((double)dt.Rows[index]["AltitudeGainKM"]);
				r.AltitudeLoss = Distance.FromKilometers((double)dt.Rows[index]["AltitudeLossKM"]);
				r.TargetRaceId = (Guid)dt.Rows[index]["TargetRaceId"];
				r.Login = (string)dt.Rows[index]["Login"];
				DataLayer.InsertRace(r);
			}
		}
		
		static private void ImportPosition(DataTable dt)
		{
			for (int index = 0; index < dt.Rows.Count ; index++)
			{
				Position p = new Position(new Longitude((double)dt.Rows[index]["Longitude"]),new Latitude((double)dt.Rows[index]["Latitude"]));
				DateTime date = (DateTime)dt.Rows[index]["Timestamp"];
				// A stub race carrying only RaceId is enough for InsertPosition.
				Race r = new Race();
				r.RaceId = (Guid)dt.Rows[index]["RaceID"];
				DataLayer.InsertPosition(p,date,r);
			}
		}
		
		/// <summary>
		/// Inserts waypoint rows in table order while keeping a running sum of the distances
		/// between consecutive rows. That sum replaces any stored ElapsedDistanceKM below zero.
		/// Example: three rows 0.3 km and 0.5 km apart, each stored as -1, get 0, 0.3 and 0.8 km.
		/// The sum follows the route only when rows are in route order, which Export provides by
		/// sorting waypoints on Timestamp.
		/// </summary>
		static private void ImportWaypoint(DataTable dt)
		{
			Distance total = Distance.FromCentimeters(0);
			Waypoint prev = null;
			for (int index = 0; index < dt.Rows.Count ; index++)
			{
				Waypoint w = new Waypoint();
				w.CourseId = (Guid)dt.Rows[index]["CourseId"];
				w.Timestamp = (DateTime)dt.Rows[index]["Timestamp"];
				w.Longitude = new Longitude((double)dt.Rows[index]["Longitude"]);
				w.Latitude = new Latitude((double)dt.Rows[index]["Latitude"]);
				w.Altitude = Altitude.FromKilometers((double)dt.Rows[index]["AltitudeKM"]);
				w.Heading = new Azimuth((double)dt.Rows[index]["Heading"]);
				if (prev != null)
					total = total.Add(prev.DistanceTo(w));
				w.ElapsedDistance = Distance.FromKilometers((double)dt.Rows[index]["ElapsedDistanceKM"]);
				if (w.ElapsedDistance.ToCentimeters().Value < 0)
					w.ElapsedDistance = total;
				w.WaypointType = (WaypointType)dt.Rows[index]["WaypointType"];
				DataLayer.InsertWaypoint(w);
				prev = w;
			}
		}
		
		/// <summary>
		/// Inserts users from the file whose trimmed login is not already in the database; existing
		/// users are left unchanged.
		/// </summary>
		static private void	ImportUsers(DataTable dt)
		{
			UserDictionary users = DataLayer.Users();
			for (int index = 0; index < dt.Rows.Count ; index++)
			{
				User u = new User();
				u.Login = (string)dt.Rows[index]["Login"];
				u.Login = u.Login.Trim();
				if (!users.ContainsKey(u.Login))
				{
					u.Password = (string)dt.Rows[index]["Password"];
					u.FirstName = (string)dt.Rows[index]["FirstName"];
					u.LastName = (string)dt.Rows[index]["LastName"];
					u.Street = (string)dt.Rows[index]["Street"];
					u.City = (string)dt.Rows[index]["City"];
					u.State = (string)dt.Rows[index]["State"];
					u.Email = (string)dt.Rows[index]["Email"];
					u.IsMale = (string)dt.Rows[index]["Sex"] == "M";
					u.BirthDate = (DateTime)dt.Rows[index]["BirthDate"];
					u.RacingCategoryKey = (int)dt.Rows[index]["RacingCategory"];
					DataLayer.InsertUser(u);
				}
			}
		}
		
		/// <summary>
		/// Loads race.xml with its schema from the application folder and inserts its tables in the
		/// order course, race, position, waypoint, users. The import holds sqlConnLock, and each
		/// insert method takes it again on the same thread, which the re-entrant lock allows.
		/// Errors from reading the files or opening the database reach the caller.
		/// </summary>
		public static void Import()
		{
			Open();
			lock (sqlConnLock)
			{
				DataSet ds = new DataSet();
				ds.Locale = CultureInfo.InvariantCulture;
				ds.ReadXmlSchema(Utilities.GetPath + "race.schema.xml");
				ds.ReadXml(Utilities.GetPath + "race.xml");
				
				ImportCourse(ds.Tables["Course"]);
				ImportRace(ds.Tables["Race"]);
				ImportPosition(ds.Tables["Position"]);
				ImportWaypoint(ds.Tables["Waypoint"]);
				ImportUsers(ds.Tables["Users"]);
			}
		}
		
		/// <summary>
		/// Writes the Race, Users, Course, Position and Waypoint tables in full to race.xml and
		/// race.schema.xml in the application folder, after removing orphan rows. Waypoints are
		/// sorted by Timestamp, so ImportWaypoint can rebuild missing distances in that order.
		/// </summary>
		public static void Export()
		{
			DataLayer.DeleteUnfinishedCourses();
			
			// Open the database
			
			Open();
			lock (sqlConnLock)
			{
				SqlCeDataAdapter dp = new SqlCeDataAdapter("Select * from race",sqlConn);
				DataSet ds = new DataSet();
				ds.Locale = CultureInfo.InvariantCulture;
				DataTable dt = ds.Tables.Add("Race");
				dp.Fill(dt);
				
				dp = new SqlCeDataAdapter("Select * from Users",sqlConn);
				dt = ds.Tables.Add("Users");
				dp.Fill(dt);
				
				dp = new SqlCeDataAdapter("Select * from Course",sqlConn);
				dt = ds.Tables.Add("Course");
				dp.Fill(dt);
				
				dp = new SqlCeDataAdapter("Select * from Position",sqlConn);
				dt = ds.Tables.Add("Position");
				dp.Fill(dt);
				
				dp = new SqlCeDataAdapter("Select * from Waypoint order by Timestamp",sqlConn);
				dt = ds.Tables.Add("Waypoint");
				dp.Fill(dt);
				ds.WriteXml(Utilities.GetPath + "race.xml");
				ds.WriteXmlSchema(Utilities.GetPath + "race.schema.xml");
			}
		}

		/// <summary>
		/// Exports a single race to the same race.xml files that Export writes, replacing them. The
		/// files hold its Race row, its positions, its course's Course and Waypoint rows, and the
		/// whole Users table.
		/// </summary>
		public static void ExportRace(Race r)
		{
			if (r == null)
				return;
			
			// Open the database
			
			Open();
			lock (sqlConnLock)
			{
				SqlCeDataAdapter dp = new SqlCeDataAdapter("Select * from race where RACEID=?",sqlConn);
				dp.SelectCommand.Parameters.Add(new SqlCeParameter("RaceId", System.Data.SqlDbType.UniqueIdentifier)).Value = r.RaceId;
				DataSet ds = new DataSet();
				ds.Locale = CultureInfo.InvariantCulture;
				DataTable dt = ds.Tables.Add("Race");
				dp.Fill(dt);
				
				dp = new SqlCeDataAdapter("Select * from Users",sqlConn);
				dt = ds.Tables.Add("Users");
				dp.Fill(dt);

				dp = new SqlCeDataAdapter("Select * from Course where CourseId=?",sqlConn);
				dp.SelectCommand.Parameters.Add(new SqlCeParameter("CourseId", System.Data.SqlDbType.UniqueIdentifier)).Value = r.Course.CourseId;
				dt = ds.Tables.Add("Course");
				dp.Fill(dt);
				
				dp = new SqlCeDataAdapter("Select * from Position where RaceId=?",sqlConn);
				dp.SelectCommand.Parameters.Add(new SqlCeParameter("RaceId", System.Data.SqlDbType.UniqueIdentifier)).Value = r.RaceId;
				dt = ds.Tables.Add("Position");
				dp.Fill(dt);
				
				dp = new SqlCeDataAdapter("Select * from Waypoint where CourseId=?",sqlConn);
				dp.SelectCommand.Parameters.Add(new SqlCeParameter("CourseId", System.Data.SqlDbType.UniqueIdentifier)).Value = r.Course.CourseId;
				dt = ds.Tables.Add("Waypoint");
				dp.Fill(dt);
				ds.WriteXml(Utilities.GetPath + "race.xml");
				ds.WriteXmlSchema(Utilities.GetPath + "race.schema.xml");
			}
		}

		/// <summary>
		/// Writes race.csv in the application folder: a header of "Longitude,Latitude," plus the
		/// course name, then one longitude,latitude line per position in time order. If the file
		/// cannot be created, a message box is shown and the method returns. Numbers are turned
		/// into text with the current culture. The writer is closed in every case.
		/// </summary>
		public static void	ExportRaceCsv(Race r)
		{
			if (r == null)
				return;
			
			StreamWriter w = null;
			string file = Utilities.GetPath + "race.csv";
			try
			{
				w = File.CreateText(file);
			}
			catch (Exception)
			{
				MessageBox.Show("Unable to create data file" + file);
				return;
			}
			// Open the database
			try
			{
				Open();
				lock (sqlConnLock)
				{
					SqlCeCommand cmd = sqlConn.CreateCommand();
					cmd.CommandText = "SELECT * from Position WHERE raceID = ? ORDER BY Timestamp";
					cmd.Parameters.Add(new SqlCeParameter("RaceId", System.Data.SqlDbType.UniqueIdentifier));
					cmd.Parameters["RaceId"].Value = r.RaceId;
					SqlCeDataReader rdr = cmd.ExecuteReader();
                    w.WriteLine("Longitude,Latitude," + r.Course.Name);
					while (rdr.Read())
					{
                        w.WriteLine(((double)rdr["Longitude"]) + "," + ((double)rdr["Latitude"]));
					}
					rdr.Close();
				}
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
			finally
			{
				if (w != null)
				   w.Close();
			}

		}

				
		/// <summary>
		/// Splits a race into pieces of length d. It walks the positions between StartTime and
		/// FinishTime in order. Each time the distance since the last split reaches d, it
		/// interpolates the crossing point and time and adds a Split of (running total, time since
		/// the previous split). r.Splits is cleared and r.SplitDistance set first, so after a SQL
		/// error the list holds only the splits found so far.
		/// </summary>
		public static void FindSplitTimes(Race r,Distance d)
		{
			r.Splits.Clear();
			r.SplitDistance = d;

			try
			{           
                    Open();
                    lock (sqlConnLock)
                    {
                        SqlCeCommand cmd = sqlConn.CreateCommand();
                        cmd.CommandText = "Select Latitude, Longitude, Timestamp FROM Position where RaceId =? AND Timestamp BETWEEN ? and ? ORDER BY Timestamp";
                        cmd.Parameters.Add(new SqlCeParameter("RaceId", System.Data.SqlDbType.UniqueIdentifier));
                        cmd.Parameters.Add(new SqlCeParameter("Low", System.Data.SqlDbType.DateTime));
                        cmd.Parameters.Add(new SqlCeParameter("Hi", System.Data.SqlDbType.DateTime));
                        cmd.Parameters["RaceId"].Value = r.RaceId;
                        cmd.Parameters["Low"].Value = r.StartTime;
                        cmd.Parameters["Hi"].Value = r.FinishTime;
                        Position prev = null;
                        
                        Distance toFill = Distance.Empty;
                        Distance runningTotal = new Distance(0, d.Units);      
                        DateTime lastSplit = DateTime.MinValue;
                        DateTime prevTime = DateTime.MinValue;
                        DateTime prevPassTime = DateTime.MinValue;
                        SqlCeDataReader rdr = cmd.ExecuteReader();
                        int lat = rdr.GetOrdinal("Latitude");
                        int lon = rdr.GetOrdinal("Longitude");
                        int time = rdr.GetOrdinal("Timestamp");
                        while (rdr.Read())
                        {
                            Position p = new Position(new Latitude((double)rdr[lat]), new  Longitude((double)rdr[lon]));
                            prevPassTime = (DateTime)rdr[time];
                            if (prev == null)
                            {
                                toFill = Distance.Empty;
                                prev = p;
                                prevTime = prevPassTime;
                                lastSplit = prevPassTime;
                            }
                            else
                            {
                                // Loops so that one long segment between two fixes can produce
                                // several splits. After each split the segment restarts from the
                                // split point and its interpolated time.
                                while (true)
                                {
                                    Distance dist = prev.DistanceTo(p,true);
                                    Distance cumulativeSoFar = toFill.Add(dist);
                                    if (cumulativeSoFar.IsGreaterThanOrEqualTo(d))
                                    {
                                        Position split = prev.TranslateTo(prev.BearingTo(p), d.Subtract(toFill));
                                        
                                        Distance distanceIntoLap = d.Subtract(toFill);
                                        // Example: a 200 m segment taking 40 s, with 50 m still
                                        // needed, gives 0.25, so the split time is 10 s after
                                        // prevTime.
                                        double percentIntoLap = distanceIntoLap.Divide(dist).Value;
                                        TimeSpan aLap = prevPassTime.Subtract(prevTime);
                                        DateTime tAtSplit = prevTime.AddTicks((long)(aLap.Ticks * percentIntoLap));
                                        runningTotal = runningTotal.Add(d);
                                        r.Splits.Add(new Split(runningTotal, tAtSplit.Subtract(lastSplit)));
                                        lastSplit = tAtSplit;
                                        toFill = Distance.Empty;
                                        prev = split;
                                        // The split point and its time become the new segment
                                        // start, so the rest of the segment counts toward the next
                                        // split.
                                        prevTime = lastSplit; 
                                    }
                                    else
                                    {
                                        toFill = cumulativeSoFar;
                                        prev = p;
                                        prevTime = prevPassTime;
                                        break;
                                    }
                                }
                            }


                        }
                        rdr.Close();
                        Distance lastDistance = runningTotal.Add(toFill);
                        // cheap way to compensate for double rounding errors
                        runningTotal = lastDistance.ToUnitType(d.Units);
                        // The leftover after the last full split becomes its own split when it is
                        // 100 m or more, or when no split exists yet; otherwise it is folded into
                        // the last split. Example: with d = 1 km and 3.05 km covered, splits fall
                        // at 1, 2 and 3 km. The 50 m leftover then turns the last split into 3.05
                        // km and extends its time. With 3.4 km covered, a fourth split of 3.4 km
                        // is added instead.
                        if (!(toFill.IsLessThan(Distance.FromMeters(100))) || r.Splits.Count < 1)
                            r.Splits.Add(new Split(runningTotal, prevPassTime.Subtract(lastSplit)));
                        else
                        {
                            Split lastSplitTime = r.Splits[r.Splits.Count - 1];
                            lastSplitTime.Distance = runningTotal;
                            lastSplitTime.TimeSpan = lastSplitTime.TimeSpan.Add(prevPassTime.Subtract(lastSplit));
                        }
                    }
				
			}
			catch (SqlCeException e)
			{
				ShowErrors(e);
			}
		}
		/// <summary>
		/// Writes the loader's SystemPath value as val with target appended. The key is opened for
		/// writing under HKEY_LOCAL_MACHINE.
		/// </summary>
		private static void AppendKey(string target, string[] val)
		{
			List<string> list = new List<string>(val);
			list.Add(target);
			using (RegistryKey loader = Registry.LocalMachine.OpenSubKey(@"Loader\", true))
				loader.SetValue("SystemPath", list.ToArray());
		}
		/// <summary>
		/// Exact, case-sensitive match of target against each entry.
		/// </summary>
		private static bool Found(string target, string[] strings)
		{
			for (int index = 0; index < strings.Length ; index++) 
			{

				if (strings [index] == target)
					return true;
			}
			return false;
		}
		/// <summary>
		/// When the application folder lies on the storage card found by FindStorageDirectory, this
		/// makes sure two SQL Mobile folders on that card are listed in the loader's SystemPath
		/// value. With no card ("\") it does nothing.
		/// </summary>
		private static void	VerifySQLMobileSearchPath()
		{
			string path = Utilities.GetPath;
			string card = FindStorageDirectory();
			if (card == @"\") return;
			// IndexOf is a plain substring test, so the card path appearing anywhere in the
			// application path counts as being on the card.
			if (path.IndexOf(card) >= 0)
			{
				// if the database is on the card, ensure the SQL Mobile dlls are on the search path
				string[] val;
				using (RegistryKey loader = Registry.LocalMachine.OpenSubKey(@"Loader\"))
					val = (string[])loader.GetValue("SystemPath");
				string target = card + Path.DirectorySeparatorChar + @"Microsoft SQL Mobile 2005" + Path.DirectorySeparatorChar;
				if (!Found(target, val))
					AppendKey(target, val);
				
				// The value is read again so that the second check sees, and AppendKey keeps, the
				// entry the first step may have just added.
				using (RegistryKey loader = Registry.LocalMachine.OpenSubKey(@"Loader\"))
					val = (string[])loader.GetValue("SystemPath");
				target = card + Path.DirectorySeparatorChar + @"Microsoft SQL Mobile 2005 Replication" + Path.DirectorySeparatorChar;
				if (!Found(target, val))
					AppendKey(target, val);
					
			}
		}
	   
	}
}
