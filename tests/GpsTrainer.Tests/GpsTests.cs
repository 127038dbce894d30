/*
 * Runs the GPS side of the program end to end: it learns a course from the recorded route, races
 * and trains on it, and checks the spoken tokens, the remote display over TCP, stream logging,
 * NMEA parsing and the forms that drive them. The UiThread fixture is shared by the whole class.
 * It starts a message-loop thread owning the start form and builds the demo database. OnUi runs
 * steps on that thread through Control.Invoke, while the test thread polls RunState with WaitFor.
 * Receiver puts a named pipe where the serial port would be and hands back its writing end.
 * LearnedCourse learns one course on first use and gives its name to every later caller. This
 * state is static and Globals is shared, so several tests reset Globals flags in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GeoFramework;
using GeoFramework.Gps.Nmea;
using Xunit;
using static CalraNia.GpsTrainer.Tests.Shared;

namespace CalraNia.GpsTrainer.Tests
{
	/// <summary>
	/// Issue 5: recording a course, racing and training on it, the spoken tokens and the NMEA
	/// stream, replayed from data/route.gps (a 240 m triangle run at 4.5 m/s, climbing 12 m) or fed
	/// through a pipe in place of the receiver; GPS Info, Count Down and the refused race (jobs 16, 6).
	/// </summary>
	public class GpsTests : IClassFixture<GpsTests.UiThread>
	{
		/// <summary>
		/// Resolved from the test assembly's directory, so data/route.gps has to sit beside the
		/// built tests.
		/// </summary>
		static readonly string Route = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "route.gps");
		static readonly Position Start = new Position(new Latitude(47.6), new Longitude(-122.3));
		static readonly Position Finish = new Position(new Latitude(47.600178525), new Longitude(-122.299536678));
		/// <summary>
		/// The start form owned by the fixture's thread. Every OnUi call invokes through it, so it
		/// must exist before any test runs.
		/// </summary>
		static Form ui;

		/// <summary>
		/// RunState raises its events on the start form, so that form gets a thread with a message
		/// loop, whose forms are dropped on it at the end; the database is a fresh one from the
		/// publisher stand-in with the demo account, and the root holds its courses.
		/// </summary>
		public class UiThread : IDisposable
		{
			public UiThread()
			{
				Shared.DropForms();
				// Each fixture gets its own database path in GPSTRAINER_PUBLISHER.
				Environment.SetEnvironmentVariable("GPSTRAINER_PUBLISHER", Path.Combine(Path.GetTempPath(), "gpstests-" + Guid.NewGuid().ToString("N") + ".sqlite"));
				ManualResetEvent ready = new ManualResetEvent(false);
				// The form is created and given its handle on the new thread, so Invoke targets
				// that thread's message loop. The ready event releases the constructor only after
				// that.
				Thread t = new Thread(() =>
				{
					ui = Globals.StartForm;
					// Reading Handle creates the window here. Without a handle, Invoke on the form
					// would throw.
					IntPtr h = ui.Handle;
					ready.Set();
					Application.Run();
				});
				// A background thread cannot keep the test process alive if its loop is never
				// ended.
				t.IsBackground = true;
				// Windows Forms needs its UI thread in a single-threaded apartment.
				t.SetApartmentState(ApartmentState.STA);
				t.Start();
				// Blocks until ui is assigned and its handle exists.
				ready.WaitOne();
				// DataLayer is closed before the database is deleted and created anew.
				DataLayer.Close();
				RootClass.Root.CurrentUser = new User { Login = "demo", Password = "demo" };
				if (DataLayer.DatabaseExists())
					DataLayer.DeleteDatabase();
				Assert.True(DataLayer.CreateDatabase("demo", "demo"));
				// FillRoot runs only after the database exists, so the root is filled from this
				// demo database.
				RootClass.FillRoot();
				// Clears the learned-course cache, so this fixture learns its course in its own
				// database.
				course = null;
			}

			public void Dispose()
			{
				// Forms are dropped on their own thread, then ExitThread ends the loop started by
				// Application.Run.
				OnUi(() =>
				{
					Shared.DropForms();
					Application.ExitThread();
				});
			}
		}

		static string NewName()
		{
			// The first eight hex digits of a new GUID keep course names apart across tests and
			// runs.
			return "Loop " + Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		/// <summary>
		/// Collects every string the run state speaks while the action runs. The lock covers tokens
		/// raised from another thread.
		/// </summary>
		static List<string> Tokens(Action action)
		{
			List<string> tokens = new List<string>();
			RunState.SpeechEventHandler h = delegate(string s) { lock (tokens) tokens.Add(s); };
			Globals.CurrentRunState.SpeechChangedEvent += h;
			// The handler is removed in finally, so a failing action does not leave it collecting
			// into this list for later tests.
			try { action(); }
			finally { Globals.CurrentRunState.SpeechChangedEvent -= h; }
			return tokens;
		}

		static string course;

		/// <summary>The course learned from the route by SimTest, once for the tests that need one.</summary>
		static string LearnedCourse()
		{
			// Learned on first use only, so later tests race the same course. The fixture
			// constructor sets course back to null.
			if (course == null)
			{
				string name = NewName();
				// The assertion throws before the name is cached, so a failed learn is retried by
				// the next caller instead of being reused.
				Assert.NotNull(new SimTest().SimulateCourse("demo", "demo", name, "triangle", Route, Start, Finish));
				course = name;
			}
			return course;
		}

		static void OnUi(Action a)
		{
			// Invoke waits for the action to finish on the UI thread, and an exception thrown
			// there is rethrown to the calling test.
			ui.Invoke(a);
		}

		[Fact]
		public void CourseLearnedFromTheRouteKeepsItsTurnsAndIsRacedAgainst()
		{
			string name = LearnedCourse();
			Course c = DataLayer.FindCourseDefinition(name);
			// The route is a triangle, so at least one saved waypoint must be a turn.
			Assert.Contains(DataLayer.RelevantWaypoints(c.CourseId), w => w.IsTurn);

			Race r = null;
			List<string> tokens = Tokens(() => r = SimTest.SimulateRace("demo", "demo", name, Route));
			Assert.NotNull(r);
			// The learned race is the one that is its own target. The race just run must name it
			// as its target.
			Race learned = DataLayer.Races(c).Cast<Race>().First(x => x.TargetRaceId == x.RaceId);
			Race saved = DataLayer.Races(c).Cast<Race>().First(x => x.RaceId == r.RaceId);
			Assert.Equal(learned.RaceId, saved.TargetRaceId);
			// Replaying the same recording should take the learned time, give or take two seconds.
			Assert.InRange(saved.ElapsedTime.TotalSeconds, learned.ElapsedTime.TotalSeconds - 2, learned.ElapsedTime.TotalSeconds + 2);
			// The finish summary: time, distance, average speed, climb, then the checkpoint against
			// the target race.
			int at = tokens.LastIndexOf("Time");
			// Each word is searched for after the previous one's index, starting from the last
			// Time, so order is checked as well as presence. IndexOf gives -1 when a word is
			// absent, which fails the > 0 test.
			foreach (string word in new[] { "Distance", "AvgSpeed", "Altitude", "Gained", "CheckPoint" })
				Assert.True((at = tokens.IndexOf(word, at + 1)) > 0, word);
			// The summary ends by saying whether the race was ahead of or behind its target.
			Assert.Contains(tokens.Last(), new[] { "Ahead", "Behind" });
		}

		[Fact]
		public void TrainingFromTheUiWhileSimulatingSavesARaceWithNoTarget()
		{
			Course c = DataLayer.FindCourseDefinition(LearnedCourse());
			// With IsSimulating set, training opens the SimulateForm, whose button replays the
			// route file.
			Globals.IsSimulating = true;
			try
			{
				OnUi(() => FormManager.Forms.MainForm.StartTraining(c));
				SimulateForm sim = FormManager.Forms.SimulateForm;
				OnUi(() =>
				{
					Assert.True(sim.Visible);
					((TextBox)Field(sim, "textBoxSimFile")).Text = Route;
					Call(sim, "buttonStartRaceSim_Click", null, EventArgs.Empty);
				});
				// Polls every 100 ms for up to 1800 times, three minutes, for the replay to
				// complete the race.
				for (int i = 0; i < 1800 && !Globals.CurrentRunState.RaceCompleted; i++)
					Thread.Sleep(100);
				Assert.True(Globals.CurrentRunState.RaceCompleted);
			}
			finally
			{
				// Reset in finally, so a failed wait does not leave later tests simulating with
				// the GPS running.
				Globals.IsSimulating = false;
				Globals.StopGps();
			}
			Race r = null;
			// The summary form holds the saved race in its private field r, which is read on the
			// UI thread.
			OnUi(() => r = (Race)Field(FormManager.Forms.RaceSummaryForm, "r"));
			// A training session has no target: TargetRaceId is Guid.Empty both on the form and in
			// the saved race.
			Assert.Equal(Guid.Empty, r.TargetRaceId);
			Assert.Contains(DataLayer.Races(c).Cast<Race>(), x => x.RaceId == r.RaceId && x.TargetRaceId == Guid.Empty);
		}

		static void WaitFor(Func<bool> done, string what)
		{
			// 1200 polls of 100 ms give up to two minutes. done is checked once more after the
			// loop, and a failure message carries the state the run had reached.
			for (int i = 0; i < 1200 && !done(); i++)
				Thread.Sleep(100);
			Assert.True(done(), what + " (state " + Globals.CurrentRunState.CurrentState + ")");
		}

		/// <summary>
		/// A named pipe stands in for the receiver's serial port (GPSTRAINER_GPS_PORT); start opens
		/// the GPS, and the pipe's writing end is returned once the program reads it.
		/// </summary>
		static StreamWriter Receiver(Action start)
		{
			// The FIFO is made with the mkfifo command, so these tests need it on the path.
			string pipe = Path.Combine(Path.GetTempPath(), "gps-" + Guid.NewGuid().ToString("N"));
			Process.Start("mkfifo", pipe).WaitForExit();
			Environment.SetEnvironmentVariable("GPSTRAINER_GPS_PORT", pipe);
			// The GPS is stopped, so start reopens it on the port name set just above.
			Globals.Gps.Stop();
			start();
			// Opening a FIFO for writing blocks until a reader opens it, so the open runs on a
			// task. Its finishing within ten seconds shows the program opened the port. A buffer
			// size of 1 turns off FileStream buffering.
			Task<FileStream> open = Task.Run(() => new FileStream(pipe, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1));
			Assert.True(open.Wait(10000), "the GPS port was not opened");
			// Once both ends are open, the variable is cleared and the FIFO's name is removed. The
			// ends already open keep working after the name is deleted.
			Environment.SetEnvironmentVariable("GPSTRAINER_GPS_PORT", null);
			File.Delete(pipe);
			// AutoFlush pushes each WriteLine into the pipe at once.
			return new StreamWriter(open.Result) { AutoFlush = true };
		}

		/// <summary>
		/// The NMEA checksum XORs every character between $ and * and writes the result as two
		/// upper-case hex digits. For example, the body "A" sums to 0x41 and becomes "$A*41".
		/// </summary>
		static string Nmea(string body)
		{
			int sum = 0;
			foreach (char ch in body)
				sum ^= ch;
			return "$" + body + "*" + sum.ToString("X2");
		}

		[Fact]
		public void GpsInfoShowsTheReceiversFixAndPosition()
		{
			List<string> shown = new List<string>();
			// The status text expected for the last route position sent below.
			string fifth = "47.599802°N 122.300000°W";
			GpsInfoForm info = null;
			try
			{
				// The start action resets the run state, records every status-bar text of the GPS
				// Info form, and queues the menu click with BeginInvoke, so the click runs after
				// this invoked action has returned.
				using (StreamWriter gps = Receiver(() => OnUi(() =>
				{
					Globals.CurrentRunState.Reset();
					info = FormManager.Forms.GPSInfoForm;
					Control bar = (Control)Field(info, "statusBar1");
					// Status texts are recorded in order. The lock is there because the test
					// thread reads the list while the UI thread adds to it.
					bar.TextChanged += delegate { lock (shown) shown.Add(bar.Text); };
					MainForm main = FormManager.Forms.MainForm;
					ui.BeginInvoke((MethodInvoker)(() => Call(main, "menuItemGpsInfo_Click", null, EventArgs.Empty)));
				})))
				{
					// No fix, then the route's first five fixes, then the fix lost.
					gps.WriteLine(Nmea("GPRMC,140009.000,V,,,,,,,150608,,,"));
					// Sends the route file's first 15 lines between a no-position sentence and a
					// lost-position sentence.
					foreach (string line in File.ReadLines(Route).Take(15))
						gps.WriteLine(line);
					gps.WriteLine(Nmea("GPRMC,140015.000,V,,,,,,,150608,,,"));
					// Passes once Fix Lost appears after the position text. The start index is
					// clamped at 0 because IndexOf(fifth) is -1 until the position shows, and a
					// negative start would throw.
					WaitFor(() => { lock (shown) return shown.IndexOf("Fix Lost", Math.Max(0, shown.IndexOf(fifth))) > shown.IndexOf(fifth); }, "position, then fix lost");
				}
			}
			finally
			{
				// The form is closed on the UI thread even when the wait failed.
				OnUi(() => info.Close());
			}
			// Fix Obtained must come before the position. IndexOf gives -1 if it never showed,
			// which the range from 0 rejects.
			Assert.InRange(shown.IndexOf("Fix Obtained"), 0, shown.IndexOf(fifth));
		}

		[Fact]
		public void RacingATrainingSessionFromItsSummaryIsRefusedAndTheSummaryStays()
		{
			// A race built from the course alone has no target, which is what marks it as a
			// training session here.
			Race training = new Race(DataLayer.FindCourseDefinition(LearnedCourse()));
			List<string> shown = null;
			bool stays = false;
			OnUi(() =>
			{
				RaceSummaryForm summary = FormManager.Forms.RaceSummaryForm;
				summary.Show(FormManager.Forms.MainForm, training);
				// Dialogs collects the message raised by the Race menu item. The summary must
				// still be visible after it.
				shown = Shared.Dialogs(() => Call(summary, "menuItemRace_Click", null, EventArgs.Empty));
				stays = summary.Visible;
				summary.Hide();
			});
			Assert.Equal(new[] { "Can't race against a training session" }, shown);
			Assert.True(stays);
		}

		[Fact]
		public void CountDownStartsTheRaceAfterItsDelay()
		{
			Course c = DataLayer.FindCourseDefinition(LearnedCourse());
			Race target = DataLayer.Races(c).Cast<Race>().First(x => x.TargetRaceId == x.RaceId);
			RaceForm form = null;
			Stopwatch clock = new Stopwatch();
			try
			{
				using (StreamWriter gps = Receiver(() => OnUi(() =>
				{
					FormManager.Forms.MainForm.StartRace(target);
					form = FormManager.Forms.RaceForm;
				})))
				{
					// The route's first 12 lines give the receiver positions, after which Count
					// Down is expected to become enabled.
					foreach (string line in File.ReadLines(Route).Take(12))
						gps.WriteLine(line);
					Button countDown = (Button)Field(form, "CountDownButton");
					WaitFor(() => countDown.Enabled, "Count Down enabled");
					OnUi(() =>
					{
						// The button is clicked, a ten-second start time is set, and the button is
						// clicked again. The second click is expected to start the countdown timed
						// below.
						Call(form, "CountDownButton_Click", countDown, EventArgs.Empty);
						((TimeSpanEditControl)Field(form, "timeSpanEditTimeToStart")).Time = TimeSpan.FromSeconds(10);
						Call(form, "CountDownButton_Click", countDown, EventArgs.Empty);
					});
					// The clock starts after the clicks return and stops at a 100 ms poll, so 10
					// to 14 s allows for that slack.
					clock.Start();
					WaitFor(() => Globals.CurrentRunState.CurrentState == State.Racing, "racing");
					clock.Stop();
				}
				Assert.InRange(clock.Elapsed.TotalSeconds, 10, 14);
				OnUi(() => Assert.True(FormManager.Forms.RaceRunningForm.Visible));
			}
			finally
			{
				OnUi(() => Call(FormManager.Forms.RaceRunningForm, "menuItem13_Click", null, EventArgs.Empty));
			}
		}

		[Fact]
		public void NewCourseFromTheUiIsRecordedFinishedNowListedAndSummarised()
		{
			string name = NewName();
			MainForm main = null;
			CourseForm form = null;
			OnUi(() => { main = FormManager.Forms.MainForm; main.Show(); });
			Globals.IsSimulating = true;
			try
			{
				OnUi(() =>
				{
					// The handler is given its own menu item as the sender.
					Call(main, "menuItemNewCourse_Click", Field(main, "menuItemNewCourse"), EventArgs.Empty);
					form = FormManager.Forms.CourseForm;
					((TextBox)Field(FormManager.Forms.SimulateForm, "textBoxSimFile")).Text = Route;
					Call(FormManager.Forms.SimulateForm, "buttonStartRaceSim_Click", null, EventArgs.Empty);
					Assert.True(form.Visible);
				});
				// The replay must reach WaitingForStart before the name is entered and Start is
				// pressed.
				WaitFor(() => Globals.CurrentRunState.CurrentState == State.WaitingForStart, "waiting for the start");
				OnUi(() =>
				{
					((TextBox)Field(form, "textBoxName")).Text = name;
					Call(form, "StartButton_Click", null, EventArgs.Empty);
				});
				WaitFor(() => Globals.CurrentRunState.CurrentState == State.Learning, "learning");
				RunningForm running = null;
				OnUi(() => running = FormManager.Forms.CourseRunningForm);
				MenuItem finishNow = (MenuItem)Field(running, "menuItemFinishNow");
				// Finish > Now only becomes usable some way into learning, so the test waits for
				// it before calling its handler.
				WaitFor(() => finishNow.Enabled, "Finish > Now enabled");
				OnUi(() => Call(running, "menuItemFinishNow_Click", finishNow, EventArgs.Empty));
				WaitFor(() => Globals.CurrentRunState.RaceCompleted, "course finished");
			}
			finally
			{
				Globals.IsSimulating = false;
				Globals.StopGps();
			}
			Course c = null;
			OnUi(() => c = (Course)Field(FormManager.Forms.CourseSummaryForm, "c"));
			Assert.Equal(name, c.Name);
			// The new course is in the root's list and has exactly one race, the recording it was
			// learned from.
			Assert.Contains(RootClass.Root.Courses.Cast<Course>(), x => x.Name == name);
			Assert.Single(DataLayer.Races(DataLayer.FindCourseDefinition(name)));
		}

		[Fact]
		public void RemoteDisplaySendsTheSpokenTokensOverTcp()
		{
			// The transmitter is expected to connect to port 8001 at the address typed in, so the
			// test listens there on loopback before pressing the button.
			TcpListener receiver = new TcpListener(IPAddress.Loopback, 8001);
			receiver.Start();
			RemoteDisplay form = null;
			try
			{
				OnUi(() =>
				{
					form = FormManager.Forms.RemoteDisplayForm;
					((TextBox)Field(form, "textBoxTxmtIP")).Text = "127.0.0.1";
					Call(form, "buttonTransmitter_Click", null, EventArgs.Empty);
				});
				// Blocks until the form's transmitter connects.
				using (TcpClient client = receiver.AcceptTcpClient())
				using (StreamReader r = new StreamReader(client.GetStream()))
				{
					// Saying 34 sends the tokens 30 and 4, one per line, and Stop ends the stream
					// with EOS.
					TextToSpeech.Say(34);
					Assert.Equal("30", r.ReadLine());
					Assert.Equal("4", r.ReadLine());
					OnUi(() => Call(form, "buttonStop_Click", null, EventArgs.Empty));
					Assert.Equal("EOS", r.ReadLine());
				}
			}
			finally
			{
				receiver.Stop();
			}
		}

		[Fact]
		public void LogGpsDataRecordsTheDeviceStreamAsAGpsFile()
		{
			// Only what is appended after the current length is compared, so logs already in the
			// file don't matter.
			string path = Logging.LogStreamPath();
			long before = File.Exists(path) ? new FileInfo(path).Length : 0;
			// The route file itself is given as the port, so the device stream is exactly the
			// file's text.
			Environment.SetEnvironmentVariable("GPSTRAINER_GPS_PORT", Route);
			Globals.Logging = true;
			try
			{
				// Writing and then reading the settings lets the run state take Logging = true
				// before the GPS starts.
				RunState.WriteSettings();
				Globals.CurrentRunState.ReadSettings();
				Globals.Gps.Start();
				string route = File.ReadAllText(Route);
				// Waits up to ten seconds for the log to grow by the route's length.
				for (int i = 0; i < 100 && new FileInfo(path).Length < before + route.Length; i++)
					Thread.Sleep(100);
				// FileShare.ReadWrite lets the test read while the logger may still hold the file
				// open for writing.
				using (FileStream f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					f.Position = before;
					Assert.Equal(route, new StreamReader(f).ReadToEnd());
				}
			}
			finally
			{
				// The GPS is stopped and the settings rewritten with Logging off, so later tests
				// do not log.
				Globals.Gps.Stop();
				Globals.Logging = false;
				RunState.WriteSettings();
				Globals.CurrentRunState.ReadSettings();
				Environment.SetEnvironmentVariable("GPSTRAINER_GPS_PORT", null);
			}
		}

		[Fact]
		public void SentenceWithABadChecksumIsReported()
		{
			string good = Nmea("GPRMC,235959.000,A,4735.9784,N,12218.0000,W,8.7,0.0,010199,,,");
			// The last checksum digit becomes 1 if it was 0 and 0 otherwise, so it always differs
			// from the correct one.
			string bad = good.Substring(0, good.Length - 1) + (good.EndsWith("0") ? "1" : "0");
			Globals.CurrentRunState.Reset();
			List<string> status = new List<string>();
			RunState.StatusChangedEventHandler h = s => status.Add(s);
			Globals.CurrentRunState.StatusChangedEvent += h;
			try
			{
				// Parsed directly with no port. The assertion that follows relies on Parse raising
				// its status before it returns.
				Globals.Gps.Parse(bad);
				Assert.Contains(status, s => s.Contains("checksum"));
			}
			finally
			{
				Globals.CurrentRunState.StatusChangedEvent -= h;
			}
		}

		[Fact]
		public void TextToSpeechSaysTimeDistanceAltitudeAndCheckpointAsClipTokens()
		{
			// Each value becomes a number-and-unit sequence of clip names: 1 h 2 min 5 s gives
			// three pairs, 2.4 km gives 2 Point 4 Kilos, and −12 s gives CheckPoint 12 Seconds
			// Behind, speaking the size and turning the sign into Behind.
			Assert.Equal(new[] { "1", "Hour", "2", "Minutes", "5", "Seconds" }, Tokens(() => TextToSpeech.Say(new TimeSpan(1, 2, 5))));
			Assert.Equal(new[] { "2", "Point", "4", "Kilos" }, Tokens(() => TextToSpeech.Say(Distance.FromKilometers(2.4))));
			Assert.Equal(new[] { "100", "20", "Meters" }, Tokens(() => TextToSpeech.Say(new Altitude(Distance.FromMeters(123)))));
			Assert.Equal(new[] { "CheckPoint", "12", "Seconds", "Behind" }, Tokens(() => TextToSpeech.SayCheckpoint(TimeSpan.FromSeconds(-12))));
		}

		/// <summary>
		/// Receiver: Stop ends the listener and gives the form back, both while it waits for a
		/// sender and while a connected sender is idle.
		/// </summary>
		[Fact]
		public void RemoteDisplayReceiverStopsWhileWaitingToAcceptOrRead()
		{
			RemoteDisplay form = null;
			OnUi(() => form = FormManager.Forms.RemoteDisplayForm);
			// Reads the status bar on the UI thread and tests its prefix.
			Func<string, bool> shows = s => { string t = null; OnUi(() => t = ((StatusBar)Field(form, "statusBar1")).Text); return t.StartsWith(s); };
			// Run twice: first stopping while the listener waits to accept, then while a connected
			// sender sends nothing.
			foreach (bool connect in new[] { false, true })
			{
				using (TcpClient sender = new TcpClient())
				{
					OnUi(() =>
					{
						form.Show((Form)null);
						((TextBox)Field(form, "textBoxRcvrIp")).Text = "127.0.0.1";
						Call(form, "buttonReceiver_Click", null, EventArgs.Empty);
					});
					WaitFor(() => shows("Listening"), "listening");
					if (connect)
					{
						sender.Connect(IPAddress.Loopback, 8001);
						WaitFor(() => shows("Connection"), "connected");
					}
					// BeginInvoke is used rather than Invoke, so a Stop that freezes the UI thread
					// is caught by the ten-second wait instead of blocking the test.
					IAsyncResult stop = ui.BeginInvoke((Action)(() => Call(form, "buttonStop_Click", null, EventArgs.Empty)));
					bool stopped = stop.AsyncWaitHandle.WaitOne(10000);
					if (!stopped)
						((Thread)Field(form, "listenThread")).Abort();
					Assert.True(stopped, "Stop froze the form (connected: " + connect + ")");
					// The Receiver button enabled again shows that the form went back to idle.
					Assert.True(((Button)Field(form, "buttonReceiver")).Enabled);
				}
			}
			OnUi(() => form.Hide());
		}

		[Fact]
		public void RacingAgainAfterTheGoalWasChangedShowsTheTargetsTimeAsTheGoal()
		{
			Course c = DataLayer.FindCourseDefinition(LearnedCourse());
			Race target = DataLayer.Races(c).Cast<Race>().First(x => x.TargetRaceId == x.RaceId);
			// The target's finish is moved to 95.6 s after its start, the time the second
			// StartRace should take as the goal.
			target.FinishTime = target.StartTime.AddSeconds(95.6);
			TimeSpan goal = TimeSpan.Zero, shown = TimeSpan.Zero;
			OnUi(() =>
			{
				RaceForm form = FormManager.Forms.RaceForm;
				TimeSpanEditControl edit = (TimeSpanEditControl)Field(form, "timeSpanEditGoalTime");
				// The first race's goal is typed in (the effort follows it), then the race is aborted.
				Shared.Dialogs(() => FormManager.Forms.MainForm.StartRace(target));
				edit.Time = TimeSpan.FromSeconds(80);
				// The editor's textBoxChanged handler is called as typing would call it, and
				// DoEvents lets queued messages run before the numeric box is read.
				Call(edit, "textBoxChanged", null, EventArgs.Empty);
				Application.DoEvents();
				Assert.Equal(120m, ((NumericUpDown)Field(form, "numericUpDown1")).Value);
				form.Close();
				Shared.Dialogs(() => FormManager.Forms.MainForm.StartRace(target));
				// The second start must take the goal from the target, 95.6 s, not the 80 s typed
				// before, and the editor shows it rounded to 96 s.
				goal = Globals.CurrentRunState.LearnRace.GoalTime;
				shown = edit.Time;
				form.Close();
			});
			Assert.Equal(TimeSpan.FromSeconds(95.6), goal);
			Assert.Equal(TimeSpan.FromSeconds(96), shown);
		}

		[Fact]
		public void ARaceSummaryWhoseSplitsCannotBeFoundCalculatesOncePerTap()
		{
			Race r = DataLayer.Races(DataLayer.FindCourseDefinition(LearnedCourse())).Cast<Race>().First();
			// GetPath can hold backslashes, so they are turned into this platform's separator.
			string errors = Utilities.GetPath.Replace('\\', Path.DirectorySeparatorChar) + "errors.txt";
			// Counts calculations as occurrences of RaceSummaryForm.Start in errors.txt. No file
			// counts as 0.
			Func<int> calculations = () => File.Exists(errors) ? File.ReadAllText(errors).Split(new[] { "RaceSummaryForm.Start" }, StringSplitOptions.None).Length - 1 : 0;
			int before = calculations();
			RaceSummaryForm summary = null;
			OnUi(() =>
			{
				summary = FormManager.Forms.RaceSummaryForm;
				summary.Show(FormManager.Forms.MainForm, r);
			});
			// The database can no longer be opened, so the split calculation throws.
			DataLayer.Close();
			RootClass.Root.CurrentUser.Login = "gone";
			try
			{
				OnUi(() => Call(summary, "comboBox1_GotFocus", Field(summary, "comboBox1"), EventArgs.Empty));
				WaitFor(() => calculations() > before, "the calculation");
				// Two more seconds after the first error give a second calculation time to show
				// up, which would break the rule of one per tap.
				Thread.Sleep(2000);
				Assert.Equal(before + 1, calculations());
			}
			finally
			{
				// The login is restored even when the assertions fail, so later tests still reach
				// the demo database.
				RootClass.Root.CurrentUser.Login = "demo";
				OnUi(() => summary.Close());
			}
		}

		[Fact]
		public void RaceWithNoGoalTimeKeepsItsCheckpointsAndFinishes()
		{
			Course c = DataLayer.FindCourseDefinition(LearnedCourse());
			Race target = DataLayer.Races(c).Cast<Race>().First(x => x.TargetRaceId == x.RaceId);
			// Checkpoints are looked up only beyond the mute distance of the next waypoint, which on
			// this short route is always nearer than the default 50 m.
			string mute = Globals.Settings.GetString("MuteWithinFinishDistance");
			Globals.Settings.SetValue("MuteWithinFinishDistance", "0m");
			// The race StartRace returns gets TimeSpan.MinValue as its goal, meaning no goal time.
			Globals.CurrentRunState.StartRace(target).GoalTime = TimeSpan.MinValue;
			Globals.CurrentRunState.SetReadyToRace();
			// Simulate replays the route file into the GPS and the run state.
			Globals.Simulate = new Simulate(Globals.Gps, Globals.CurrentRunState, Route);
			try
			{
				Globals.Simulate.Start();
				// Stops waiting when the race completes or the replay runs out, so a race that
				// never finishes fails at the assertion below instead of using the full two
				// minutes.
				WaitFor(() => Globals.CurrentRunState.RaceCompleted || !Globals.Simulate.IsRunning, "the race ended");
			}
			finally
			{
				Globals.StopGps();
				// The mute distance is restored after the GPS stops, even when the wait failed.
				Globals.Settings.SetValue("MuteWithinFinishDistance", mute);
			}
			Assert.True(Globals.CurrentRunState.RaceCompleted);
			// At least one checkpoint must be hit with no goal time set.
			Assert.True(Globals.CurrentRunState.CheckPointHits > 0);
		}

		[Fact]
		public void CourseStartIsFoundWhereTheRouteCrossesIt()
		{
			// Started on the route's second leg, 40 m east of the first, where chords from the
			// first fix would pass within 30 m of it well before; finished where the learned
			// course finishes.
			Position second = new Position(new Latitude(47.600521667), new Longitude(-122.2994875));
			// The course is learned from a start on the second leg, and its single race must start
			// when the route reaches that point.
			Course c = new SimTest().SimulateCourse("demo", "demo", NewName(), "second leg", Route, second, Finish);
			Assert.NotNull(c);
			Race r = DataLayer.Races(c).Cast<Race>().Single();
			// NMEA times are UTC, so the expected start is given in UTC and turned into local
			// time, then compared within one second.
			Assert.Equal(new DateTime(2008, 6, 15, 14, 0, 47, DateTimeKind.Utc).ToLocalTime(), r.StartTime, TimeSpan.FromSeconds(1));
		}
	}
}
