/*
 * Holds application-wide state as statics: a table of default setting values, the Settings store
 * built from that table on first use, the NMEA GPS interpreter and the current simulator. Most
 * properties lock Settings and read or write one named key. Per-category keys join a category name
 * with a suffix such as Splits, Mode, Distance or Period. StartGps either starts the real receiver
 * and the run state's heartbeat timer, or, when simulating, stops the receiver on a pool thread
 * and shows a simulate form. StopGps disables the heartbeat, waits briefly for a pending finish,
 * detaches the disconnect handler and stops the receiver on a pool thread.
 */
using System;
using System.Globalization;
using System.Threading;
using GeoFramework;
using GeoFramework.Gps.Nmea;
using static CalraNia.GpsTrainer.Logging;
using System.Windows.Forms;

namespace CalraNia.GpsTrainer
{
	public sealed class Globals
	{
		/// <summary>
		/// Also returned as ProgramName.
		/// </summary>
		public const string DefaultLogin = "gpsTrainer";
		public const int MaxDemoCourseCount = 3;

		/// <summary>
		/// Key and value pairs passed to the Settings constructor. Keys are a sport name, sometimes
		/// prefixed with Race, followed by a suffix; SetTracker, SetTrackerSpeed and SplitDistance
		/// build names the same way. Values are text parsed later by the typed getters.
		/// </summary>
		private static string[,] DefValues =
			new string[,]
			{
				{ "DefaultSport",							"Cycling" },
				{ "Debug",									"False" },
				{ "HighResolution",							"False" },
				{ "Simulate",								"False" },
				{ "Logging",								"False" },
				{ "CalConstant",							"0" },
				{ "SavePassword",							"True" },
				{ "Laps",									"False" },
				{ "SignIn",									"" },
				{ "Password",								"" },
				{ "CompactDatabaseSecPerMegaByte",			"10.525" },
				{ "Verbose",								"True" },
				{ "Mute",									"False" },
				{ "MuteWithinFinishDistance",				"50m" },
				{ "DefaultTimeToStart",						"00:00:30" },

				{ "CyclingSpeed",							"True" },
				{ "CyclingUnits",							"English" },
				{ "Mountain BikingSpeed",					"True" },

				{ "Race XCountry ClassicTimeDistance",		"1.00 km" },
				{ "Race XCountry SkateTimeDistance",		"1.00 km" },
				{ "RowingTimeDistance",						"1.00 km" },
				{ "XCountry ClassicTimeDistance",			"1.00 km" },
				{ "XCountry SkateTimeDistance",				"1.00 km" },

				{ "XCountry ClassicPaceDistance",			"1.00 km" },
				{ "XCountry SkatePaceDistance",				"1.00 km" },
				{ "Race RowingAvgPaceDistance",				"500 m" },
				{ "Race RowingPaceDistance",				"500 m" },
				{ "Race XCountry ClassicAvgPaceDistance",	"1.00 km" },
				{ "Race XCountry ClassicPaceDistance",		"1.00 km" },
				{ "Race XCountry SkateAvgPaceDistance",		"1.00 km" },
				{ "Race XCountry SkatePaceDistance",		"1.00 km" },

				{ "RowingSplits",							"1.00 km" },
				{ "XCountry ClassicSplits",					"1.00 km" },
				{ "XCountry SkateSplits",					"1.00 km" },

				{ "Mountain BikingAltGainMode",				"Dist"},
				{ "Mountain BikingDistanceMode",			"Dist"},
				{ "Race CyclingCheckPointMode",				"Time"},
				{ "Race CyclingCheckPointPeriod",			"00:00:20"},
				{ "Race Mountain BikingCheckPointMode",		"Time"},
				{ "Race Mountain BikingCheckPointPeriod",	"00:00:20"},
				{ "Race Race WalkingCheckPointMode",		"Time"},
				{ "Race Race WalkingCheckPointPeriod",		"00:00:20"},
				{ "Race RowingCheckPointMode",				"Time"},
				{ "Race RowingCheckPointPeriod",			"00:00:20"},
				{ "Race RunningCheckPointMode",				"Time"},
				{ "Race RunningCheckPointPeriod",			"00:00:20"},
				{ "Race Trail RunningCheckPointMode",		"Time"},
				{ "Race Trail RunningCheckPointPeriod",		"00:00:20"},
				{ "Race XCountry ClassicCheckPointMode",	"Time"},
				{ "Race XCountry ClassicCheckPointPeriod",	"00:00:20"},
				{ "Race XCountry SkateCheckPointMode",		"Time"},
				{ "Race XCountry SkateCheckPointPeriod",	"00:00:20"},
				{ "Race WalkingDistanceMode",				"Dist"},
				{ "RunningDistanceMode",					"Dist"},
				{ "Trail RunningDistanceMode",				"Dist"},
				{ "RowingDistanceDistance",					"500m"},
				{ "Race RowingDistanceDistance",			"500m"},
				{ "RowingDistanceMode",						"Dist"},
				{ "RowingUnits",							"Metric"},
				{ "XCountry ClassicUnits",					"Metric"},
				{ "XCountry SkateUnits",					"Metric"},
				{ "XCountry ClassicDistanceDistance",		"1km"},
				{ "XCountry ClassicDistanceMode",			"Dist"},
				{ "XCountry SkateDistanceDistance",			"1km"},
				{ "Race XCountry SkateDistanceDistance",	"1km"},
				{ "Race XCountry ClassicDistanceDistance",	"1km"},
				{ "XCountry SkateDistanceMode",				"Dist"},

				{ "FeedZoneEvery",							"0.10 mi"},
				{ "FeedZoneFor",							"0.50 mi"},
				{ "FeedZoneMode",							"Every"},
				{ "FinishEvery",							"0.10 km"},
				{ "FinishFor",								"0.50 km"},
				{ "FinishMode",								"Every"},
				{ "FinishIntervalEvery",					"0.00 m"},
				{ "FinishIntervalFor",						"0.00 m"},
				{ "FinishIntervalMode",						"Every"},
				{ "StartEvery",								"0.10 mi"},
				{ "StartFor",								"2.00 mi"},
				{ "StartMode",								"Every"},
				{ "StartIntervalEvery",						"0.10 km"},
				{ "StartIntervalFor",						"0.50 km"},
				{ "StartIntervalMode",						"Every"},
				{ "SummitEvery",							"0.10 km"},
				{ "SummitFor",								"0.50 km"},
				{ "SummitMode",								"Every"},
				{ "TurnAroundEvery",						"0.10 km"},
				{ "TurnAroundFor",							"0.50 km"},
				{ "TurnAroundMode",							"Every"},
				{ "TurnLeftEvery",							"0.10 km"},
				{ "TurnLeftFor",							"0.10 km"},
				{ "TurnLeftMode",							"Every"},
				{ "TurnRightEvery",							"0.10 km"},
				{ "TurnRightFor",							"0.10 km"},
				{ "TurnRightMode",							"Every"},
				{ "AnnouncementEvery",						"0.0 km"},
				{ "AnnouncementFor",						"0.0 km"},
				{ "AnnouncementMode",						"Every"},
			};

