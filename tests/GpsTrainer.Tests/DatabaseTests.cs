/*
 * Tests that drive sign-in, the course list, synchronizing, export and import, compacting and lap
 * and split times through the program's own forms and DataLayer, reaching private members with
 * Field and Call from Shared. Each test gets a fresh state: the constructor clears the forms,
 * gives the test its own publisher file through an environment variable, sets the current user to
 * demo and deletes demo's database if it exists. Dispose clears the forms again and deletes that
 * publisher file. Record writes courses straight through DataLayer, Relist reloads them into the
 * main form, and Listed reads back the order shown. DataLayer acts on the database of
 * RootClass.Root.CurrentUser.Login, so UseDatabase and DropDatabases switch databases by changing
 * that login.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GeoFramework;
using Xunit;
using static CalraNia.GpsTrainer.Tests.Shared;

namespace CalraNia.GpsTrainer.Tests
{
	/// <summary>
	/// Sign-in and the local database (issue 4; jobs 1-3, 9-13), run through the sign-in form, the main
	/// form's handlers and DataLayer, on databases merged with a publisher of this class.
	/// </summary>
	public class DatabaseTests : IDisposable
	{
		/// <summary>
		/// Evaluated once for the whole run; the GUID keeps this run's files apart from any other
		/// run's.
		/// </summary>
		static readonly string Folder = Path.Combine(Path.GetTempPath(), "gpstrainer-db-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own publisher file in
		/// the shared folder.
		/// </summary>
		readonly string publisher = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".sqlite");

		public DatabaseTests()
		{
			Shared.DropForms();
			Directory.CreateDirectory(Folder);
			// Set before any database call in the test, so the publisher in use is this test's new
			// file.
			Environment.SetEnvironmentVariable("GPSTRAINER_PUBLISHER", publisher);
			RootClass.Root.CurrentUser = new User { Login = "demo", Password = "demo" };
			// Each test starts with no demo database; the first-sign-in test depends on this to
			// see the create prompt.
			if (DataLayer.DatabaseExists())
				DataLayer.DeleteDatabase();
		}

		public void Dispose()
		{
			Shared.DropForms();
			// File.Delete does not throw when the file was never created, for example in a test
			// that never reaches the publisher.
			File.Delete(publisher);
		}

		[Fact]
		public void FirstSignInCreatesTheDatabaseLaterSignInsUseItAndTheLoginIsSaved()
		{
			// With no local database, the first sign-in shows exactly one message, the create
			// prompt, then creates the database and shows the main form.
			Assert.Equal(new[] { "Attempting to create gpsTrainer database. Please enable your internet connection - ie. ActiveSync" },
				SignIn("demo", "demo"));
			Assert.True(DataLayer.DatabaseExists());
			Assert.Equal("demo", RootClass.Root.CurrentUser.Login);
			Assert.True(FormManager.Forms.MainForm.Visible);

			// The database now exists, so no message is shown. ReadSettings reloads the stored
			// settings, and because SignIn checks Save Password, the login and password come back.
			Assert.Empty(SignIn("demo", "demo"));
			Assert.Equal("demo", RootClass.Root.CurrentUser.Login);
			Globals.CurrentRunState.ReadSettings();
			Assert.Equal("demo", Globals.SignIn);
			Assert.True(Globals.SavePassword);
			Assert.Equal("demo", Globals.Password);
		}

		[Fact]
		public void SignInRefusesAnEmptyLoginAWrongPasswordAndALoginTheServerDoesNotKnow()
		{
			// The database is created directly so that the empty login and the wrong password are
			// checked against an existing database.
			DataLayer.CreateDatabase("demo", "demo");
			Assert.Equal(new[] { "Please enter a login" }, SignIn("", "demo"));
			Assert.Equal(new[] { "Sign In failed" }, SignIn("demo", "wrong"));

			// Only the last message is checked, because earlier ones such as the create prompt may
			// come first; afterwards DatabaseExists reports false.
			Assert.Equal("Sign In failed", SignIn("nobody", "nobody").Last());
			Assert.False(DataLayer.DatabaseExists());
		}

		[Fact]
		public void AnAccountThatIsNotActiveKeepsAtMostThreeCourses()
		{
			SignIn("demo", "demo");
			// Three courses fill the limit for an inactive account, so the New Course handler
			// refuses with one message and the course form stays hidden.
			for (int i = 0; i < 3; i++)
				Record("Course " + i, 3, 5, 50, TimeSpan.FromMinutes(30));
			Relist();

			Assert.False(RootClass.Root.CurrentUser.IsActive);
			Assert.Equal(new[] { "In order to save more than 3 courses you must set up an account at www.coursesite.example" },
				Dialogs(() => Call(FormManager.Forms.MainForm, "menuItemNewCourse_Click", new MenuItem(), EventArgs.Empty)));
			Assert.False(FormManager.Forms.CourseForm.Visible);
		}

		[Fact]
		public void TheCourseListShowsASportSortsByEachColumnAndUpDownMoveTheSelection()
		{
			SignIn("demo", "demo");
			Record("A", 3, 5, 50, TimeSpan.FromMinutes(30));
			Record("B", 1, 20, 10, TimeSpan.FromMinutes(40));
			Record("C", 3, 10, 100, TimeSpan.FromMinutes(20));
			Relist();
			Form main = FormManager.Forms.MainForm;

			// Sort index i must give expected[i] for the three courses. For example, "ACB" matches
			// the distances 5, 10 and 20 km in ascending order, "CAB" matches the gains 100, 50
			// and 10 m in descending order, and index 3 sorts by name.
			string[] expected = { "BAC", "ACB", "CAB", "ABC" };
			for (int i = 0; i < expected.Length; i++)
			{
				DropDown("sortByDropDown").SelectedIndex = i;
				Assert.Equal(expected[i], Listed());
			}

			ListBox show = DropDown("pocketPCDropDownShow");
			// Choosing Running leaves A and C, both recorded with sport key 3; B, recorded with
			// key 1, drops out.
			show.SelectedIndex = show.Items.Cast<CourseCategory>().ToList().FindIndex(c => c.Name == "Running");
			Assert.Equal("AC", Listed());
			// The keys reach the focused control (the sort drop-down's arrow) first, as on the screen.
			Control focused = main;
			// Follows the ActiveControl chain down to the innermost control that has focus.
			while (focused is ContainerControl && ((ContainerControl)focused).ActiveControl != null)
				focused = ((ContainerControl)focused).ActiveControl;
			foreach (Keys key in new[] { Keys.Down, Keys.Down, Keys.Down, Keys.Up })
			{
				// 0x100 is WM_KEYDOWN. PreProcessMessage lets the control handle the arrow keys
				// the way it does for a real key press; after Down, Down, Down, Up the selection
				// ends on A.
				Message m = Message.Create(focused.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
				focused.PreProcessMessage(ref m);
			}
			Assert.Equal("A", Selected());
			show = DropDown("pocketPCDropDownShow");
			// The last entry of the sport list shows every course again.
			show.SelectedIndex = show.Items.Count - 1;
			Assert.Equal("ABC", Listed());
		}

		[Fact]
		public void RenameACourseThenDeleteARaceAndACourse()
		{
			SignIn("demo", "demo");
			Course a = Record("A", 3, 5, 50, TimeSpan.FromMinutes(30));
			Course b = Record("B", 3, 8, 50, TimeSpan.FromMinutes(30));
			Relist();
			MainForm main = FormManager.Forms.MainForm;
			a = RootClass.Root.Courses.Find("A");
			b = RootClass.Root.Courses.Find("B");

			// The name passed to Dialogs is typed into the rename dialog. Listed joins whole label
			// texts, which is why the renamed course appears as "Hill Loop".
			Dialogs(() => main.RenameCourse(a), "Hill Loop");
			Assert.NotNull(DataLayer.FindCourseDefinition("Hill Loop"));
			Assert.Equal("BHill Loop", Listed());

			Race r = a.Races[0];
			// Deleting a race also removes its positions, and deleting a course removes its
			// waypoints; both are checked below.
			Dialogs(() => main.DeleteRace(r));
			Assert.Empty(DataLayer.Races(a));
			Assert.Empty(DataLayer.Positions(r));
			Dialogs(() => main.DeleteCourse(b));
			Assert.Equal(new[] { "Hill Loop" }, DataLayer.Courses().Select(c => c.Name));
			Assert.Empty(DataLayer.Waypoints(b.CourseId));
			Assert.Equal("Hill Loop", Listed());
		}

		[Fact]
		public void SynchronizeAfterMovingToTheServerThenRestore()
		{
			SignIn("demo", "demo");
			Record("A", 3, 5, 50, TimeSpan.FromMinutes(30));
			Record("B", 3, 8, 50, TimeSpan.FromMinutes(30));
			Record("B", 3, 8, 50, TimeSpan.FromMinutes(25));
			MainForm main = FormManager.Forms.MainForm;
			// Unsorted, the list keeps the database's order (by course id); sorted by name it is fixed.
			DropDown("sortByDropDown").SelectedIndex = 3;
			// The private menu handler is called directly; Dialogs answers Yes to any message box
			// and closes the database form once its finished flag is set.
			Dialogs(() => Call(main, "menuItemSynchronizeDatabase_Click", null, EventArgs.Empty));
			Assert.Equal("AB", Listed());

			// The publisher adds course C (A's rows) with a race for demo and changes demo's racing
			// category; the device renames A.
			Guid c = Guid.NewGuid(), r = Guid.NewGuid();
			// Each ? is bound by position to p0, p1 and so on, in the order the values are passed.
			// This copies A's course row under the new id c with the name C.
			OnPublisher("INSERT INTO Course SELECT ?, 'C', DistanceKM, Comments, AltitudeGainKM, AltitudeLossKM, ActivityCode, Login, Publish, Laps, WaypointsVerified FROM Course WHERE Name = 'A'", c);
			OnPublisher("INSERT INTO Waypoint SELECT ?, Timestamp, Longitude, Latitude, AltitudeKM, Heading, ElapsedDistanceKM, WaypointType FROM Waypoint WHERE CourseId = (SELECT CourseId FROM Course WHERE Name = 'A')", c);
			// The three markers take r, c and r in order, so the copied race gets the new race id
			// and points at course C.
			OnPublisher("INSERT INTO Race SELECT ?, ?, ElapsedTimeTicks, Comments, GoalTimeTicks, StartTime, FinishTime, DistanceKM, AltitudeGainKM, AltitudeLossKM, ?, Login, Publish FROM Race WHERE CourseId = (SELECT CourseId FROM Course WHERE Name = 'A')", r, c, r);
			// These rows list C and its race under demo's login on the publisher.
			OnPublisher("INSERT INTO DownloadCourse(Login, CourseId) VALUES('demo', ?)", c);
			OnPublisher("INSERT INTO DownloadRace(Login, RaceId) VALUES('demo', ?)", r);
			OnPublisher("UPDATE Users SET RacingCategory = 4 WHERE Login = 'demo'");
			// The device renames A to D before synchronizing. Afterwards the list is B, C, D and
			// the publisher holds exactly one course named D.
			Dialogs(() => main.RenameCourse(RootClass.Root.Courses.Find("A")), "D");
			Dialogs(() => Call(main, "menuItemSynchronizeDatabase_Click", null, EventArgs.Empty));
			Assert.Equal("BCD", Listed());
			Assert.Single(RootClass.Root.Courses.Find("C").Races);
			Assert.Equal(4, DataLayer.Users()["demo"].RacingCategoryKey);
			Assert.Equal(1, PublisherCount("SELECT count(*) FROM Course WHERE Name = 'D'"));
			Course a = RootClass.Root.Courses.Find("D");
			Course b = RootClass.Root.Courses.Find("B");

			// D leaves the list, and B keeps one of its two races. The publisher's count of 4
			// races matches A/D's one race, B's two and C's copy.
			Dialogs(() => main.MoveCourseToServer(a));
			Dialogs(() => main.MoveRaceToServer(b.Races[0]));
			Assert.Equal("BC", Listed());
			Dialogs(() => Call(main, "menuItemSynchronizeDatabase_Click", null, EventArgs.Empty));
			Assert.Equal("BC", Listed());
			Assert.Single(RootClass.Root.Courses.Find("B").Races);
			Assert.Equal(4, PublisherCount("SELECT count(*) FROM Race"));

			// Restore asks once before overwriting. The device then shows the same list, and B's
			// course still has its start and finish waypoints.
			Assert.Equal(new[] { "Database Exists - Overwrite?" },
				Dialogs(() => Call(main, "menuItemRestoreDatabase_Click", null, EventArgs.Empty)));
			Assert.Equal("BC", Listed());
			Assert.Single(RootClass.Root.Courses.Find("B").Races);
			Assert.Equal(2, DataLayer.Waypoints(b.CourseId).Count);
			Assert.Equal(3, PublisherCount("SELECT count(*) FROM Course"));
		}

		[Fact]
		public void ExportThenImportIntoAFreshDatabase()
		{
			SignIn("demo", "demo");
			Course a = Record("A", 3, 5, 50, TimeSpan.FromMinutes(30));
			MainForm main = FormManager.Forms.MainForm;
			// Export writes from the current database; the database is then deleted and recreated
			// empty before the import brings A back.
			Call(main, "menuItemExport_Click", null, EventArgs.Empty);
			DataLayer.DeleteDatabase();
			Assert.True(DataLayer.CreateDatabase("demo", "demo"));

			Call(main, "menuItemImport_Click", null, EventArgs.Empty);
			Assert.Equal("A", Listed());
			Course c = RootClass.Root.Courses.Find("A");
			// The distance is compared to six decimal places, because 5 km goes through Distance
			// conversions.
			Assert.Equal(5, c.ElapsedDistance.ToKilometers().Value, 6);
			Assert.Equal(TimeSpan.FromMinutes(30), c.Races[0].ElapsedTime);
			Assert.Equal(2, DataLayer.Waypoints(a.CourseId).Count);
			Assert.Equal(2, DataLayer.Positions(c.Races[0]).Count);
		}

		[Fact]
		public void CompactShrinksTheDatabaseAndKeepsItsCourses()
		{
			SignIn("demo", "demo");
			// The 2000 extra waypoints make A large, so deleting it leaves free space that
			// compacting must reclaim.
			Course a = Record("A", 3, 5, 50, TimeSpan.FromMinutes(30), 2000);
			Record("B", 3, 8, 50, TimeSpan.FromMinutes(30));
			DataLayer.DeleteCourse(a);
			long size = DataLayer.DatabaseSize();

			Dialogs(() => Call(FormManager.Forms.MainForm, "menuItemCompactDatabase_Click", null, EventArgs.Empty));
			Assert.True(DataLayer.DatabaseSize() < size);
			Assert.Equal(new[] { "B" }, DataLayer.Courses().Select(c => c.Name));
		}

		/// <summary>
		/// Signs in through the sign-in form's button with Save Password checked; returns the messages shown.
		/// </summary>
		internal static List<string> SignIn(string login, string password)
		{
			Form f = FormManager.Forms.LoginForm;
			f.Show();
			// The private currentUser is cleared so the button handler does not start with a user
			// left by an earlier SignIn call.
			f.GetType().GetField("currentUser", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(f, null);
			((TextBox)Field(f, "textBoxSignIn")).Text = login;
			((TextBox)Field(f, "textBoxPassword")).Text = password;
			((CheckBox)Field(f, "checkBoxSavePassword")).Checked = true;
			return Dialogs(() => Call(f, "buttonSignIn_Click", null, EventArgs.Empty));
		}

		/// <summary>
		/// Runs the action answering its dialogs: message boxes Yes, the course name dialog gets the
		/// name, and the database forms are closed once their work is done.
		/// </summary>
		static List<string> Dialogs(Action action, string courseName = null)
		{
			// Shared.Dialogs hands this callback each form the action opens. The compact form
			// reports completion through pollerFinished, and the other database forms through
			// finished.
			return Shared.Dialogs(action, f =>
			{
				if (f is ChangeCourseName)
				{
					((TextBox)Field(f, "textBoxName")).Text = courseName;
					Call(f, "menuItemOK_Click", null, EventArgs.Empty);
				}
				else if ((bool)Field(f, f is DatabaseCompactForm ? "pollerFinished" : "finished"))
					f.Close();
			});
		}

		/// <summary>
		/// Saves a course with its start and finish waypoints and one race, as RunState.FinishCourse does.
		/// </summary>
		static Course Record(string name, int sport, double km, double gainM, TimeSpan time, int extraWaypoints = 0)
		{
			// An existing course with the same name is reused, so recording a name twice (as B is
			// in the synchronize test) adds a second race to one course.
			Course c = DataLayer.FindCourseDefinition(name);
			DateTime start = new DateTime(2008, 1, 1, 12, 0, 0);
			Position p0 = new Position(new Latitude(47.0), new Longitude(8.0));
			// The finish is km kilometres due east (azimuth 90) of the start.
			Position p1 = p0.TranslateTo(new Azimuth(90), Distance.FromKilometers(km));
			if (c == null)
			{
				c = new Course();
				c.Name = name;
				c.CourseCategoryKey = sport;
				c.Laps = 1;
				// Altitudes are in kilometres: a start at 0.4 with a 50 m gain puts the finish at
				// 0.4 + 50/1000 = 0.45.
				DataLayer.InsertWaypoint(new Waypoint(c.CourseId, start, p0, new Altitude(0.4), new Azimuth(90), Distance.FromKilometers(0), WaypointType.Start));
				for (int i = 1; i <= extraWaypoints; i++)
					DataLayer.InsertWaypoint(new Waypoint(c.CourseId, start.AddMilliseconds(i), p0, new Altitude(0.4), new Azimuth(90), Distance.FromMeters(i / 1000.0), WaypointType.Continue));
				DataLayer.InsertWaypoint(new Waypoint(c.CourseId, start + time, p1, new Altitude(0.4 + gainM / 1000), new Azimuth(90), Distance.FromKilometers(km), WaypointType.Finish));
				c.ElapsedDistance = Distance.FromKilometers(km);
				c.AltitudeGain = Distance.FromMeters(gainM);
				c.AltitudeLoss = Distance.FromMeters(0);
				c.Login = RootClass.Root.CurrentUser.Login;
				// The course's validity flag is computed from its stored waypoints, so the
				// waypoints must be inserted before the course.
				c.WaypointsVerified = DataLayer.Validate(DataLayer.RelevantWaypoints(c.CourseId));
				DataLayer.InsertCourse(c);
			}
			Race r = new Race(c);
			// A race made here targets itself.
			r.TargetRaceId = r.RaceId;
			r.StartTime = start;
			r.FinishTime = start + time;
			r.ElapsedDistance = c.ElapsedDistance;
			r.AltitudeGain = c.AltitudeGain;
			r.AltitudeLoss = c.AltitudeLoss;
			r.Login = RootClass.Root.CurrentUser.Login;
			// Two positions are stored, at the start and at the finish times.
			DataLayer.InsertPosition(p0, start, r);
			DataLayer.InsertPosition(p1, start + time, r);
			c.Races.Add(r);
			DataLayer.InsertRace(r);
			return c;
		}

		/// <summary>
		/// Reloads the courses and rebuilds the main form's list, as Synchronize and Import do.
		/// </summary>
		static void Relist()
		{
			RootClass.FillRoot();
			Call(FormManager.Forms.MainForm, "ReInitialize");
		}

		/// <summary>
		/// The first letters of the listed course names, top row first ("Hill Loop" whole).
		/// </summary>
		static string Listed()
		{
			Hashtable rows = (Hashtable)Field(FormManager.Forms.MainForm, "courseTable");
			// Hashtable values come in no set order, so the labels are sorted by their Top to get
			// the on-screen order.
			return string.Concat(rows.Values.Cast<object>().Select(t => (Control)Field(t, "courseLabel")).OrderBy(l => l.Top).Select(l => l.Text));
		}

		/// <summary>
		/// The list of one of the main form's drop-downs (rebuilt by each change of sort or sport).
		/// </summary>
		static ListBox DropDown(string name)
		{
			return ((PocketPCDropDown.PocketPCDropDown)Field(FormManager.Forms.MainForm, name)).ListBox;
		}

		static string Selected()
		{
			object row = Field(FormManager.Forms.MainForm, "selectedItem");
			// The row keeps its course in the private field c; with no selection the result is
			// null.
			return row == null ? null : ((Course)Field(row, "c")).Name;
		}

		/// <summary>
		/// Runs the SQL on the publisher with the values as its parameters; returns the first column
		/// of the first row, or null for none.
		/// </summary>
		object OnPublisher(string sql, params object[] values)
		{
			// A new connection is opened for each call and closed by the using block.
			using (SqlCeConnection c = new SqlCeConnection("Data Source = " + publisher))
			{
				c.Open();
				SqlCeCommand cmd = c.CreateCommand();
				cmd.CommandText = sql;
				for (int i = 0; i < values.Length; i++)
					cmd.Parameters.Add(new SqlCeParameter("p" + i, values[i]));
				SqlCeDataReader r = cmd.ExecuteReader();
				// The reader is closed before the connection is disposed; a query with no rows
				// returns null.
				object first = r.Read() ? r[0] : null;
				r.Close();
				return first;
			}
		}

		long PublisherCount(string sql)
		{
			// count(*) comes back boxed, and Convert.ToInt64 accepts whichever integer type the
			// provider returns.
			return Convert.ToInt64(OnPublisher(sql));
		}

		[Fact]
		public void LapAndSplitTimesOfARaceThatCrossesTheFinishFourTimes()
		{
			DataLayer.CreateDatabase("demo", "demo");
			Course c = Record("Laps", 3, 1, 0, TimeSpan.FromMinutes(5));
			Position finish = c.FinishPosition;
			Race r = new Race(c);
			r.StartTime = new DateTime(2008, 1, 2, 12, 0, 0);
			r.FinishTime = r.StartTime.AddSeconds(200);
			// Back and forth across the finish at 20 m/s, a fix every 5 s; it is passed at 26, 74, 126 and 174 s.
			for (int t = 0; t <= 200; t += 5)
			{
				// Even 50 s segments run east from x = -520 m and odd ones run west from 480 m.
				// Fixes are 5 s apart, so the crossing is found between fixes: at t = 25 x = -20
				// and at t = 30 x = 80, which gives 26 s. Laps are then 26, 74-26 = 48, 52, 48 and
				// 200-174 = 26 s.
				double x = (t / 50) % 2 == 0 ? -520 + 20 * (t % 50) : 480 - 20 * (t % 50);
				DataLayer.InsertPosition(finish.TranslateTo(new Azimuth(x < 0 ? 270 : 90), Distance.FromMeters(Math.Abs(x))), r.StartTime.AddSeconds(t), r);
			}

			Assert.Equal(new[] { 26.0, 48, 52, 48, 26 }, DataLayer.FindLapTimes(r).Select(l => Math.Round(l.Time.TotalSeconds)));
			DataLayer.FindSplitTimes(r, Distance.FromKilometers(0.4));
			// At a steady 20 m/s the 200 s race covers 4000 m, which is ten 0.4 km splits of 20 s
			// each.
			Assert.Equal(Enumerable.Repeat(20.0, 10), r.Splits.Select(s => Math.Round(s.TimeSpan.TotalSeconds, 1)));
		}

		[Fact]
		public void ACourseImportedFromAnotherDatabaseBringsItsRaceAndPositions()
		{
			try
			{
				// The sampleuser database is created from demo's publication, and A is recorded
				// only there; A is then imported into demo's database.
				UseDatabase("sampleuser");
				Record("A", 3, 5, 50, TimeSpan.FromMinutes(30));
				UseDatabase("demo");
				// Open, as after sign-in.
				DataLayer.Open();
				DataLayer.ImportCourse("A", "sampleuser");

				Course c = DataLayer.FindCourseDefinition("A");
				Assert.Equal(2, DataLayer.Waypoints(c.CourseId).Count);
				Assert.Equal(2, DataLayer.Positions(Assert.Single(DataLayer.Races(c))).Count);
			}
			finally
			{
				// Runs even when an assertion fails, so the extra database is always removed and
				// the login returns to demo.
				DropDatabases("sampleuser");
			}
		}

		[Fact]
		public void RemovingWaypointDuplicatesRewritesOnlyThatCoursesWaypoints()
		{
			try
			{
				UseDatabase("sampleuser");
				// With 2 extra waypoints, A has four: start, two extras and finish; after the call
				// A still has all four.
				Course a = Record("A", 3, 5, 50, TimeSpan.FromMinutes(30), 2);
				Record("B", 3, 8, 50, TimeSpan.FromMinutes(30));
				UseDatabase("adminuser");
				DataLayer.RemoveWaypointDuplicates(a.CourseId);

				Assert.Equal(4, DataLayer.Waypoints(a.CourseId).Count);
			}
			finally
			{
				DropDatabases("sampleuser", "adminuser");
			}
		}

		/// <summary>
		/// Makes the login's database current, first creating it from demo's publication if needed.
		/// </summary>
		static void UseDatabase(string login)
		{
			// The current database is closed before the login changes, since the login chooses
			// which database DataLayer uses.
			DataLayer.Close();
			RootClass.Root.CurrentUser.Login = login;
			if (!DataLayer.DatabaseExists())
				Assert.True(DataLayer.CreateDatabase("demo", "demo"));
		}

		static void DropDatabases(params string[] logins)
		{
			foreach (string login in logins)
			{
				RootClass.Root.CurrentUser.Login = login;
				if (DataLayer.DatabaseExists())
					DataLayer.DeleteDatabase();
			}
			// The login is set back to demo for the rest of the test and for Dispose.
			RootClass.Root.CurrentUser.Login = "demo";
		}

		[Fact]
		public void TheTimesMenuOnASelectedRaceKeepsRaceOffUntilTheGpsIsReady()
		{
			SignIn("demo", "demo");
			Record("A", 3, 5, 50, TimeSpan.FromMinutes(30));
			Relist();
			MainForm main = FormManager.Forms.MainForm;
			Hashtable rows = (Hashtable)Field(main, "courseTable");
			// There is one course, so there is one row; selecting its first race opens the race
			// summary form, which is closed again.
			PocketPCDropDown.PocketPCDropDown times = (PocketPCDropDown.PocketPCDropDown)Field(rows.Values.Cast<object>().Single(), "ppcDropDown");
			times.ListBox.SelectedIndex = 0;
			FormManager.Forms.RaceSummaryForm.Close();

			ContextMenu menu = times.ContextMenu;
			// ContextMenu.Show blocks until the menu closes, so Hide is queued with BeginInvoke
			// and runs inside the menu's loop, which lets Show return.
			main.BeginInvoke((MethodInvoker)(() => Call(menu, "Hide")));
			menu.Show(times, new System.Drawing.Point(0, 0));
			Assert.False(Globals.CurrentRunState.EnableGpsMenus);
			// The GPS is not ready, so only the first item, Race, is disabled.
			Assert.Equal(new[] { false, true, true, true, true, true }, menu.MenuItems.Cast<MenuItem>().Select(m => m.Enabled));
		}

		[Fact]
		public void ChangingTheSortDisposesTheRowsAndMenusItReplaces()
		{
			SignIn("demo", "demo");
			Record("A", 3, 5, 50, TimeSpan.FromMinutes(30));
			Relist();
			MainForm main = FormManager.Forms.MainForm;
			Control panel = (Control)Field(main, "panel2");
			Control row = (Control)Field(((Hashtable)Field(main, "courseTable")).Values.Cast<object>().Single(), "courseLabel");
			Menu[] menus = { main.Menu, (Menu)Field(main, "contextMenuCourse"), (Menu)Field(main, "contextMenuTimes") };

			DropDown("sortByDropDown").SelectedIndex = 3;
			// DoEvents runs the queued messages before the checks. Changing the sort must dispose
			// the old panel and row and empty the menus they used.
			Application.DoEvents();
			Assert.Equal("A", Listed());
			Assert.True(panel.IsDisposed);
			Assert.True(row.IsDisposed);
			Assert.All(menus, m => Assert.Empty(m.MenuItems));
		}
	}
}