		/// <summary>
		/// Created from DefValues on the first read of Settings.
		/// </summary>
		private static Settings settings = null;
		private static Simulate simulate = null;
		/// <summary>
		/// Created on the first read of Gps and never replaced afterwards.
		/// </summary>
		private static NmeaInterpreter gps = null;

		public static Simulate Simulate
		{
			get { return Globals.simulate; }
			set { Globals.simulate = value; }
		}

		public static Form StartForm { get { return FormManager.Forms.LoginForm; } }
		public static RunState CurrentRunState { get { return RunState.CurrentRunState; } }
		public static NmeaInterpreter Gps
		{
			get
			{
				if (gps == null)
					gps = new NmeaInterpreter();

				return gps;
			}
		}

		public static Distance DefaultSplit
		{
			get
			{
				// Follows the current region's measurement system: 1 km in a metric region, 1
				// statute mile otherwise.
				if (RegionInfo.CurrentRegion.IsMetric)
					return new Distance(1.0, DistanceUnit.Kilometers);
				else
					return new Distance(1.0, DistanceUnit.StatuteMiles);
			}
		}

		public static Settings Settings
		{
			get
			{
				if (settings == null)
					settings = new Settings(DefValues);

				return settings;
			}
		}

		private Globals() { }

		/// <summary>
		/// This overload matches WaitCallback, so Gps.Stop can be queued on the thread pool.
		/// </summary>
		private static void DoStop(object state)
		{
			Gps.Stop();
		}

		private static void DoStop()
		{
			Gps.Stop();
		}

		public static void StopGps()
		{
			CurrentRunState.DisableHeartbeatTimer();

			Cursor.Current = Cursors.WaitCursor;
			int i = 0;

			// The loop runs at most 100 times with a 100 ms sleep each, about 10 seconds, and
			// exits early once FinishCourseNow turns false.
			while (i++ < 100 && RunState.CurrentRunState.FinishCourseNow == true)
				Thread.Sleep(100);

			// The run state's handler is detached before the stop is queued, so a Disconnected
			// event raised while stopping no longer reaches it.
			Gps.Disconnected -= CurrentRunState.GpsDisconnected;
			// StopGps returns without waiting for the receiver to stop.
			ThreadPool.QueueUserWorkItem(new WaitCallback(DoStop));

			// Also asks a simulator that has been set to abort.
			if (simulate != null)
				simulate.BeginAbort();

			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Waits one second, then starts the receiver and the heartbeat. Any failure is logged and
		/// shown in a message box instead of being thrown.
		/// </summary>
		private static void Start()
		{
			try
			{
				Thread.Sleep(1000);
				Gps.Start();
				CurrentRunState.EnableHeartbeatTimer();
			}
			catch (Exception ex)
			{
				LogErrors.Log(ex);
				MessageBox.Show(ex.Message);
			}
		}

		public static void StartGps(Form prevForm)
		{
			if (IsSimulating == true)
			{
				// In simulation the real receiver is stopped in the background. If a simulator is
				// already running, nothing more happens.
				ThreadPool.QueueUserWorkItem(new WaitCallback(DoStop));
				if (simulate != null && simulate.IsRunning)
					return;

				// Windows CE shows the PPC simulate form and other platforms the desktop one; both
				// are shown with prevForm as their owner.
				if (Environment.OSVersion.Platform == PlatformID.WinCE)
					FormManager.Forms.SimulatePpcForm.Show(prevForm);
				else
					FormManager.Forms.SimulateForm.Show(prevForm);
			}
			else
			{
				try
				{
					// The heartbeat is enabled only if Gps.Start returns without throwing; a
					// failure is logged and reported to the user.
					Gps.Start();
					CurrentRunState.EnableHeartbeatTimer();
				}
				catch (Exception ex)
				{
					LogErrors.Log(ex);
					MessageBox.Show(ex.Message);
				}
			}
		}

		public static string ProgramName { get { return DefaultLogin; } }

		public static void SetTrackerSpeed(string name, bool value)
		{
			// The key is name plus Speed; for example, Cycling becomes CyclingSpeed, which is one
			// of the default keys.
			Settings.SetValue(name + "Speed", value);
		}

		public static void SetTracker(string name, Distance d)
		{
			// Writes the mode and then the distance in invariant-culture text; the name
			// RowingDistance gives the keys RowingDistanceMode and RowingDistanceDistance.
			Settings.SetValue(name + "Mode", "Dist");
			Settings.SetValue(name + "Distance", d.ToString(null, CultureInfo.InvariantCulture));
		}

		public static void SetTracker(string name, TimeSpan ts)
		{
			// TimeSpan.ToString writes 20 seconds as 00:00:20, the same form as the
			// CheckPointPeriod defaults.
			Settings.SetValue(name + "Mode", "Time");
			Settings.SetValue(name + "Period", ts.ToString());
		}

		public static Distance SplitDistance(string courseCategory)
		{
			// A null category skips Settings and returns the region-based default.
			if (courseCategory == null)
				return DefaultSplit;

			lock(Settings)
				return Settings.GetDistance(courseCategory + "Splits", DefaultSplit);
		}

		public static TimeSpan PositionReceivedTimeout
		{
			// The getter passes 20 seconds as the fallback.
			get { lock(Settings) return Settings.GetTimeSpan("PositionReceivedTimeout", TimeSpan.FromSeconds(20)); }
			set { lock (Settings) Settings.SetValue("PositionReceivedTimeout", value.ToString()); }
		}

		public static bool Mute
		{
			get { lock (Settings) return Settings.GetBool("Mute"); }
			set { lock (Settings) Settings.SetValue("Mute", value); }
		}

		/// <summary>
		/// Passed as the fallback when MuteWithinFinishDistance is read.
		/// </summary>
		static readonly Distance DefaultMuteWithinFinishDistance = new Distance(50, DistanceUnit.Meters);
		public static Distance MuteWithinFinishDistance
		{
			get { lock (Settings) return Settings.GetDistance("MuteWithinFinishDistance", DefaultMuteWithinFinishDistance); }
		}

		public static TimeSpan DefaultTimeToStart
		{
			// The getter passes 30 seconds as the fallback, the same as the stored default of
			// 00:00:30.
			get { lock (Settings) return Settings.GetTimeSpan("DefaultTimeToStart", TimeSpan.FromSeconds(30)); }
			set { lock (Settings) Settings.SetValue("DefaultTimeToStart", value.ToString()); }
		}

		public static double CalConstant
		{
			// The value is stored as text and parsed with the invariant culture, so a dot stays
			// the decimal separator in every locale. Stored text that does not parse makes
			// double.Parse throw.
			get { lock (Settings) return double.Parse(Settings.GetString("CalConstant"), CultureInfo.InvariantCulture); }
			set { lock (Settings) Settings.SetValue("CalConstant", value.ToString(CultureInfo.InvariantCulture)); }
		}

		public static double CompactDatabaseSecPerMegaByte
		{
			// Parsed like CalConstant; the table's default is 10.525.
			get { lock (Settings) return double.Parse(Settings.GetString("CompactDatabaseSecPerMegaByte"), CultureInfo.InvariantCulture); }
			set { lock (Settings) Settings.SetValue("CompactDatabaseSecPerMegaByte", value.ToString(CultureInfo.InvariantCulture)); }
		}

		public static string SignIn
		{
			get { lock (Settings) return Settings.GetString("SignIn"); }
			set { lock (Settings) Settings.SetValue("SignIn", value); }
		}

		public static string DefaultSport
		{
			get { lock (Settings) return Settings.GetString("DefaultSport"); }
			set { lock (Settings) Settings.SetValue("DefaultSport", value); }
		}

		public static string Password
		{
			get { lock (Settings) return Settings.GetString("Password"); }
			set { lock (Settings) Settings.SetValue("Password", value); }
		}

		public static bool SavePassword
		{
			get { lock (Settings) return Settings.GetBool("SavePassword"); }
			set { lock (Settings) Settings.SetValue("SavePassword", value); }
		}

		public static bool Debug
		{
			get { lock (Settings) return Settings.GetBool("Debug"); }
			set { lock (Settings) Settings.SetValue("Debug", value); }
		}

		public static bool Speed(CourseCategory cc)
		{
			lock (Settings)
			{
				// A null category reads OtherSpeed; otherwise the category supplies the full key
				// name.
				return Settings.GetBool(cc == null ? "OtherSpeed" : cc.Speed);
			}
		}

		public static bool Laps(CourseCategory cc)
		{
			lock (Settings)
			{
				// A null category reads OtherLaps; otherwise the category's Laps names the key.
				return Settings.GetBool(cc == null ? "OtherLaps" : cc.Laps);
			}
		}

		public static bool Verbose
		{
			get { lock (Settings) return Settings.GetBool("Verbose"); }
			set { lock (Settings) Settings.SetValue("Verbose", value); }
		}

		public static bool HighResolution
		{
			get { lock (Settings) return Settings.GetBool("HighResolution"); }
			set { lock (Settings) Settings.SetValue("HighResolution", value); }
		}

		public static bool IsSimulating
		{
			// Backed by the Simulate key, and StartGps reads it to choose between the simulator
			// and the real receiver.
			get { lock (Settings) return Settings.GetBool("Simulate"); }
			set { lock (Settings) Settings.SetValue("Simulate", value); }
		}

		public static bool Logging
		{
			get { lock (Settings) return Settings.GetBool("Logging"); }
			set { lock (Settings) Settings.SetValue("Logging", value); }
		}

		public static bool EnglishUnits(CourseCategory cc)
		{
			lock (Settings)
			{
				// True only when the stored text is exactly English. Metric or any other value
				// gives false.
				return Settings.GetString(cc == null ? "OtherUnits" : cc.Units) == "English";
			}
		}
	}
}
