/*
 * Turns events from the shared GPS receiver (Globals.Gps) into the state of one workout session.
 * The session moves through WaitingForGps, WaitingForData and WaitingForStart, then into Learning
 * (recording a new course) or Racing (running a stored course, optionally against an earlier
 * race), and ends in Finished or Aborted. gps_PositionChanged filters each fix and passes it to
 * the CurrentPosition setter, which does different work in each state. The UTC time, altitude,
 * bearing and speed handlers keep the running totals, and the trackers decide when those totals
 * are spoken. Every value reaches the UI through Globals.StartForm. Reset, which StartRace and
 * StartTrain call, rebuilds all per-session state, timers and subscriptions, so it must run before
 * a new session begins.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GeoFramework;
using GeoFramework.Gps;
using GeoFramework.Gps.Nmea;
using GeoFramework.IO;
using Timer = System.Windows.Forms.Timer;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// The constructor is private, so callers reach the single instance through CurrentRunState.
	/// Dispose releases the two Windows Forms timers but leaves the GPS and device subscriptions in
	/// place.
	/// </summary>
	public class RunState : IDisposable
	{
		/// <summary>
		/// Each public delegate below types one of the events in the Events region; the On...
		/// methods raise those events through Globals.StartForm.
		/// </summary>
		public delegate void IntervalDefinitionCompleteEventHandler();
		public delegate void StatusChangedEventHandler(string s);
		public delegate void SimulationCompleteEventHandler();
		public delegate void ExceptionEventHandler(Exception e);
		public delegate void SpeechEventHandler(string fileName);
		public delegate void ElapsedDistanceEventHandler(Distance d);
		public delegate void ElapsedTimeEventHandler(TimeSpan ts);
		public delegate void PositionChangedEventHandler(Position d);
		public delegate void SpeedChangedEventHandler(Speed d);
		public delegate void PaceChangedEventHandler(Pace p);
		public delegate void AvgSpeedChangedEventHandler(Speed d);
		public delegate void AvgPaceChangedEventHandler(Pace p);
		public delegate void AltitudeChangedEventHandler(Distance d);
		public delegate void AltitudeGainChangedEventHandler(Distance d);
		public delegate void StartRaceEventHandler(Race c);
		public delegate void FinishRaceEventHandler(Race c);
		public delegate void StartCourseEventHandler(Course c);
		public delegate void FinishCourseEventHandler(Course c);
		public delegate void GpsHeartbeatEventHandler();
		public delegate void RunStateEventHandler(State s);
		public delegate void PercentCompleteChangedEventHandler(int percentComplete);
		public delegate void PathEventHandler(string path);
		public delegate void SyncCompletedEventHandler(IAsyncResult ar);
		private delegate void EnableGpsMenuItemsEventHandler();
		public delegate void GpsHeartbeatEventHandlerWrapper(GpsHeartbeatEventHandler d);

		/// <summary>
		/// Running total of time spent in DataLayer.Find lookups inside Checkpoint; it is reported
		/// in the log when a lookup misses.
		/// </summary>
		private TimeSpan elapsedFindTime;
		/// <summary>
		/// Time threshold for MinCourseFoundEvent. The CurrentTime setter raises it to
		/// TimeSpan.MaxValue after the event fires, so the event fires at most once per Reset.
		/// </summary>
		private TimeSpan minCourseTime;
		/// <summary>
		/// Start and finish gates. ApproachStart and ApproachFinish ask them whether the current
		/// fix has crossed.
		/// </summary>
		private IIntervalPoint startIP;
		private IIntervalPoint finishIP;
		/// <summary>
		/// Each tracker decides, from state, distance, time and the distance to the next waypoint,
		/// when its value is announced. Its name is built from trackerPrefix plus a suffix.
		/// </summary>
		private Tracker altitudeGainTracker;
		private Tracker avgPaceTracker;
		private Tracker distanceTracker;
		private Tracker paceTracker;
		private Tracker checkPointTracker;
		private Tracker timeTracker;

		/// <summary>
		/// An altitude sample with the local time it arrived. During a standing start these are
		/// buffered so they can be replayed once racing begins.
		/// </summary>
		private class DistanceTime
		{
			public Distance d;
			public DateTime dt;

			public DistanceTime(Distance pD, DateTime pDt)
			{
				d = pD;
				dt = pDt;
			}
		}
		/// <summary>
		/// The lazily created singleton returned by CurrentRunState.
		/// </summary>
		private static RunState runState = null;

		/// <summary>
		/// Announces the distance to the start while waiting, using the StartMode, StartEvery and
		/// StartFor settings.
		/// </summary>
		private DistanceToStartTracker dstToStartTracker;
		/// <summary>
		/// Countdown for a delayed start; null when no delay was requested.
		/// </summary>
		private TimeIntervalTracker delayStartTracker;
		/// <summary>
		/// While learning, this tracker fires every 50 m of elapsed distance so a Continue waypoint
		/// is stored.
		/// </summary>
		private DistanceTracker distanceBetweenAltitudeCheckpoints;

		private Course learnCourse;
		private Race learnRace;
		/// <summary>
		/// Sum of the distances between accepted fixes. The ElapsedDistance property converts it to
		/// miles or kilometres by course category.
		/// </summary>
		private Distance elapsedDistance;
		private Azimuth direction;
		/// <summary>
		/// The CurrentDirection getter throws until a bearing has arrived and set this flag.
		/// </summary>
		private bool directionSet;
		private Speed speed;
		private State state;
		private Position currentPosition;
		/// <summary>
		/// Anchors of the last accepted checkpoint: the runner's elapsed time, the matching target
		/// timestamp and the elapsed distance. Checkpoint searches for the next match near them.
		/// </summary>
		private TimeSpan lastElapsedTime;
		/// <summary>
		/// The last accepted checkpoint value. Checkpoint rejects a new value that jumps too far
		/// from it.
		/// </summary>
		private TimeSpan prevCheckpoint;
		private DateTime currentTime;
		/// <summary>
		/// The last accepted fix, used to filter the next one. MinValue or null means the next fix
		/// only primes these values.
		/// </summary>
		private DateTime prevTime;
		private Position prevPosition;
		private DateTime lastTimeStampFound;
		private Distance lastCheckpointDistance;
		private DateTime startTime;
		private DateTime finishTime;
		private Distance detourDistance;
		private Altitude altitudeGain;
		private string trackerPrefix;
		private bool enableGpsMenus = false;
		/// <summary>
		/// Holds Environment.TickCount when a race starts and the milliseconds since then once the
		/// finish is crossed.
		/// </summary>
		private double elapsedTicks;
		private AltitudeGainTracker altitudeGainedLostTracker;
		private TurnDetector turnDetector;
		private bool finishCourseNow = false;
		private bool startCourseNow = false;
		/// <summary>
		/// InsertPosition stores a fix only when it is more than this far from the last stored one.
		/// </summary>
		private readonly Distance TIME_DIFF_DIST_THRESHOLD = new Distance(5.0, DistanceUnit.Feet);
		/// <summary>
		/// Guards reads and writes made through the FinishCourseNow property.
		/// </summary>
		private object finishCourseNowLock = new object();
		/// <summary>
		/// TimeSpan.MinValue means no delayed start was requested; race start detection requires
		/// that.
		/// </summary>
		private TimeSpan delayedStart = TimeSpan.MinValue;
		private Timer timerDelayedStart = null;
		/// <summary>
		/// The heartbeat timer compares both times with Globals.PositionReceivedTimeout. The first
		/// is when the timer last acted; the second is when a position last arrived.
		/// </summary>
		private DateTime prevHeartbeatTime;
		private DateTime prevPositionTime;
		private Timer timerHeartbeat = null;
		/// <summary>
		/// Set when the heartbeat sees no data. It is cleared, and "GpsDataReceived" is spoken,
		/// when positions resume.
		/// </summary>
		private object lostGpsDataSync = new object();
		private bool lostGpsData = false;
		/// <summary>
		/// Tells TimerDelayedStartTick whether a finished countdown starts a race or a course
		/// recording.
		/// </summary>
		private bool delayedRaceStart = false;
		/// <summary>
		/// Set by SetReadyToRace. Gate-based race start detection and standing start detection both
		/// require it.
		/// </summary>
		private bool readyToRace = false;
		/// <summary>
		/// Wall-clock time of the last CurrentTime assignment. It is used to advance currentTime
		/// when a start happens between fixes.
		/// </summary>
		private DateTime clockTimeOfLastPosition;
		public static readonly TimeSpan MinCourseTime = TimeSpan.FromSeconds(15);
		public static readonly Distance MinCourseDistance = Distance.FromMeters(50);
		/// <summary>
		/// System clock minus GPS time from the last fix with a real year. It is used to make up a
		/// timestamp when the receiver reports year 1.
		/// </summary>
		private TimeSpan clockDelta = TimeSpan.FromSeconds(0.0);
		/// <summary>
		/// Battery suspend timeout saved by InhibitDeviceSuspend and restored by
		/// ResumeDeviceSuspend. It defaults to 180.
		/// </summary>
		private int deviceSuspendTimeout;
		private WaypointTracker waypointTracker;
		/// <summary>
		/// Checkpoint value at the start of an open interval. Checkpoint subtracts it, so
		/// checkpoints are reported relative to that start.
		/// </summary>
		private TimeSpan intervalOffset;
		/// <summary>
		/// Between StartInterval and FinishInterval this holds the distance and time at the
		/// interval start; FinishInterval replaces it with the interval's own length and duration.
		/// </summary>
		private Split interval;
		/// <summary>
		/// Non-null while an interval of a set length is being defined during learning; when it
		/// fires, IntervalDefinitionCompleteEvent is raised.
		/// </summary>
		private DistanceTracker definingIntervalTracker;
		/// <summary>
		/// Last position written by InsertPosition. Null means the next one is always written.
		/// </summary>
		private Position prevInsertedPosition = null;
		private int checkPointHits;
		private int checkPointMisses;
		/// <summary>
		/// Counts priming fixes whose GPS time is more than an hour ahead of the system clock; a
		/// message box appears when it reaches 80.
		/// </summary>
		private int badGpsTimeCounter;

		/// <summary>
		/// Standing start state. While waiting, the runner's positions and altitudes are buffered
		/// so the start can be placed 50 m back along the recorded track.
		/// </summary>
		private bool enableStandingStart = true;
		private bool standingStart;
		private List<PositionEventArgs> standingStartPositions;
		private List<DistanceTime> standingStartAltitudes;
		/// <summary>
		/// Guards the generatedWaypoints cache, which RegenerateWaypoints and GeneratedWaypoints
		/// both write.
		/// </summary>
		private object generatedWaypointsSync = new object();
		private bool raceCompleted;
		private object intervalSync = new object();
		/// <summary>
		/// Last accepted altitude. When a session starts it seeds the gain tracker so gain is
		/// measured from there.
		/// </summary>
		private Distance prevAltitude;
		/// <summary>
		/// Cache of the expanded and pruned course waypoints; null means it is built on the next
		/// read.
		/// </summary>
		private Collection<Waypoint> generatedWaypoints;


		private RunState()
		{
			Reset();
		}

		/// <summary>
		/// Returns every field to its waiting state. It detaches the GPS and device handlers first
		/// and re-attaches them near the end, so handlers never see half-reset fields.
		/// </summary>
		public void Reset()
		{
			FinalizeEventHandlers();

			delayedStart = TimeSpan.MinValue;
			startIP = new IntervalPoint();
			finishIP = new IntervalPoint();

			distanceBetweenAltitudeCheckpoints = new DistanceTracker(new Distance(50.0, DistanceUnit.Meters), true);

			// Trackers start under the default sport's prefix; StartRace, StartTrain and
			// ContinueCourse recreate them under the session's category.
			CreateTrackers(Globals.DefaultSport);

			learnCourse = null;
			learnRace = null;
			elapsedDistance = new Distance(0.0, DistanceUnit.Meters);
			direction = Azimuth.Empty;
			directionSet = false;
			speed = Speed.AtRest;
			state = State.WaitingForGps;
			currentTime = DateTime.MinValue;
			prevTime = DateTime.MinValue;
			prevPosition = null;
			// Sentinel that the start code checks before seeding the gain tracker.
			prevAltitude = Altitude.UnknownAltitude;
			currentPosition = Position.Empty;
			lastTimeStampFound = DateTime.MinValue;
			lastElapsedTime = new TimeSpan(0);
			prevCheckpoint = TimeSpan.FromSeconds(0);
			startTime = DateTime.MinValue;
			finishTime = DateTime.MinValue;
			elapsedTicks = 0;
			altitudeGainedLostTracker = new AltitudeGainTracker();
			altitudeGain = null;
			delayStartTracker = null;
			turnDetector = new TurnDetector();
			FinishCourseNow = false;
			// Restores the threshold so MinCourseFoundEvent can fire again in the next session.
			minCourseTime = MinCourseTime;
			// Both timers are disposed and rebuilt, each ticking every 1000 ms. Disposing the old
			// ones stops their Tick handlers from running into the new session.
			if(timerDelayedStart != null)
				timerDelayedStart.Dispose();
			timerDelayedStart = new Timer();
			timerDelayedStart.Tick += new EventHandler(TimerDelayedStartTick);
			timerDelayedStart.Interval = 1000;
			if(timerHeartbeat != null)
				timerHeartbeat.Dispose();
			timerHeartbeat = new Timer();
			timerHeartbeat.Tick += new EventHandler(TimerHeartbeatTick);
			timerHeartbeat.Interval = 1000;
			prevHeartbeatTime = DateTime.MinValue;
			prevPositionTime = DateTime.MinValue;
			InitializeEventHandlers();
			lostGpsData = false;
			delayedRaceStart = false;
			readyToRace = false;
			clockTimeOfLastPosition = DateTime.MinValue;
			// Fallback that ResumeDeviceSuspend restores if InhibitDeviceSuspend never read the
			// real value.
			deviceSuspendTimeout = 180;

			waypointTracker = new WaypointTracker();
			intervalOffset = TimeSpan.FromSeconds(0);
			interval = null;
			definingIntervalTracker = null;
			prevInsertedPosition = null;
			checkPointHits = 0;
			checkPointMisses = 0;

			badGpsTimeCounter = 0;

			standingStart = false;
			standingStartPositions = new List<PositionEventArgs>();
			standingStartAltitudes = new List<DistanceTime>();

			startCourseNow = false;

			elapsedFindTime = TimeSpan.FromTicks(0);

			raceCompleted = false;
			generatedWaypoints = null;
			detourDistance = Distance.FromMeters(0);

			clockDelta = TimeSpan.FromSeconds(0.0);
		}

		/// <summary>
		/// Builds the six announcement trackers under one prefix, the settings profile name: a
		/// sport, a category, or "Race " plus a category. The distance-to-start tracker defaults to
		/// every 0.1 mile for 2 miles when no setting exists.
		/// </summary>
		private void CreateTrackers(String Prefix)
		{
			trackerPrefix = Prefix;
			altitudeGainTracker = new Tracker(Prefix + "AltGain");
			avgPaceTracker = new Tracker(Prefix + "AvgPace");
			checkPointTracker = new Tracker(Prefix + "CheckPoint");
			distanceTracker = new Tracker(Prefix + "Distance");
			paceTracker = new Tracker(Prefix + "Pace");
			timeTracker = new Tracker(Prefix + "Time");

			Distance startEvery = Globals.Settings.GetDistance("StartEvery", Distance.FromStatuteMiles(0.1));
			Distance startFor = Globals.Settings.GetDistance("StartFor", Distance.FromStatuteMiles(2));
			String startMode = Globals.Settings.GetString("StartMode");
			dstToStartTracker = new DistanceToStartTracker(startMode, startEvery, startFor);
		}


		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);

		}

		/// <summary>
		/// Both timers are released whatever the value of disposing, and each field is set to null,
		/// so a second call does nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if(disposing == true)
			{
				
			}
			// Dispose of unmanaged here.
			if(timerDelayedStart != null)
			{
				timerDelayedStart.Dispose();
				timerDelayedStart = null;
			}

			if(timerHeartbeat != null)
			{
				timerHeartbeat.Dispose();
				timerHeartbeat = null;
			}

		}

		#endregion

		#region Events

		public event IntervalDefinitionCompleteEventHandler IntervalDefinitionCompleteEvent;
		public event StatusChangedEventHandler StatusChangedEvent;
		public event ExceptionEventHandler ExceptionEvent;
		public event SimulationCompleteEventHandler SimulationCompletedEvent;
		public event PathEventHandler LoggingPathChangedEvent;
		public event SpeechEventHandler SpeechChangedEvent;
		public event ElapsedTimeEventHandler CheckpointChangedEvent;
		public event GpsHeartbeatEventHandler GpsHeartbeatEvent;
		public event RunStateEventHandler RunStateEvent;
		public event ElapsedDistanceEventHandler ElapsedDistanceEvent;
		public event ElapsedTimeEventHandler ElapsedTimeEvent;
		public event EventHandler MinCourseFoundEvent;
		public event PositionChangedEventHandler PositionChangedEvent;
		public event SpeedChangedEventHandler SpeedChangedEvent;
		public event PaceChangedEventHandler PaceChangedEvent;
		public event AvgSpeedChangedEventHandler AvgSpeedChangedEvent;
		public event AvgPaceChangedEventHandler AvgPaceChangedEvent;
		public event AltitudeChangedEventHandler AltitudeChangedEvent;
		public event AltitudeGainChangedEventHandler AltitudeGainChangedEvent;
		public event StartRaceEventHandler StartRaceEvent;
		public event FinishRaceEventHandler FinishRaceEvent;
		public event StartCourseEventHandler StartCourseEvent;
		public event FinishCourseEventHandler FinishCourseEvent;
		public event ElapsedDistanceEventHandler DistToStartChangedEvent;
		public event ElapsedTimeEventHandler TimeToStartChangedEvent;
		public event ElapsedDistanceEventHandler DistToFinishChangedEvent;
		public event PercentCompleteChangedEventHandler PercentCompleteChangedEvent;
		public event SyncCompletedEventHandler SyncCompletedEvent;

		/// <summary>
		/// Returns true when eh is not currently subscribed to the singleton's GpsHeartbeatEvent,
		/// including when there are no subscribers at all. Reading CurrentRunState creates the
		/// singleton if needed.
		/// </summary>
		public static bool GpsHeartbeatEventInvalid(System.Delegate eh)
		{
			if (CurrentRunState.GpsHeartbeatEvent == null) return true;
			foreach (System.Delegate d in CurrentRunState.GpsHeartbeatEvent.GetInvocationList())
				if (d == eh)
					return false;
			return true;
		}

		public void DumpEvents()
		{
			if(StatusChangedEvent != null){}
			if(ExceptionEvent != null){}
			if(SimulationCompletedEvent != null){}
			if(LoggingPathChangedEvent != null){}
			if(CheckpointChangedEvent != null){}
			if(CheckpointChangedEvent != null){}
			if(GpsHeartbeatEvent != null){}
			if(RunStateEvent != null){}
			if(ElapsedDistanceEvent != null){}
			if(ElapsedTimeEvent != null){}
			if(MinCourseFoundEvent != null){}
			if(PositionChangedEvent != null){}
			if(SpeedChangedEvent != null){}
			if(PaceChangedEvent != null){}
			if(AvgSpeedChangedEvent != null){}
			if(AvgPaceChangedEvent != null){}
			if(AltitudeChangedEvent != null){}
			if(AltitudeGainChangedEvent != null){}
			if(StartRaceEvent != null){}
			if(FinishRaceEvent != null){}
			if(StartCourseEvent != null){}
			if(FinishCourseEvent != null){}
			if(DistToStartChangedEvent != null){}
			if(TimeToStartChangedEvent != null){}
			if(DistToFinishChangedEvent != null){}
			if(PercentCompleteChangedEvent != null){}
			if(SyncCompletedEvent != null){}
		}

		/// <summary>
		/// Events are raised with Control.Invoke on Globals.StartForm, so handlers run on the UI
		/// thread and the caller waits until they return.
		/// </summary>
		private void FireIntervalDefinitionCompleteEvent()
		{
			if(IntervalDefinitionCompleteEvent != null)
				Globals.StartForm.Invoke(IntervalDefinitionCompleteEvent);
		}

		public void OnSyncCompletedEvent(IAsyncResult ar)
		{
			if(SyncCompletedEvent != null)
				Globals.StartForm.Invoke(SyncCompletedEvent, new object[] { ar });
		}

		public void OnSimulationCompletedEvent()
		{
			if(SimulationCompletedEvent != null)
			{
				Globals.StartForm.Invoke(SimulationCompletedEvent);
			}
		}


		public static Altitude CurrentAltitude
		{
			get { return new Altitude(Globals.Gps.Altitude); }
		}

		public void OnStatusChangedEvent(String s)
		{
			if(StatusChangedEvent != null)
				Globals.StartForm.Invoke(StatusChangedEvent, new object[] { s });
		}

		public void OnExceptionEvent(Exception e)
		{
			// BeginInvoke only queues the handler, so the thread that reports an exception does
			// not wait for the UI.
			if(ExceptionEvent != null)
				Globals.StartForm.BeginInvoke(ExceptionEvent, new object[] {e});
		}

		public void OnPercentCompleteChangedEvent(int percentComplete)
		{
			if(PercentCompleteChangedEvent != null)
				Globals.StartForm.Invoke(PercentCompleteChangedEvent, new object[] { percentComplete });
		}

		public void OnSpeechChangedEvent(String s)
		{
			if(SpeechChangedEvent != null)
			{
				// When already on the UI thread, the handler is called directly rather than
				// marshalled.
				if (Globals.StartForm.InvokeRequired)
					Globals.StartForm.Invoke(SpeechChangedEvent, new object[] { s });
				else
					SpeechChangedEvent(s);
			}
		}

		public void OnLoggingPathChangedEvent(String s)
		{
			if(LoggingPathChangedEvent != null)
				Globals.StartForm.Invoke(LoggingPathChangedEvent, new object[] { s });
		}

		/// <summary>
		/// Runs d asynchronously through BeginInvoke, but only if it is still subscribed. It runs
		/// once for each time it appears in the invocation list.
		/// </summary>
		private void GpsHeartbeatEventHandlerWrapperMethod(GpsHeartbeatEventHandler d)
		{
			if (GpsHeartbeatEvent == null)
				return;
			foreach (GpsHeartbeatEventHandler d1 in GpsHeartbeatEvent.GetInvocationList())
				if (d1 == d)
					d.BeginInvoke(null, null);
		}

		// Register an event handler for each event so that the anonymous expressions
		// can be removed down the road if desired.

		private void InitializeEventHandlers()
		{
			FinalizeEventHandlers();
			Globals.Gps.UtcDateTimeChanged += gps_UtcDateTimeChanged;
			Globals.Gps.PositionReceived += gps_PositionChanged;
			Globals.Gps.FixLost += Gps_FixLost;
			Globals.Gps.FixObtained += Gps_FixObtained;
			Globals.Gps.SentenceExceptionOccurred += Gps_SentenceExceptionOccurred;
			Globals.Gps.BearingReceived += GpsBearingReceived;
			Globals.Gps.AltitudeReceived += GpsAltitudeReceived;
			Globals.Gps.SpeedReceived += GpsSpeedReceived;
			Devices.DeviceDetectionStarted += gps_DeviceDetectionStarted;
			Devices.DeviceDetected += gps_DeviceDetected;
			Devices.DeviceFailure += Devices_DeviceFailure;
			Globals.Gps.Disconnected += GpsDisconnected;
			Globals.Gps.TimeoutOccurred += Gps_TimeoutOccurred;
		}

		/// <summary>
		/// Reports a read timeout by speech and logs the configured read timeout.
		/// </summary>
		void Gps_TimeoutOccurred(object sender, ExceptionEventArgs e)
		{
			OnSpeechChangedEvent("GpsDeviceNotResponding");
			Logging.LogErrors.LogWarning("GPS Timeout Occurred: " + Globals.Gps.ReadTimeout);
		}

		private void Gps_FixObtained(object sender, EventArgs e)
		{
			OnStatusChangedEvent("Fix Obtained");
		}

		private void Gps_FixLost(object sender, EventArgs e)
		{
			OnStatusChangedEvent("Fix Lost");
		}

		public void GpsDisconnected(object sender, EventArgs e)
		{
			OnStatusChangedEvent("Gps Device Not Responding");
			OnSpeechChangedEvent("GpsDeviceNotResponding");
			Logging.LogErrors.LogWarning("GPS Disconnected " + e);
		}

		/// <summary>
		/// Mirrors InitializeEventHandlers one for one. Any subscription added there needs a
		/// matching removal here.
		/// </summary>
		private void FinalizeEventHandlers()
		{
			Globals.Gps.UtcDateTimeChanged -= gps_UtcDateTimeChanged;
			Globals.Gps.PositionReceived -= gps_PositionChanged;
			Globals.Gps.FixLost -= Gps_FixLost;
			Globals.Gps.FixObtained -= Gps_FixObtained;
			Globals.Gps.SentenceExceptionOccurred -= Gps_SentenceExceptionOccurred;
			Globals.Gps.BearingReceived -= GpsBearingReceived;
			Globals.Gps.AltitudeReceived -= GpsAltitudeReceived;
			Globals.Gps.SpeedReceived -= GpsSpeedReceived;
			Devices.DeviceDetectionStarted -= gps_DeviceDetectionStarted;
			Devices.DeviceDetected -= gps_DeviceDetected;
			Devices.DeviceFailure -= Devices_DeviceFailure;
			Globals.Gps.Disconnected -= GpsDisconnected;
			Globals.Gps.TimeoutOccurred -= Gps_TimeoutOccurred;
		}

		/// <summary>
		/// NMEA parse failures do not stop the session; the message is shown as status and both the
		/// exception and the raw sentence are logged.
		/// </summary>
		private void Gps_SentenceExceptionOccurred(object sender, NmeaSentenceExceptionEventArgs e)
		{ 
			OnStatusChangedEvent(e.Exception.Message);
			Logging.LogErrors.Log(e.Exception);
			Logging.LogErrors.Log(e.Sentence.ToString());
		}

		/// <summary>
		/// Speaks the lap count, then "ToGo" for one lap or "LapsToGo" otherwise. For example, 3 is
		/// spoken as "3" and then "LapsToGo".
		/// </summary>
		private void finishIP_LapsToGoEvent(int lapsToGo)
		{
			TextToSpeech.Say(lapsToGo);
			if(lapsToGo == 1)
				TextToSpeech.Say("ToGo");
			else
				TextToSpeech.Say("LapsToGo");
		}

		private void OnHeartbeatEvent()
		{
			if (GpsHeartbeatEvent != null)
				Globals.StartForm.Invoke(GpsHeartbeatEvent);
		}

		private void OnElapsedTimeEvent(TimeSpan ts)
		{
			// The test uses ElapsedTime rather than ts, so nothing is published until both start
			// and finish times are known.
			if(ElapsedTimeEvent != null && ElapsedTime.Ticks > 0)
				Globals.StartForm.Invoke(ElapsedTimeEvent, new object[] { ts });
		}

		private void OnMinCourseFoundEvent()
		{
			if(MinCourseFoundEvent != null)
				Globals.StartForm.Invoke(MinCourseFoundEvent);
		}

		private void OnTimeToStartChangedEvent(TimeSpan ts)
		{
			// A zero time to start, returned when speed or positions are missing, is not
			// published.
			if (TimeToStartChangedEvent != null && ts.Ticks > 0)
				Globals.StartForm.Invoke(TimeToStartChangedEvent, new object[] { ts });
		}

		private void OnRunStateEvent(State rs)
		{
			if(RunStateEvent != null)
				Globals.StartForm.Invoke(RunStateEvent, new object[] { rs });
		}

		private void OnCheckpointChangedEvent(TimeSpan ts)
		{
			if(CheckpointChangedEvent != null)
				Globals.StartForm.Invoke(CheckpointChangedEvent, new object[] { ts });
		}

		private void OnSpeedChangedEvent(Speed s)
		{
			if(SpeedChangedEvent != null)
				Globals.StartForm.Invoke(SpeedChangedEvent, new object[] { s });
		}

		private void OnPaceChangedEvent(Pace p)
		{
			if(PaceChangedEvent != null)
			{
				// Paces from a stationary speed are not published.
				if (p.AtRest()) return;
				Globals.StartForm.Invoke(PaceChangedEvent, new object[] { p });
			}
		}

		private void OnAvgSpeedChangedEvent(Speed s)
		{
			if(AvgSpeedChangedEvent != null)
			{if (ElapsedDistance.IsGreaterThan(MinCourseDistance))
				Globals.StartForm.Invoke(AvgSpeedChangedEvent, new object[] { s });}
		}

		private void OnAvgPaceChangedEvent(Pace p)
		{
			if(AvgPaceChangedEvent != null)
			{
				if (p.AtRest()) return;
				if (ElapsedDistance.IsGreaterThan(MinCourseDistance))
					Globals.StartForm.Invoke(AvgPaceChangedEvent, new object[] { p });
			}
		}

		private void OnDistToStartChangedEvent(Distance d)
		{
			if(DistToStartChangedEvent != null)
				Globals.StartForm.Invoke(DistToStartChangedEvent, new object[] { d });
		}

		private void OnDistToFinishChangedEvent(Distance d)
		{
			if(DistToFinishChangedEvent != null)
				Globals.StartForm.Invoke(DistToFinishChangedEvent, new object[] { d });
		}

		private void OnAltitudeChangedEvent(Distance d)
		{
			if(AltitudeChangedEvent != null)
				Globals.StartForm.Invoke(AltitudeChangedEvent, new object[] { d });
		}

		private void OnAltitudeGainChangedEvent(Distance d)
		{
			if(AltitudeGainChangedEvent != null)
				Globals.StartForm.Invoke(AltitudeGainChangedEvent, new object[] { d });
		}

		private void OnStartRaceEvent(Race c)
		{
			if(StartRaceEvent != null)
				Globals.StartForm.Invoke(StartRaceEvent, new object[] { c } );
		}


		/// <summary>
		/// Each subscriber gets its own Invoke call, so they run one after another on the UI
		/// thread.
		/// </summary>
		private void OnFinishRaceEvent(Race r)
		{
			if(FinishRaceEvent != null)
			{
				foreach(FinishRaceEventHandler d in FinishRaceEvent.GetInvocationList())
					Globals.StartForm.Invoke(d, new object[] { r });
			}
		}

		private void OnStartCourseEvent(Course c)
		{
			if(StartCourseEvent != null)
				Globals.StartForm.Invoke(StartCourseEvent, new object[] { c });
		}

		private void OnFinishCourseEvent(Course c)
		{
			if(FinishCourseEvent != null)
				Globals.StartForm.Invoke(FinishCourseEvent, new object[] { c });
		}

		#endregion


		private void gps_DeviceDetectionStarted(object sender, EventArgs e)
		{
			OnStatusChangedEvent("Device Detection Started");
			OnSpeechChangedEvent("GPSDeviceDetectionStarted");
		}

		private void Devices_DeviceFailure(object sender, DeviceEventArgs e)
		{
			OnStatusChangedEvent("Gps Device Not Responding");
			OnSpeechChangedEvent("GpsDeviceNotResponding");
			Logging.LogErrors.LogWarning("DeviceFailure " + e.Device);
		}

		private void gps_SatelliteFixLost(object sender, SatelliteEventArgs e)
		{
			OnStatusChangedEvent("Satellite Fix Lost");
		}

		private void gps_SatelliteFixObtained(object sender, SatelliteEventArgs e)
		{
			OnStatusChangedEvent("Satellite Fix Obtained");
		}

		/// <summary>
		/// Every bearing is stored, which lets CurrentDirection be read. While learning, a Continue
		/// waypoint built from the current time, position, altitude and distance goes to the turn
		/// detector, and any waypoint it returns is stored as a turn. The CurrentPosition getter
		/// throws if no position has arrived yet.
		/// </summary>
		private void GpsBearingReceived(object sender, AzimuthEventArgs e)
		{
			CurrentDirection = e.Azimuth;
			if (state == State.Learning && learnCourse != null)
			{
				Waypoint newWaypoint =
					turnDetector.Update(
						new Waypoint(learnCourse.CourseId, CurrentTime, CurrentPosition, CurrentAltitude, e.Azimuth,
							ElapsedDistance, WaypointType.Continue), CurrentSpeed );

				if (newWaypoint != null)
				{
					if (Globals.Debug)
						TextToSpeech.Say(newWaypoint);
					DataLayer.InsertWaypoint(newWaypoint);
				}
			}

		}

		private void gps_DeviceDetected(object sender, DeviceEventArgs e)
		{
			OnStatusChangedEvent("Device Detected");
			OnSpeechChangedEvent("GpsDeviceDetected");
			EnableGpsMenus = true;
		}

		private void GpsAltitudeReceived(object sender, DistanceEventArgs e)
		{
			// Altitudes are discarded when the receiver reports a vertical dilution of precision
			// above 6.
			if ((Globals.Gps.IsVerticalDilutionOfPrecisionSupported && Globals.Gps.VerticalDilutionOfPrecision.Value > 6))
			{
				return;
			}
			prevAltitude = e.Distance;
			// While waiting in a standing start, every accepted altitude is buffered with its
			// local time for replay at the start.
			if (standingStart && enableStandingStart && state == State.WaitingForStart)
			{
				standingStartAltitudes.Add(new DistanceTime(e.Distance, Globals.Gps.UtcDateTime.ToLocalTime()));
			}
			// Gain is only accumulated while learning or racing; before that only prevAltitude and
			// the buffer are updated.
			if (state != State.Racing && state != State.Learning)
				return;
			Distance d = e.Distance;
			OnAltitudeChangedEvent(d);
			// The gain tracker returns total gain, which is converted to feet or metres by course
			// category before it is published and possibly spoken.
			AltitudeGain.Distance = altitudeGainedLostTracker.Update(d).Gain;
			if (Globals.EnglishUnits(CourseCategory)) AltitudeGain.Distance = AltitudeGain.Distance.ToFeet();
			else AltitudeGain.Distance = AltitudeGain.Distance.ToMeters();
			OnAltitudeGainChangedEvent(AltitudeGain.Distance);
			if(altitudeGainTracker.Update(CurrentState, ElapsedDistance, currentTime, waypointTracker.DistanceToNextWaypoint(currentPosition)))
			{
				OnSpeechChangedEvent("Altitude");
				OnSpeechChangedEvent("Gained");
				TextToSpeech.Say(AltitudeGain);
			}

		}

		/// <summary>
		/// Speed is stored in mph or km/h by course category. Speed categories publish and announce
		/// speed and average speed; other categories use pace, taken from paceTracker.AvgSpeed and
		/// from AvgPace.
		/// </summary>
		void GpsSpeedReceived(object sender, SpeedEventArgs e)
		{
			if (Globals.EnglishUnits(CourseCategory)) CurrentSpeed = e.Speed.ToStatuteMilesPerHour();
			else CurrentSpeed = e.Speed.ToKilometersPerHour();
			if (Globals.Speed(CourseCategory))
			{
				OnSpeedChangedEvent(CurrentSpeed);
				OnAvgSpeedChangedEvent(AvgSpeed);
				if (paceTracker.Update(CurrentState, ElapsedDistance, CurrentTime, waypointTracker.DistanceToNextWaypoint(currentPosition)))
				{
					OnSpeechChangedEvent("Speed");
					TextToSpeech.Say(CurrentSpeed);
				}
				if (avgPaceTracker.Update(CurrentState, ElapsedDistance, CurrentTime, waypointTracker.DistanceToNextWaypoint(currentPosition)))
				{
					OnSpeechChangedEvent("AvgSpeed");
					TextToSpeech.Say(AvgSpeed);
				}
			}
			else
			{
				OnPaceChangedEvent(new Pace(paceTracker.AvgSpeed));
				OnAvgPaceChangedEvent(AvgPace);
				if (paceTracker.Update(CurrentState, ElapsedDistance, CurrentTime, waypointTracker.DistanceToNextWaypoint(currentPosition)))
				{
					// An announcement is skipped while the pace tracker has no average speed yet.
					if (!paceTracker.AvgSpeed.IsEmpty)
					{
						OnSpeechChangedEvent("Pace");
						TextToSpeech.Say(new Pace(paceTracker.AvgSpeed));
					}
				}
				if (avgPaceTracker.Update(CurrentState, ElapsedDistance, CurrentTime, waypointTracker.DistanceToNextWaypoint(currentPosition)))
				{
					if (!AvgPace.AtRest())
					{
						OnSpeechChangedEvent("AvgPace");
						TextToSpeech.Say(AvgPace);
					}
				}
			}
		}



		private void gps_UtcDateTimeChanged(object sender, DateTimeEventArgs e)
		{
			// MinValue timestamps are ignored; the CurrentPosition setter relies on currentTime
			// having a real value.
			if (e.DateTime == DateTime.MinValue)
				return;
			CurrentTime = e.DateTime.ToLocalTime();
			// The first valid clock reading moves the session from WaitingForGps to
			// WaitingForData.
			if (state == State.WaitingForGps)
			{
				CurrentState = State.WaitingForData;
			}
			if(timeTracker.Update(CurrentState, ElapsedDistance, e.DateTime.ToLocalTime(), waypointTracker.DistanceToNextWaypoint(currentPosition)))
			{
				OnSpeechChangedEvent("Time");
				// Elapsed time is spoken at low resolution, and the caller's setting is restored
				// afterwards.
				bool wasHighResolution = Globals.HighResolution;
				Globals.HighResolution = false;
				TextToSpeech.Say(ElapsedTime);
				Globals.HighResolution = wasHighResolution;
			}
			// Every valid timestamp counts as a heartbeat for UI subscribers.
			OnHeartbeatEvent();
		}


		/// <summary>
		/// The flag is cleared before FinishCourse runs. FinishCourse also returns early once
		/// Finished, so repeated requests finish the session only once.
		/// </summary>
		public void FinishCourseIfNeeded()
		{
			if (FinishCourseNow)
			{
				FinishCourseNow = false;
				FinishCourse();
			}
		}

		/// <summary>
		/// ContinueCourse runs first because it creates learnRace and the Start waypoint. Start
		/// then switches to Learning, which the CurrentState setter only allows from
		/// WaitingForStart.
		/// </summary>
		public void StartCourseIfNeeded()
		{
			if(startCourseNow)
			{
				startCourseNow = false;
				ContinueCourse();
				Start();
			}
		}

		public void ResyncElapsedDistance()
		{
		}

		/// <summary>
		/// Pipeline for each fix: fix the timestamp, drop imprecise, empty or implausible fixes,
		/// start a pending course, apply time and then position, and finish a pending course.
		/// </summary>
		private void gps_PositionChanged(object sender, PositionEventArgs e)
		{
			// header data has GPS clock in bad year. correct time not necessarily available until fix is achieved;
			// depending on device might not happen until RMC or GGA sentence received.
			DateTime eTime = e.PositionTimeStamp.ToLocalTime();
			// A year-1 timestamp is replaced by the system clock minus the last known offset. For
			// example, if the last good fix showed the system clock 2 s ahead, eTime becomes Now
			// minus 2 s. DateTime.MinValue also has year 1, so it is logged here before the next
			// check discards it.
			if (e.PositionTimeStamp.Year == 1)
			{
				// some GPS see NMEA header then UTC timestamp gives date/time like "04/03/0001 00:00:00"
				Logging.LogErrors.LogWarning("Year = 1; "
					+ e.PositionTimeStamp.ToString("MM/dd/yy HH:mm:ss.fffff", CultureInfo.InvariantCulture)
					+ "\r\nCurr:");
				eTime = DateTime.Now.Subtract(clockDelta);
			}
			else
			{
				// Each fix with a real year refreshes the offset.
				clockDelta = DateTime.Now.Subtract(eTime);
			}

			// some GPS receivers provide PositionTimeStamp DateTime.MinValue
			// until a 3D fix is obtained
			if( e.PositionTimeStamp == DateTime.MinValue)
				return;

			// Fixes are dropped when horizontal dilution of precision exceeds 6.
			if (Globals.Gps.HorizontalDilutionOfPrecision.Value > 6)
			{
				return;
			}

			if (e.Position.Equals(Position.Empty))
			{
				Logging.LogErrors.LogWarning("Empty GPS Position received");
				return;
			}

			if (state == State.Aborted)
				return;

			// Once finished, fixes skip filtering; the CurrentPosition setter does little in that
			// state.
			if (state != State.Finished)
			{
				// check for out of order position datetime by ignoring the first reading after the gps fix.

				if (prevTime == DateTime.MinValue || prevPosition == null)
				{
					if (eTime.Subtract(DateTime.Now).TotalHours > 1 && !Globals.IsSimulating)
					{
						++badGpsTimeCounter;
						// The equality test shows the message once, on the 80th such fix; later
						// ones only increment the counter.
						if( badGpsTimeCounter == 80 )  // NMEA unit constantly sends 0001 timestamps
							MessageBox.Show(
							"GPS time is more than one hour ahead of system time. Please check that the system clock is set to the correct time");
						return;
					}
					prevTime = eTime;
					prevPosition = e.Position;
					return;
				}
				else if (currentPosition != Position.Empty && currentTime != DateTime.MinValue)
				{
					TimeSpan deltaTime = eTime.Subtract(prevTime);
					if (eTime < prevTime)
					{
						Logging.LogErrors.LogWarning("Time went backwards\r\n Prev:"
							+ prevTime.ToString("MM/dd/yy HH:mm:ss.fffff", CultureInfo.InvariantCulture)
							+ "\r\nCurr:"
							+ eTime.ToString("MM/dd/yy HH:mm:ss.fffff", CultureInfo.InvariantCulture));
						// Both branches move prevTime to the new timestamp and discard the fix, so
						// the next fix is compared with this time.
						if( state == State.WaitingForData ||
							state == State.WaitingForGps ||
							state == State.WaitingForStart )
							prevTime = eTime;    // to avoid an infinite loop
						else
						{
							prevTime = eTime;
						}
						return;
					}
					else if (deltaTime.TotalHours > 0)
					{
						// filter out positions implying a speed above 100 mph
						Distance travelDistance = e.Position.DistanceTo(prevPosition, true);
						travelDistance = travelDistance.ToStatuteMiles();

						// Miles divided by hours gives mph. For example, 0.01 mi in 1 s is 36 mph
						// and kept, while 0.05 mi in 1 s is 180 mph and rejected. A rejection also
						// clears prevTime and prevPosition, so the next fix primes them again.
						if (((travelDistance.Value) / (deltaTime.TotalHours)) > 100.0)
						{

							Double speed = ((travelDistance.Value) / (deltaTime.TotalHours));

							Logging.LogErrors.LogWarning("Impractical Position Found - Speed="
																			+ speed
																			+ "\r\nPrev Position: "
																			+ prevPosition
																			+ " "
																			+ prevPosition.Longitude.DecimalDegrees
																			+ " "
																			+ prevPosition.Latitude.DecimalDegrees
																			+ "\r\nPrev Time: "
																			+ prevTime.ToString("HH:mm:ss.ff", CultureInfo.InvariantCulture)
																			+ "\r\nCurr Position: "
																			+ e.Position
																			+ " "
																			+ e.Position.Longitude.DecimalDegrees
																			+ " "
																			+ e.Position.Latitude.DecimalDegrees
																			+ "\r\nCurr Time: "
																			+ eTime.ToString("HH:mm:ss.ff", CultureInfo.InvariantCulture)
																			+ "\r\nDist Between(ft): "
																			+ (e.Position.DistanceTo(prevPosition, true).ToFeet()).Value
																			+ "\r\nTime Between: "
																			+ (new DateTime((long)deltaTime.TotalMilliseconds * 10000).ToString("mm:ss.ff", CultureInfo.InvariantCulture))
								);
							prevPosition = null;
							prevTime = DateTime.MinValue;
							return;
						}
					}
					// save the new valid position as prevPosition for subsequent comparisons.
					prevTime = eTime;
					prevPosition = e.Position;
				}
			}
			// A pending course start runs before this fix is applied. The Start waypoint and
			// startTime therefore use the previous fix, and this fix is the first one measured in
			// Learning.
			StartCourseIfNeeded();
			try
			{
				// Time is set before position because the position setter uses currentTime for
				// stored positions and finish interpolation.
				CurrentTime = eTime;
				CurrentPosition = e.Position;
			}
			catch (SqlCeException sqlex)
			{
				OnStatusChangedEvent(sqlex.ToString());
				Logging.LogErrors.Log(sqlex);
				OnSpeechChangedEvent("ProgramCrashed");
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				OnStatusChangedEvent(ex.Message);
				Logging.LogErrors.Log(ex);
				OnSpeechChangedEvent("ProgramCrashed");
			}

			// A finish requested while processing this fix, in Learning, is carried out only after
			// the fix has been fully applied.
			FinishCourseIfNeeded();
		}


		public Distance DetourDistance
		{
			get { return detourDistance; }
			set { detourDistance = value; }
		}

		public bool RaceCompleted
		{
			get { return raceCompleted; }
		}

		public int CheckPointHits
		{
			get { return checkPointHits; }
		}

		public int CheckPointMisses
		{
			get { return checkPointMisses; }
		}

		public bool EnableGpsMenus
		{
			get
			{
				// While simulating, the GPS menus count as enabled whether or not a device was
				// detected.
				return Globals.IsSimulating || enableGpsMenus;
			}
			set
			{
				enableGpsMenus = value;
			}
		}

		public static RunState CurrentRunState
		{
			get
			{
				// The instance is created on first access.
				if (runState == null)
					runState = new RunState();
				return runState;
			}
		}

		public CourseCategory CourseCategory
		{
			get
			{
				// The category of a course being learned takes priority over that of a loaded
				// race. Null is returned when neither exists, and the unit and speed helpers then
				// receive null.
				if (learnCourse != null)
					return learnCourse.CourseCategory;
				
				if (learnRace != null)
					return learnRace.Course.CourseCategory;

				return null;
			}

		}

		public string CurrentSpeechProfile
		{
			get
			{
				// When learning a course, its category wins. ContinueCourse sets TargetRace, but a
				// course is present, so the plain category name is returned. A race with a target
				// gets the "Race " prefix, matching the tracker prefix used by StartRace.
				if (learnCourse != null)
					return learnCourse.CourseCategory.Name;

				if (learnRace != null && TargetRace != null)
					return "Race " + learnRace.Course.CourseCategory.Name;

				if (learnRace != null)
					return learnRace.Course.CourseCategory.Name;

				return null;
			}
		}
		public void EnableHeartbeatTimer()
		{
			timerHeartbeat.Enabled = true;
		}

		public void DisableHeartbeatTimer()
		{
			timerHeartbeat.Enabled = false;
		}

		public void SetReadyToRace()
		{
			readyToRace = true;
		}

		/// <summary>
		/// Restarts each tracker's schedule from theStartTime under the same names CreateTrackers
		/// used, and re-reads the distance-to-start settings, which may have changed since the
		/// trackers were created.
		/// </summary>
		public void ResetTrackers(DateTime theStartTime)
		{

			altitudeGainTracker.Reset(trackerPrefix + "AltGain", theStartTime);
			avgPaceTracker.Reset(trackerPrefix + "AvgPace", theStartTime);
			checkPointTracker.Reset(trackerPrefix + "CheckPoint", theStartTime);
			distanceTracker.Reset(trackerPrefix + "Distance", theStartTime);
			paceTracker.Reset(trackerPrefix + "Pace", theStartTime);
			timeTracker.Reset(trackerPrefix + "Time", theStartTime);

			Distance startEvery = Globals.Settings.GetDistance("StartEvery", Distance.FromStatuteMiles(0.1));
			Distance startFor = Globals.Settings.GetDistance("StartFor", Distance.FromStatuteMiles(2));
			String startMode = Globals.Settings.GetString("StartMode");
			dstToStartTracker.Reset(startMode, startEvery, startFor);
		}


		public bool FinishCourseNow
		{
			get
			{
				lock (finishCourseNowLock)
				{ return finishCourseNow; }
			}
			set
			{
				lock (finishCourseNowLock)
				{ finishCourseNow = value; }
			}
		}


		public void AbortCourse()
		{
			// The countdown is stopped first so it cannot start the course after the abort. The
			// partial course is then deleted from the database.
			timerDelayedStart.Enabled = false;
			Globals.StopGps();
			lock (this)
			{
				// The CurrentState setter does not check moves into Aborted.
				CurrentState = State.Aborted;
				if (LearnCourse != null)
					DataLayer.DeleteCourse(LearnCourse);
			}
		}

		public void AbortRace()
		{
			Globals.StopGps();
			lock(this)
			{
				CurrentState = State.Aborted;
				// A race is deleted only if it has an id.
				if (LearnRace != null && LearnRace.RaceId != null)
					DataLayer.DeleteRace(LearnRace);
			}
		}

		public TimeSpan DelayedRaceStart
		{
			get
			{
				lock(this)
				{
					return delayedStart;
				}
			}

			// Arms the countdown and marks it as a race start. Because delayedStart is no longer
			// MinValue, gate-based start detection stays off.
			set
			{
				lock(this)
				{
					timerDelayedStart.Enabled = true;
					delayedStart = value;
					delayStartTracker = new TimeIntervalTracker(value);
					delayedRaceStart = true;
				}
			}
		}

		/// <summary>
		/// Like DelayedRaceStart, but a finished countdown sets startCourseNow rather than starting
		/// a race.
		/// </summary>
		private TimeSpan DelayedCourseStart
		{
			set
			{
				lock(this)
				{
					delayedStart = value;
					delayStartTracker = new TimeIntervalTracker(value);
					delayedRaceStart = false;
					timerDelayedStart.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Runs every second. It stops itself once the session has finished or been aborted. At
		/// most once per PositionReceivedTimeout it resets the Windows CE idle timer and, if no
		/// position arrived in that period or the session is still in WaitingForData, announces
		/// that it is waiting and sets lostGpsData.
		/// </summary>
		private void TimerHeartbeatTick(object sender, EventArgs e)
		{
			try
			{
				if (state == State.Finished || state == State.Aborted)
				{
					timerHeartbeat.Enabled = false;
					return;
				}
				if (DateTime.Now.Subtract(prevHeartbeatTime) > Globals.PositionReceivedTimeout)
				{
					if (Environment.OSVersion.Platform == PlatformID.WinCE)
						NativeMethods.SystemIdleTimerReset();
					prevHeartbeatTime = DateTime.Now;
					if (DateTime.Now.Subtract(prevPositionTime) > Globals.PositionReceivedTimeout)
					{
						// prevPositionTime is pushed forward, so the "waiting" announcement
						// repeats once per timeout rather than on every tick.
						prevPositionTime = DateTime.Now;
						OnStatusChangedEvent("Waiting for GPS data");
						OnSpeechChangedEvent("WaitingForGpsData");
						lock (lostGpsDataSync)
						{
							lostGpsData = true;
						}
					}
					else if (CurrentState == State.WaitingForData)
					{
						OnStatusChangedEvent("Waiting for GPS data");
						OnSpeechChangedEvent("WaitingForGpsData");
						lock (lostGpsDataSync)
						{
							lostGpsData = true;
						}
					}
				}
			}
			catch (ObjectDisposedException)
			{
				timerHeartbeat.Enabled = false;
			}
		}

		private void TimerDelayedStartTick(object sender, EventArgs e)
		{
			DateTime now = DateTime.Now;
			// Counts down only while in WaitingForStart; in any other state the timer ticks
			// without effect.
			if (delayStartTracker != null&& state == State.WaitingForStart)
			{
				if (delayStartTracker.Update(now))
				{
					elapsedTicks = Environment.TickCount;
					if (delayedRaceStart)
					{
						// Start time is advanced by the wall-clock time since the last fix. For
						// example, if the fix arrived 0.6 s before the beep, the race starts 0.6 s
						// after that fix's GPS time.
						currentTime += DateTime.Now.Subtract(clockTimeOfLastPosition);
						startTime = currentTime;
						OnStartRaceEvent(LearnRace);
						CurrentState = State.Racing;
						// The last known altitude seeds the gain tracker, so gain counts from the
						// start point.
						if (prevAltitude != Altitude.UnknownAltitude)
							altitudeGainedLostTracker.Update(prevAltitude);
						// Assigning the position to itself re-runs the setter now that the state
						// is Racing, so the current fix is processed as the first racing position.
						CurrentPosition = CurrentPosition;
						ResetTrackers(startTime);
					}
					else
					{
						// A course start is left for the next fix, through StartCourseIfNeeded.
						startCourseNow = true;
					}
					timerDelayedStart.Enabled = false;
					TextToSpeech.Say("StartBeep");
				}
				else
				{
					// Whole seconds from 10 down to 4 are spoken, as is any value whose integer
					// part is a multiple of 10. From 1 to 4 s the Start54321 clip plays instead.
					// For example, 20.4 s and 7.8 s are spoken; 25.3 s and 2.5 s are not, and at
					// 2.5 s the clip plays. The spoken value is 0.5 s less than the time
					// remaining.
					TimeSpan timeToGo = delayStartTracker.TimeToGo(now);
					if( (timeToGo.TotalSeconds < 11.0 && timeToGo.TotalSeconds >= 4.0)
						|| (int)timeToGo.TotalSeconds % 10 == 0 )
					{
						// Both flags are saved and restored, so countdown speech stays short
						// without changing the user's settings.
						bool vSave = Globals.Verbose;
						bool resSave = Globals.HighResolution;
						Globals.HighResolution = false;
						Globals.Verbose = false;
						TextToSpeech.Say(timeToGo.Subtract(TimeSpan.FromSeconds(0.5)));
						Globals.Verbose = vSave;
						Globals.HighResolution = resSave;
					}
					else if( timeToGo.TotalSeconds >= 1.0 && timeToGo.TotalSeconds < 4.0)
						TextToSpeech.Say("Start54321");
					OnTimeToStartChangedEvent(timeToGo);
				}
			}
		}

		public void Start()
		{
			// Begins Learning from the current fix. It needs state WaitingForStart (the state
			// setter throws otherwise) and a known position and bearing, because both getters
			// throw when unset.
			startTime = currentTime;
			ResetTrackers(startTime);

			CurrentState = State.Learning;
			// Re-running the setter in Learning stores the starting position in the race log.
			CurrentPosition = CurrentPosition;

			if (prevAltitude != Altitude.UnknownAltitude)
				altitudeGainedLostTracker.Update(prevAltitude);

			// For laps above 0, a finish gate is placed at the start, facing the current
			// direction, so a loop course finishes after that many laps. With 0 laps, finishIP
			// stays as the default gate from Reset.
			if (learnCourse.Laps > 0)
			{
				finishIP = new IntervalPoint(CurrentPosition, CurrentDirection, learnCourse.Laps, waypointTracker);
				finishIP.LapsToGoEvent += finishIP_LapsToGoEvent;
			}
		}

		public Race TargetRace
		{
			get
			{
				return learnRace == null ? null : learnRace.TargetRace;
			}
		}
		public Race LearnRace
		{
			get
			{
				return learnRace;
			}
			set
			{
				learnRace = value;
			}
		}

		public static void WriteSettings()
		{
			// Lock on the settings object; a failed write is logged and not thrown.
			lock(Globals.Settings)
			{
				try
				{
					Globals.Settings.Write();
				}
				catch (Exception e)
				{
					Logging.LogErrors.Log(e);
				}
			}
		}

		public void ReadSettings()
		{
			lock(Globals.Settings)
			{
				Globals.Settings.Read();
			}
			// Raw GPS recording follows the Logging setting after each read, and the UI is told
			// the log path, or an empty string when logging is off.
			if (Globals.Logging)
			{
				Globals.Gps.StartRecording(Logging.LogStream());
				OnLoggingPathChangedEvent(Logging.LogStreamPath());
			}
			else
			{
				Logging.CloseLogStream();
				Globals.Gps.StopRecording();
				OnLoggingPathChangedEvent("");
			}
		}

		public Race StartRace(Race targetRace)
		{
			// A null target returns null without resetting the session.
			if (targetRace == null)
				return null;

			lock (this)
			{
				// stops simulation left from map creation.
				Globals.CurrentRunState.Reset();

				// The session runs a new Race built from the target. Its gates come from the
				// stored course's start and finish positions and azimuths, and the finish gate
				// counts the course's laps.
				learnRace = new Race(targetRace);

				CreateTrackers("Race " + learnRace.Course.CourseCategoryName);

				startIP = new IntervalPoint(learnRace.Course.StartPosition, learnRace.Course.StartAzimuth);
				finishIP = new IntervalPoint(learnRace.Course.FinishPosition, learnRace.Course.FinishAzimuth,
				                             learnRace.Course.Laps, waypointTracker);
				finishIP.LapsToGoEvent += finishIP_LapsToGoEvent;
				// The first checkpoint search is centred on the target's start time.
				lastTimeStampFound = targetRace.StartTime;
				lastCheckpointDistance = Distance.FromMeters(0);
			}
			return learnRace;
		}

		/// <summary>
		/// Runs a stored course with no race to compare against. TargetRace stays null, so
		/// positions are not stored and checkpoints are not computed. The finish gate expects 1
		/// lap.
		/// </summary>
		public void StartTrain(Course c)
		{
			lock (this)
			{
				// stops simulation left from map creation.
				Globals.CurrentRunState.Reset();

				learnRace = new Race(c);
				learnRace.TargetRace = null;
				learnRace.TargetRaceId = Guid.Empty;
				learnRace.Login = RootClass.Root.CurrentUser.Login;

				CreateTrackers(learnRace.Course.CourseCategoryName);

				startIP = new IntervalPoint(learnRace.Course.StartPosition, learnRace.Course.StartAzimuth);
				finishIP = new IntervalPoint(learnRace.Course.FinishPosition, learnRace.Course.FinishAzimuth, 1, waypointTracker);
				finishIP.LapsToGoEvent += finishIP_LapsToGoEvent;
			}
		}


		public void StartCourse(string name, string comment, CourseCategory cc, int laps, DateTime st)
		{
			// Starts with no delay, which sets startCourseNow. It then overrides the current time
			// with st and applies the pending start at once instead of waiting for a fix.
			StartCourse(name, comment, cc, laps, TimeSpan.FromSeconds(0));

			Globals.CurrentRunState.CurrentTime = st;
			Globals.CurrentRunState.StartCourseIfNeeded();
		}
		public void StartCourse(String name, String comment, CourseCategory cc, int laps)
		{
			StartCourse(name, comment, cc, laps, TimeSpan.FromSeconds(0));
		}

		/// <summary>
		/// Builds the unsaved course. A positive delay arms the countdown. Otherwise the start is
		/// left for the next fix, and currentTime is advanced by the wall-clock time since the last
		/// fix so the start is not stamped with an older fix time.
		/// </summary>
		public void StartCourse(String name, String comment, CourseCategory cc, int laps, TimeSpan delay)
		{
			learnCourse = new Course();
			learnCourse.Name = name;
			learnCourse.Comments = comment;
			if (cc != null) learnCourse.CourseCategoryKey = cc.Key;
			learnCourse.Laps = laps;
			if (delay.TotalSeconds > 0)
			{
				Globals.CurrentRunState.DelayedCourseStart = delay;
			}
			else
			{
				startCourseNow = true;
				currentTime += DateTime.Now.Subtract(clockTimeOfLastPosition);
			}
		}

		private void ContinueCourse()
		{
			// Stores the Start waypoint at the current fix and distance before anything else
			// changes.
			DataLayer.InsertWaypoint(new Waypoint(learnCourse.CourseId, CurrentTime, CurrentPosition, 
				CurrentAltitude, CurrentDirection, ElapsedDistance, WaypointType.Start));

			CreateTrackers(learnCourse.CourseCategoryName);

			// The recording runs as a race that targets itself. TargetRace is therefore non-null
			// while learning, and positions are stored through the same race object.
			learnRace = new Race(learnCourse);
			learnRace.TargetRaceId = learnRace.RaceId;
			learnRace.TargetRace = learnRace;
			learnCourse.ElapsedDistance = new Distance(0.0, DistanceUnit.Kilometers);

			OnStartCourseEvent(learnCourse);
		}

		public void RaiseFinishEvent()
		{
			if(learnCourse != null)
				OnFinishCourseEvent(learnCourse);
			OnFinishRaceEvent(learnRace);
		}

		/// <summary>
		/// Ends the session once and persists it: course totals, the Finish waypoint, waypoint
		/// validation and the course row if learning, then race totals and the race row. It then
		/// speaks the summary, raises finish events, publishes Finished and stops the GPS.
		/// </summary>
		public void FinishCourse()    //  stop command received basicaly
		{
			if (state == State.Finished)       // seems to get called multiple times sometimes
				return;
			if (state == State.Aborted)       
				return;

			// The field is set directly so any nested call returns at the guard above. The
			// CurrentState assignment near the end publishes the change.
			state = State.Finished;
			OnElapsedTimeEvent(ElapsedTime);
			// processing for new course results
			if (learnCourse != null)
			{
				learnCourse.ElapsedDistance = ElapsedDistance;
				learnCourse.AltitudeGain = AltitudeGain.Distance;
				learnCourse.AltitudeLoss = altitudeGainedLostTracker.GainLoss.Loss;
				learnCourse.Login = RootClass.Root.CurrentUser.Login;
				DataLayer.InsertWaypoint(new Waypoint(learnCourse.CourseId, CurrentTime, CurrentPosition, 
					CurrentAltitude, CurrentDirection, ElapsedDistance, WaypointType.Finish));
				learnCourse.WaypointsVerified = DataLayer.Validate(DataLayer.RelevantWaypoints(learnCourse.CourseId));
				DataLayer.InsertCourse(learnCourse);
			}
			// naming conflation here
			learnRace.ElapsedDistance = ElapsedDistance;
			learnRace.AltitudeGain = AltitudeGain.Distance;
			learnRace.AltitudeLoss = altitudeGainedLostTracker.GainLoss.Loss;
			learnRace.StartTime = startTime;
			learnRace.FinishTime = finishTime;
			learnRace.Login = RootClass.Root.CurrentUser.Login;
			// A finish time that was never set, or that is earlier than the start, is clamped to
			// the start, giving zero elapsed time.
			if (learnRace.FinishTime < learnRace.StartTime)
				learnRace.FinishTime = learnRace.StartTime;
			learnRace.Course.Races.Add(learnRace);
			DataLayer.InsertRace(learnRace);
			SaySummary();
			RaiseFinishEvent();
			CurrentState = State.Finished;
			Globals.StopGps();
			raceCompleted = true;
		}

		/// <summary>
		/// Reads the Every, For and Mode settings named after the waypoint type. When the mode is
		/// not Off, or for Finish waypoints, it returns the waypoint plus warning copies placed
		/// interval, 2×interval and so on before it, up to length plus 1 m. For example, with 100 m
		/// steps for 300 m and a waypoint at 1000 m, copies sit at 900, 800 and 700 m. Copies that
		/// would lie at or before the course start are skipped.
		/// </summary>
		private List<Waypoint> GenerateWaypoints(Waypoint wp)
		{
			List<Waypoint> waypoints = new List<Waypoint>();
			Distance interval = Globals.Settings.GetDistance(wp.WaypointType + "Every", Distance.FromMeters(0));
			Distance length = Globals.Settings.GetDistance(wp.WaypointType + "For", Distance.FromMeters(0));
			String mode = Globals.Settings.GetString(wp.WaypointType + "Mode", "Off");

			if (mode != "Off" || wp.WaypointType == WaypointType.Finish)
			{
				waypoints.Add(wp);
				if (interval.IsGreaterThan(Distance.FromMeters(0)))
				{
					for (Distance d = interval; d.IsLessThanOrEqualTo(length.Add(Distance.FromMeters(1))); d = d.Add(interval))
					{
						Distance ed = wp.ElapsedDistance;
						ed = ed.Subtract(d);

						// only generate waypoints that lie after the start of the course
						if (ed.IsGreaterThan(Distance.FromKilometers(0)))
							waypoints.Add(new Waypoint(learnRace.Course.CourseId, DateTime.MinValue, Position.Empty, Altitude.FromKilometers(Altitude.UnknownAltitude.ToKilometers().Value), Azimuth.Empty, (wp.ElapsedDistance.Subtract(d)).ToUnitType(d.Units), d, wp.WaypointType));
					}
				}
			}
			return waypoints;
		}

		/// <summary>
		/// Orders waypoints by elapsed distance, from start to finish.
		/// </summary>
		private int Compare(Waypoint wp1, Waypoint wp2)
		{
			return wp1.ElapsedDistance.CompareTo(wp2.ElapsedDistance);
		}

		/// <summary>
		/// Keeps the last warning distance seen for one waypoint type. After sorting, warnings for
		/// a single waypoint shrink toward 0. A larger value means another waypoint's warnings
		/// overlap, and that one is dropped. Reaching the waypoint itself (0) resets the tracker to
		/// Maximum.
		/// </summary>
		private bool Pruned(Waypoint last, Waypoint curr)
		{
			if (curr.WaypointType == last.WaypointType)
			{
				if (curr.DistanceToWaypoint.IsGreaterThan(last.DistanceToWaypoint)) return true;
				if (curr.DistanceToWaypoint.ToMeters().Value == 0) last.DistanceToWaypoint = Distance.Maximum; else
				last.DistanceToWaypoint = curr.DistanceToWaypoint;
			}
			return false;
		}

		/// <summary>
		/// All turn types share one tracker. A tracker of type Start means no turn series is
		/// active, and the first turn adopts its type. While a series is active, a different turn
		/// type is dropped; when the turn itself (0) is reached, the tracker goes back to Start.
		/// </summary>
		private bool TurnPruned(Waypoint last, Waypoint curr)
		{
			if (last.WaypointType == WaypointType.Start)
			{
				last.WaypointType = curr.WaypointType;
				return false;
			}
			if (curr.WaypointType == last.WaypointType)
			{
				if (curr.DistanceToWaypoint.IsGreaterThan(last.DistanceToWaypoint)) return true;
				if (curr.DistanceToWaypoint.ToMeters().Value == 0)
				{
					last.DistanceToWaypoint = Distance.Maximum;
					last.WaypointType = WaypointType.Start;
				}
				else last.DistanceToWaypoint = curr.DistanceToWaypoint;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Walks the sorted list. Between an actual interval start (StartInterval at distance 0)
		/// and the matching FinishInterval at distance 0, further StartInterval entries are skipped
		/// so intervals never overlap. For example, a summit at 1000 m and one at 1150 m, each with
		/// 100/200/300 m warnings, keep all of the first summit's entries, but the second loses its
		/// 300 m and 200 m warnings.
		/// </summary>
		private List<Waypoint> PruneWaypoints(List<Waypoint> waypoints)
		{
			List<Waypoint> prunedWaypoints = new List<Waypoint>();
			Waypoint lastStartInterval = new Waypoint(Distance.Maximum, WaypointType.StartInterval);
			Waypoint lastSummit = new Waypoint(Distance.Maximum, WaypointType.Summit);
			Waypoint lastFeedZone = new Waypoint(Distance.Maximum, WaypointType.FeedZone);
			Waypoint lastTurn = new Waypoint(Distance.Maximum, WaypointType.Start);
			bool checkingForOverlappingIntervals = false;
			foreach (Waypoint currWaypoint in waypoints)
			{
				if (checkingForOverlappingIntervals && currWaypoint.WaypointType == WaypointType.StartInterval)
				{
					// skip this wp
				}
				else
				{
					if (currWaypoint.WaypointType == WaypointType.FinishInterval && currWaypoint.DistanceToWaypoint.Equals(Distance.FromMeters(0)))
						checkingForOverlappingIntervals = false;

					if (Pruned(lastStartInterval, currWaypoint)) continue;
					if (Pruned(lastSummit, currWaypoint)) continue;
					if (Pruned(lastFeedZone, currWaypoint)) continue;
					if (currWaypoint.IsTurn && TurnPruned(lastTurn, currWaypoint)) continue;
					prunedWaypoints.Add(currWaypoint);

					if (currWaypoint.WaypointType == WaypointType.StartInterval && currWaypoint.DistanceToWaypoint.Equals(Distance.FromMeters(0)))
						checkingForOverlappingIntervals = true;
				}
			}
			return prunedWaypoints;
		}

		private Collection<Waypoint> GenerateWaypoints()
		{
			// Returns null, and so caches nothing, when there is no race, course or course
			// waypoint list. The expanded list is sorted and pruned, then passed to
			// DataLayer.CreateWaypointFromFinish before it is returned.
			if (learnRace == null || learnRace.Course == null)
				return null;
			Collection<Waypoint> waypoints = learnRace.Course.Waypoints;
			List<Waypoint> generatedWaypoints = new List<Waypoint>();
			if (waypoints == null)
				return null;
			foreach (Waypoint curr in waypoints)
			{
				generatedWaypoints.AddRange(GenerateWaypoints(curr));
			}

			generatedWaypoints.Sort(Compare);
			Collection<Waypoint> newWaypoints = new Collection<Waypoint>(PruneWaypoints(generatedWaypoints));

			DataLayer.CreateWaypointFromFinish(newWaypoints);
			return newWaypoints;
		}

		public void RegenerateWaypoints()
		{
			lock(generatedWaypointsSync)
			{
				generatedWaypoints = GenerateWaypoints();
			}
		}

		public Collection<Waypoint> GeneratedWaypoints
		{
			get
			{
				lock(generatedWaypointsSync)
				{
					// A null result is not cached, so generation is tried again on the next read.
					if (generatedWaypoints == null)
						generatedWaypoints = GenerateWaypoints();
					return generatedWaypoints;
				}
			}
		}

		private void InsertPosition(Position p, DateTime dt, Race r)
		{
 			// A fix 3 ft from the last stored one is skipped, and prevInsertedPosition stays put.
 			// Small moves therefore add up until they pass 5 ft from the last stored point.
 			if (prevInsertedPosition == null || prevInsertedPosition.DistanceTo(p, true) > TIME_DIFF_DIST_THRESHOLD)
			{
				DataLayer.InsertPosition(p, dt, r);
				prevInsertedPosition = p;
			}
		}

		private Altitude AltitudeGain
		{
			get
			{
				// Created on first use in feet or metres, following the course category at that
				// moment.
				if (altitudeGain == null)
					altitudeGain = new Altitude(new Distance(0.0, Globals.EnglishUnits(CourseCategory) ? DistanceUnit.Feet : DistanceUnit.Meters));
				return altitudeGain;
			}

			set
			{
				altitudeGain = value;
			}

		}

		private TimeSpan ElapsedTime
		{
			get
			{

				// Zero until both ends are known. While a session runs, the CurrentTime setter
				// moves finishTime to each fix, so this is the running elapsed time.
				if (finishTime == DateTime.MinValue || startTime == DateTime.MinValue)
				{
					return new TimeSpan(0, 0, 0);
				}
				else
				{
					return finishTime.Subtract(startTime);
				}
			}
		}

		private DateTime CurrentTime
		{
			get
			{
				return currentTime;
			}

			set
			{
				// Time and its wall-clock arrival are recorded together under the instance lock.
				lock(this)
				{
					currentTime = value;
					clockTimeOfLastPosition = DateTime.Now;
				}

				if (state == State.Learning || state == State.Racing)
				{
					finishTime = value;
					OnElapsedTimeEvent(ElapsedTime);
					// MinCourseFoundEvent fires when a session passes both 15 s and 50 m.
					if (ElapsedTime.Ticks > minCourseTime.Ticks && ElapsedDistance.IsGreaterThan(MinCourseDistance))
					{
						minCourseTime = TimeSpan.MaxValue;
						OnMinCourseFoundEvent();
					}
				}
			}
		}

		private Speed AvgSpeed
		{
			get
			{
				// Distance in km or miles divided by hours. For example, 5 km in 0.5 h gives 10
				// km/h. With no elapsed time, 0 km/h is returned.
				if (ElapsedTime.TotalHours == 0)
					return new Speed(0.0, SpeedUnit.KilometersPerHour);
				else if (ElapsedDistance.Units == DistanceUnit.Kilometers)
					return new Speed(ElapsedDistance.Value / ElapsedTime.TotalHours,
						SpeedUnit.KilometersPerHour);
				else return new Speed(ElapsedDistance.Value / ElapsedTime.TotalHours,
					SpeedUnit.StatuteMilesPerHour);
			}
		}

		private Pace AvgPace
		{
			get
			{
				return new Pace(AvgSpeed);
			}
		}

		private Distance ElapsedDistance
		{
			get
			{
				// Reported in miles for English-unit categories and in kilometres otherwise.
				if (Globals.EnglishUnits(CourseCategory))
					return elapsedDistance.ToStatuteMiles();
				else
					return elapsedDistance.ToKilometers();
			}
		}

		///////////////////////////////////////// START GPS_LEARNING_MODE
		public void StartIntervalDefinition()
		{
			// Marks the current point of the course being learned as an interval start;
			// FinishIntervalDefinition later stores the matching FinishInterval. learnCourse must
			// be set.
			DataLayer.InsertWaypoint(new Waypoint(learnCourse.CourseId, CurrentTime, CurrentPosition, CurrentAltitude, 
				CurrentDirection, ElapsedDistance, WaypointType.StartInterval));
		}

		public void StartIntervalDefinition(Distance d)
		{
			DataLayer.InsertWaypoint(new Waypoint(learnCourse.CourseId, CurrentTime, CurrentPosition, CurrentAltitude,
				CurrentDirection, ElapsedDistance, WaypointType.StartInterval));
			// The tracker fires after d more distance, and the Learning branch of the position
			// setter then raises IntervalDefinitionCompleteEvent.
			definingIntervalTracker = new DistanceTracker(d, true);
		}

		public void FinishIntervalDefinition()
		{
			DataLayer.InsertWaypoint(new Waypoint(learnCourse.CourseId, CurrentTime, CurrentPosition, CurrentAltitude, 
				CurrentDirection, ElapsedDistance, WaypointType.FinishInterval));
			TextToSpeech.Say("StartBeep");
		}

		public void StartInterval(Distance ed, TimeSpan et)
		{
			lock(intervalSync)
			{
				// Reading Checkpoint does a lookup and moves the checkpoint anchors. If that
				// lookup misses, the last accepted checkpoint is used as the offset instead.
				intervalOffset = Checkpoint;
				interval = new Split(ed, et);
				if (intervalOffset == TimeSpan.MinValue)
					intervalOffset = prevCheckpoint;
			}
		}

		public void FinishInterval(Distance ed, TimeSpan et)
		{
			lock(intervalSync)
			{
				// Throws if no interval is open.
				if (interval == null)
					throw new InvalidOperationException("Finish Interval Found Before Start Interval");
				// The open interval becomes the difference from its start. For example, starting
				// at 1.0 km and finishing at 1.4 km gives 400 m, expressed in metres up to 5000 ft
				// and in miles above that.
				interval = new Split(ed.Subtract(interval.Distance), et.Subtract(interval.TimeSpan));
				if (interval.Distance.IsGreaterThan(Distance.FromFeet(5000)))
					interval.Distance = interval.Distance.ToStatuteMiles();
				else interval.Distance = interval.Distance.ToMeters();
				// intervalOffset is still set at this point, so the checkpoint is measured from
				// the interval start. A miss passes TimeSpan.MinValue to the speech call.
				TimeSpan checkPoint = Checkpoint;
				if (checkPoint != TimeSpan.MinValue)
					OnCheckpointChangedEvent(checkPoint);
				TextToSpeech.Say(interval.TimeSpan, interval.Distance, checkPoint);
				interval = null;
				intervalOffset = TimeSpan.FromSeconds(0);
			}
		}


		///////////////////////////
		private TimeSpan Checkpoint
		{
			get
			{
				// Compares the runner's elapsed time with the time the target race took to reach
				// the same place. It only works while Racing or Finished against a completed
				// target. Every read searches the stored race and updates the hit and miss counts,
				// and a hit also moves the anchors, so reading it twice is not free.
				int startTicks = Environment.TickCount;
				if ((state == State.Racing || state == State.Finished) && TargetRace != null && TargetRace.FinishTime != DateTime.MinValue)
				{
					TimeSpan elapsedSinceLastCheckpoint = ElapsedTime.Subtract(lastElapsedTime);
					// The first window is the expected target time, ±25% of the time since the
					// last hit, rounded up. For example, 40 s since the last hit gives ±10 s, a
					// window from 30 to 50 s after the last matched timestamp.
					double tw = Math.Ceiling(elapsedSinceLastCheckpoint.TotalSeconds * 0.25);
					DateTime startTime = lastTimeStampFound.AddSeconds(-tw).AddSeconds(elapsedSinceLastCheckpoint.TotalSeconds);
					DateTime stopTime = lastTimeStampFound.AddSeconds(tw).AddSeconds(elapsedSinceLastCheckpoint.TotalSeconds);
					DateTime timeStamp = DataLayer.Find(
						TargetRace, currentPosition.Latitude.DecimalDegrees, 
						currentPosition.Longitude.DecimalDegrees, ref startTime, stopTime, stopTime, Distance.FromMeters(0));
					if (timeStamp == DateTime.MinValue)
					{
						// On a miss, the window widens to ±100%, is searched up to the target's
						// finish, and the distance allowance becomes the distance since the last
						// hit, but at least 100 m.
						tw = Math.Ceiling(elapsedSinceLastCheckpoint.TotalSeconds);
						startTime = lastTimeStampFound.AddSeconds(-tw).AddSeconds(elapsedSinceLastCheckpoint.TotalSeconds);
						stopTime = lastTimeStampFound.AddSeconds(tw).AddSeconds(elapsedSinceLastCheckpoint.TotalSeconds);
						Distance timeWindowDist = ElapsedDistance.Subtract(lastCheckpointDistance);
						if (timeWindowDist.IsLessThan(Distance.FromMeters(100)))
							timeWindowDist = Distance.FromMeters(100);

						timeStamp = DataLayer.Find(TargetRace, currentPosition.Latitude.DecimalDegrees, 
							currentPosition.Longitude.DecimalDegrees, ref startTime, stopTime, TargetRace.FinishTime, timeWindowDist);
						if (timeStamp == DateTime.MinValue)
						{
							if (timeStamp == DateTime.MinValue)
							{
								TimeSpan finderTime = TimeSpan.FromMilliseconds(Environment.TickCount - startTicks);
								elapsedFindTime = elapsedFindTime.Add(finderTime);
								Logging.LogErrors.LogWarning("Find failed after "
									+ finderTime.ToString()
									+ "\r\nLatitude: "
									+ currentPosition.Latitude.DecimalDegrees
									+ "\r\nLongitude: "
									+ currentPosition.Longitude.DecimalDegrees
									+ "\r\nLast Time: "
									+ lastTimeStampFound.ToString()
									+ "\r\nStart Window: "
									+ startTime.ToString()
									+ "\r\nStop Window: "
									+ stopTime.ToString()
									+ "\r\nTotal Find Time: "
									+ elapsedFindTime.ToString()
									+ "\r\n"
									);
								checkPointMisses++;
								Logging.LogErrors.LogWarning("Checkpoint Hits:"
								                             + checkPointHits + " Misses:" + checkPointMisses);
								return TimeSpan.MinValue;
							}
						}
					}
					elapsedFindTime = elapsedFindTime.Add(TimeSpan.FromMilliseconds(Environment.TickCount - startTicks));
					TimeSpan goalTimeSoFar = timeStamp.Subtract(TargetRace.StartTime);
					if (LearnRace.GoalTime != TimeSpan.MinValue)
						goalTimeSoFar = new TimeSpan((long)(goalTimeSoFar.Ticks * ((double)LearnRace.GoalTime.Ticks / (double)TargetRace.ElapsedTime.Ticks)));
					// A positive value means the runner reached this point later than the target
					// or goal pace.
					TimeSpan cp = ElapsedTime.Subtract(goalTimeSoFar);

					// A checkpoint that moved by more than twice the time since the last hit,
					// scaled by the same ratio (1 with no goal time), counts as a miss and the
					// anchors stay. Example: with a ratio of 1 and 40 s since the last hit, a
					// change over 80 s is rejected.
					if (Math.Abs(prevCheckpoint.Subtract(cp).Ticks) > 2 * elapsedSinceLastCheckpoint.Ticks * (LearnRace.GoalTime != TimeSpan.MinValue ? (double)LearnRace.GoalTime.Ticks / (double)TargetRace.ElapsedTime.Ticks : 1))
					{
						Logging.LogErrors.LogWarning("Improbable checkpoint found\r\nLatitude: "
																		+ currentPosition.Latitude.DecimalDegrees
																		+ "\r\nLongitude: "
																		+ currentPosition.Longitude.DecimalDegrees
																		+ "\r\nLast Time: "
																		+ lastTimeStampFound.ToString()
																		+ "\r\nStart Window: "
																		+ startTime.ToString()
																		+ "\r\nStop Window: "
																		+ stopTime.ToString()
																		+ "\r\nPrev Checkpoint: "
																		+ prevCheckpoint.ToString()
																		+ "\r\nCurr Checkpoint: "
																		+ cp.ToString()
																		+ "\r\nElapsed Time Since Last Checkpoint: "
																		+ elapsedSinceLastCheckpoint.ToString()
																		+ "\r\n"
							);
						checkPointMisses++;
						return TimeSpan.MinValue;
					}
					else
					{
						// Only an accepted checkpoint moves the anchors that centre the next
						// search.
						lastTimeStampFound = timeStamp;
						lastElapsedTime = ElapsedTime;
						lastCheckpointDistance = ElapsedDistance;
						prevCheckpoint = cp;
						checkPointHits++;
						return cp.Subtract(intervalOffset);
					}
				}
				else
					return TimeSpan.MinValue;

			}
		}
		////////////////////////// END GPS_LEARNING_MODE

		private Speed CurrentSpeed
		{
			get { return speed; }
			set { speed = value; }
		}

		private Azimuth CurrentDirection
		{
			get
			{
				// Start and finish detection and waypoint creation all read this, so they need a
				// bearing first.
				if (!directionSet)
					throw new GpsTrainerException("Direction not set");
				return direction;
			}
			set
			{
				directionSet = true;
				direction = value;
			}
		}

		/// <summary>
		/// Walks the buffered positions backward from the newest and adds up step distances until
		/// the total reaches td. The point exactly td back along the track is interpolated and
		/// inserted in front, and older entries are removed. For example, with points 20, 45 and 70
		/// m back and td 50 m, the point lies 5 m past the 45 m point; if those fixes were 5 s
		/// apart, its time is 1 s earlier. If the total never reaches td, nothing changes.
		/// </summary>
		private void PruneStandingStartPositions(Distance td)
		{
			Distance totalDist = new Distance();
			int pruneTarget = 0;
			Position prevPosition = standingStartPositions[standingStartPositions.Count - 1].Position; // last.Pos
			DateTime prevTime = standingStartPositions[standingStartPositions.Count - 1].PositionTimeStamp; // last.Time
			Position newPosition = Position.Empty;
			DateTime newTime = DateTime.MinValue;

			for (int i = standingStartPositions.Count - 2; i >= 0; --i) // i = prev
			{
				Position currPosition = standingStartPositions[i].Position; // prev.Pos
				DateTime currTime = standingStartPositions[i].PositionTimeStamp; // prev.Time
				Distance stepDistance = prevPosition.DistanceTo(currPosition, true);  // last.Pos - prev.Pos
				totalDist = totalDist.Add(stepDistance);
				// A zero-length step with differing timestamps ends the walk; entries before it
				// are dropped and no point is interpolated.
				if (stepDistance == Distance.Empty && prevTime.Subtract(currTime) != TimeSpan.FromSeconds(0))
				{ pruneTarget = i + 1; break; } // skip over positions with a bogus timestamp
				if (totalDist.IsGreaterThanOrEqualTo(td))
				{ // last.Pos - prev.Pos
					pruneTarget = i + 1;
					newPosition = prevPosition.TranslateTo(prevPosition.BearingTo(currPosition),
						stepDistance.Subtract(totalDist.Subtract(td)));
					double proportionOfTime = stepDistance.Subtract(totalDist.Subtract(td)).ToMeters().Value / stepDistance.ToMeters().Value;
					// The ratio is capped at 1 so the interpolated time never goes past the
					// earlier fix.
					if (proportionOfTime > 1)
						proportionOfTime = 1;
					TimeSpan elapsedBetweenPositions = prevTime.Subtract(currTime);
					newTime = prevTime.Subtract(TimeSpan.FromTicks((long)(elapsedBetweenPositions.Ticks * proportionOfTime)));

					prevTime = currTime;
					break;
				}
				else
				{
					prevPosition = standingStartPositions[i].Position;
					prevTime = standingStartPositions[i].PositionTimeStamp;
				}
			}
			// The filter's previous fix becomes the last removed entry, so replayed positions are
			// checked against it.
			if (pruneTarget >= 1)
			{
				this.prevTime = standingStartPositions[pruneTarget - 1].PositionTimeStamp;
				this.prevPosition = standingStartPositions[pruneTarget - 1].Position;
			}
			for (int i = 0; i < pruneTarget; ++i)
			{
				standingStartPositions.RemoveAt(0);
			}

			// Buffered altitudes older than the cut-off are dropped, and the newest of them
			// becomes prevAltitude, the baseline for gain.
			while (true)
			{
				if (standingStartAltitudes.Count == 0) break;
				if (standingStartAltitudes[0].dt < prevTime)
				{
					prevAltitude = standingStartAltitudes[0].d;
					standingStartAltitudes.RemoveAt(0);
				}
				else break;
			}
			if (newPosition != Position.Empty)
			{
				standingStartPositions.Insert(0, new PositionEventArgs(newPosition, newTime));
			}
		}


		// could be handled in standingstartpositions.add
		private Distance StandingStartDist()
		{
			// Total path length of the buffered positions.
			Distance d = Distance.Empty;
			Position prevPosition = Position.Empty;
			foreach (PositionEventArgs reading in standingStartPositions)
			{
				if(prevPosition != Position.Empty)
					d = d.Add(prevPosition.DistanceTo(reading.Position, true));
				prevPosition = reading.Position;
			}
			return d;
		}
		/// <summary>
		/// Speed of each buffered step in mph. Steps whose timestamps do not increase are skipped.
		/// For example, 10 m in 2 s is 5 m/s, about 11.2 mph.
		/// </summary>
		private List<Speed> StandingStartSpeed()
		{
			Position prevPosition = Position.Empty;
			DateTime prevTime = DateTime.MinValue;
			List<Speed> list = new List<Speed>();

			foreach (PositionEventArgs reading in standingStartPositions)
			{
				if (prevPosition != Position.Empty)
				{
					TimeSpan diffTime = reading.PositionTimeStamp.Subtract(prevTime);
					if (diffTime.Ticks > 0)
					{
						Distance d = prevPosition.DistanceTo(reading.Position, true);
						d = d.ToMeters();
						list.Add(Speed.FromMetersPerSecond(d.Value / diffTime.TotalSeconds).ToStatuteMilesPerHour());
					}
				}
				prevPosition = reading.Position;
				prevTime = reading.PositionTimeStamp;
			}
			return list;
		}

		/// <summary>
		/// Step distances in metres under the same skip rule, so entries line up one for one with
		/// StandingStartSeconds.
		/// </summary>
		public List<Distance> StandingStartDistance()
		{
			Position prevPosition = Position.Empty;
			DateTime prevTime = DateTime.MinValue;
			List<Distance> distanceList = new List<Distance>();

			foreach (PositionEventArgs reading in standingStartPositions)
			{
				if (prevPosition != Position.Empty)
				{
					TimeSpan diffTime = reading.PositionTimeStamp.Subtract(prevTime);
					if (diffTime.Ticks > 0)
					{
						distanceList.Add(prevPosition.DistanceTo(reading.Position, true).ToMeters());
					}
				}
				prevPosition = reading.Position;
				prevTime = reading.PositionTimeStamp;
			}
			return distanceList;
		}
		/// <summary>
		/// Seconds between buffered steps, skipping steps whose timestamps do not increase.
		/// </summary>
		private List<double> StandingStartSeconds()
		{
			Position prevPosition = Position.Empty;
			DateTime prevTime = DateTime.MinValue;
			List<double> timeDiffList = new List<double>();

			foreach (PositionEventArgs reading in standingStartPositions)
			{
				if (prevPosition != Position.Empty)
				{
					TimeSpan diffTime = reading.PositionTimeStamp.Subtract(prevTime);
					if (diffTime.Ticks > 0)
					{
						timeDiffList.Add(diffTime.TotalSeconds);
					}
				}
				prevPosition = reading.Position;
				prevTime = reading.PositionTimeStamp;
			}			

			return timeDiffList;
		}

		private Position CurrentPosition
		{
			get
			{
				// Throws until a non-empty position has been stored.
				if (currentPosition != Position.Empty)
					return currentPosition;
				throw new GpsTrainerException("Current Position not set");
			}
			set
			{
				// The setter is the core of the state machine. It does nothing once aborted and
				// otherwise does work chosen by the current state.
				if (state == State.Aborted)
					return;

				// Any fix resets the heartbeat's no-data timer.
				prevPositionTime = DateTime.Now;
				lock(lostGpsDataSync)
				{
					// Announces that data is back, except in the two waiting-for-data states,
					// which have their own handling.
					if (lostGpsData && state != State.WaitingForData && state != State.WaitingForGps)
					{
						lostGpsData = false;
						TextToSpeech.Say("GpsDataReceived");
					}
				}

				if (state == State.Racing)
				{
					if (InvalidPosition(value))
						return;


					// When the finish gate is crossed, the position snaps to the gate and the
					// finish time becomes the interpolated crossing time before the session is
					// finished.
					if (ApproachFinish(value, CurrentDirection, speed,
					                   ElapsedTime, currentTime))
					{
						UpdatePosition(finishIP.TargetPosition);
						if (learnRace.TargetRace != null)
							InsertPosition(finishIP.TargetPosition, finishIP.InterpolatedDateTime, learnRace);
						elapsedTicks = Environment.TickCount - elapsedTicks;
						finishTime = finishIP.InterpolatedDateTime;
						FinishCourse();
					}
					else
					{
						UpdatePosition(value);
						if (learnRace.TargetRace != null)
							InsertPosition(currentPosition, currentTime, learnRace);
						waypointTracker.Update(GeneratedWaypoints, value, CurrentDirection, speed, currentTime,
						                       startTime, ElapsedDistance);
						// When the checkpoint tracker fires, a successful lookup is published and
						// spoken: as an interval split while an interval is open, otherwise as a
						// checkpoint.
						if (checkPointTracker.Update(CurrentState, ElapsedDistance,
						                             CurrentTime, waypointTracker.DistanceToNextWaypoint(currentPosition)))
						{
							TimeSpan checkp = Checkpoint;
							if (checkp != TimeSpan.MinValue)
							{
								OnCheckpointChangedEvent(checkp);
								if (interval == null)
									TextToSpeech.SayCheckpoint(checkp);
								else TextToSpeech.SayInterval(checkp);
							}
						}
						OnDistToFinishChangedEvent(DistanceToFinish);
					}
				}

				if (state == State.Learning)
				{
					if (InvalidPosition(value))
						return;

					UpdatePosition(value);
					InsertPosition(currentPosition, currentTime, learnRace);
					// Each 50 m of recorded course adds a Continue waypoint.
					if (distanceBetweenAltitudeCheckpoints.Update(elapsedDistance)) // 50 meter checkpoints
						DataLayer.InsertWaypoint(new Waypoint(learnCourse.CourseId, CurrentTime, currentPosition, 
							CurrentAltitude, CurrentDirection, ElapsedDistance, WaypointType.Continue));
					if (definingIntervalTracker != null && definingIntervalTracker.Update(elapsedDistance))
					{
						definingIntervalTracker = null;
						FireIntervalDefinitionCompleteEvent();
					}

					// Finishing is only flagged here; FinishCourseIfNeeded acts on it after the
					// fix is fully applied.
					finishCourseNow = finishCourseNow || ApproachFinish(value, CurrentDirection, speed, ElapsedTime, currentTime);
				}
				else if(state == State.WaitingForGps)
				{
					lock (this)
					{
						currentPosition = value;
					}
					// A position without a prior clock reading also moves the session to
					// WaitingForData.
					CurrentState = State.WaitingForData;
				}
				else if (state == State.WaitingForData)
				{
					lock (this)
					{ currentPosition = value; }

					// WaitingForStart is entered only once a bearing, an altitude, a clock time
					// and a position are all known.
					if (directionSet && CurrentAltitude.Distance != Distance.Empty && currentTime != DateTime.MinValue &&
						currentPosition != Position.Empty)
						CurrentState = State.WaitingForStart;
					// Covers the fix that has just moved into WaitingForStart, which the
					// announcement check above skipped.
					if (lostGpsData && state == State.WaitingForStart)
					{
						lostGpsData = false;
						TextToSpeech.Say("GpsDataReceived");
					}
				}
				else if (state == State.WaitingForStart)
				{
					// Gate-based race start needs no course being learned, no delayed start,
					// SetReadyToRace called, and the start gate reporting a crossing.
					if (LearnCourse == null && delayedStart == TimeSpan.MinValue && readyToRace && ApproachStart(value, 
														CurrentDirection, speed, currentTime))
					{
						elapsedTicks = Environment.TickCount;
						
						OnStartRaceEvent(LearnRace);
						lock (this)
						{  currentPosition = startIP.InterpolatedPosition; }   // lat/long of start pos

						// In a standing start, the crossing point is appended and the buffer
						// pruned to 50 m behind it. The oldest remaining entry then gives the
						// start position and time.
						if (standingStart && enableStandingStart)  // Continuous GPS_STANDINGSTART_LOGGING
						{
							standingStartPositions.Add(new PositionEventArgs(currentPosition, startIP.InterpolatedDateTime));
							PruneStandingStartPositions(Distance.FromMeters(50));
							startTime = standingStartPositions[0].PositionTimeStamp;
							lock (this)
							{ currentPosition = standingStartPositions[0].Position; }
						}
						else
						{
							startTime = startIP.InterpolatedDateTime;
						}
						// Trackers restart from the start time before the state changes to Racing.
						ResetTrackers(startTime);
						if (learnRace.TargetRace != null)
						{
							InsertPosition(currentPosition, startTime, learnRace);
						}
						CurrentState = State.Racing;
						if (prevAltitude != Altitude.UnknownAltitude)
							altitudeGainedLostTracker.Update(prevAltitude);
						// Buffered altitudes and then positions after the first one are replayed
						// through the normal handlers, now in Racing, so the 50 m already covered
						// counts toward distance and gain. The timestamps are converted back to
						// UTC because the handler converts them to local time.
						if (standingStart && enableStandingStart)  // replay the positions recorded since the standing start
						{
							foreach (DistanceTime dt in standingStartAltitudes)
							{
								GpsAltitudeReceived(this, new DistanceEventArgs(dt.d));
							}
							for (int i = 1; i < standingStartPositions.Count; ++i)
							{
								gps_PositionChanged(this, new PositionEventArgs(standingStartPositions[i].Position, standingStartPositions[i].PositionTimeStamp.ToUniversalTime()));
							}
							return;
						}

					}
					else
					{
						lock (this)
						{  currentPosition = value; }
					}
					// Positions are published while waiting, whether or not a start was detected.
					OnPositionChanged(currentPosition);
					if (LearnCourse == null)
					{
						if (standingStart && enableStandingStart)
						{
							standingStartPositions.Add(new PositionEventArgs(currentPosition, CurrentTime));
						}

						// A standing start begins when the runner is ready, below 2 mph and at
						// least 100 m from the start. The gate switches to standing mode and its
						// target moves 50 m along the course.
						if (readyToRace && enableStandingStart && LearnRace != null && startIP != null && !standingStart && CurrentSpeed.IsLessThan(Speed.FromStatuteMilesPerHour(2)) && !DistanceToStart.IsLessThan(Distance.FromMeters(100)))  // Map Standing Start speed - distancetostart is a point on the track in the course
						{
							standingStart = true;
							TextToSpeech.Say("StandingStart");
							startIP.SetStandingStart();
							startIP.TargetPosition = DataLayer.MoveStartPosition(LearnRace.Course.CourseId, new Distance(50.0, DistanceUnit.Meters));
						}
						OnDistToStartChangedEvent(DistanceToStart);
						// The estimated time to start is only published when no countdown is
						// running.
						if (delayStartTracker == null)
							OnTimeToStartChangedEvent(TimeToStart);

						// When the tracker fires, "Start" is spoken followed by the rounded
						// distance.
						if (dstToStartTracker.Update(DistanceToStart))
						{
							TextToSpeech.Say("Start");
							TextToSpeech.Say(Utilities.Round(DistanceToStart));
						}

					}
				}
			}
		}

		private void UpdatePosition(Position value)
		{
			// The distance is added before currentPosition is replaced, because it is measured
			// from the old position.
			elapsedDistance = elapsedDistance.Add(currentPosition.DistanceTo(value, true));
			lock(this)
			{
			currentPosition = value;
			}
			OnElapsedDistanceEvent(ElapsedDistance);
			OnAvgSpeedChangedEvent(AvgSpeed);
			OnAvgPaceChangedEvent(AvgPace);
			OnPositionChanged(value);
			if (distanceTracker.Update(CurrentState, ElapsedDistance, CurrentTime, waypointTracker.DistanceToNextWaypoint(currentPosition)))
			{
				OnSpeechChangedEvent("Distance");
				TextToSpeech.Say(ElapsedDistance);
			}
		}

		private static bool InvalidPosition(Position p)
		{
			return false;
		}

		private void OnElapsedDistanceEvent(Distance d)
		{
			if(ElapsedDistanceEvent != null)
				Globals.StartForm.Invoke(ElapsedDistanceEvent, new object[] { d });
		}


		private void OnPositionChanged(Position p)
		{
			if(PositionChangedEvent != null)
				Globals.StartForm.Invoke(PositionChangedEvent, new object[] { p });
		}

		///////////////////////////////// START GPS_TRAINING_MODE  
		private Distance DistanceToFinish
		{
			get
			{
				// Remaining distance is the loaded race's ElapsedDistance minus the distance
				// covered so far. It is given in miles for English units, otherwise in metres
				// below 1000 m (750 m stays metres) and in kilometres above.
				if (LearnRace == null || currentPosition == Position.Empty || LearnRace.Course.FinishPosition == Position.Empty)
					return Distance.Empty;
				Distance d = LearnRace.ElapsedDistance.Subtract(elapsedDistance);
				if (Globals.EnglishUnits(CourseCategory))
					return d.ToStatuteMiles();
				else if (d.ToMeters().Value < 1000)
					return d.ToMeters();
				return d.ToKilometers();
			}
		}

		private TimeSpan TimeToStart
		{
			get
			{
				// Zero when stationary or when the positions are unknown; otherwise the time to
				// reach the start at the current speed.
				if (currentPosition == Position.Empty || LearnRace == null || 
					LearnRace.Course.StartPosition == Position.Empty || CurrentSpeed.Value == 0)
					return new TimeSpan();
				return currentPosition.TimeTo(LearnRace.Course.StartPosition, CurrentSpeed);
			}
		}

		private Distance DistanceToStart
		{
			get
			{
				// Zero while learning a course or when there is no target race, so in StartTrain
				// sessions this is always zero.
				if (LearnCourse != null || TargetRace == null || currentPosition == Position.Empty ||
				    LearnRace.Course.StartPosition == Position.Empty)
					return new Distance(0.0, DistanceUnit.Kilometers);
				Distance d = currentPosition.DistanceTo(LearnRace.Course.StartPosition, true);
				// Straight-line distance, converted to the StartEvery setting's unit. Metric
				// results switch to kilometres at 1000 m. Other results are returned in metres
				// below 550 m and in miles above.
				if (Globals.EnglishUnits(CourseCategory))
					d = d.ToUnitType(Globals.Settings.GetDistance("StartEvery", Distance.FromStatuteMiles(1)).Units);
				else d = d.ToUnitType(Globals.Settings.GetDistance("StartEvery", Distance.FromMeters(100)).Units);
				if (d.IsMetric)
				{
					if (d.ToMeters().Value < 1000)
						return d.ToMeters();
					return d.ToKilometers();
				}
				if (d.ToMeters().Value < 550)
					return d.ToMeters();
				return d.ToStatuteMiles();
			}
		}
		//////////// END GPS_TRAINING_MODE

		////
		public State CurrentState
		{
			get { return state; }

			set
			{
				// Finished is allowed only from Learning, Racing, Finished or Aborted, and
				// Learning and Racing only from WaitingForStart. Any other move is accepted. Every
				// assignment, even to the same state, raises RunStateEvent.
				if ((value == State.Finished
					&& !(state == State.Learning || state == State.Racing || state == State.Finished || state == State.Aborted)))
					throw new GpsTrainerException("Invalid State Transisition");
				else if (value == State.Learning || value == State.Racing)
				{
					if (state != State.WaitingForStart)
						throw new GpsTrainerException("Invalid State Transisition");
				}
				state = value;
				OnRunStateEvent(state);
			}
		}

		private Course LearnCourse
		{
			get { return learnCourse; }
		}

		public void InhibitDeviceSuspend()
		{
			// Save the timeout for when we get ready to resume
			try
			{
				// Saves the battery suspend timeout, then sets it to 0. Platforms without these
				// methods are ignored.
				deviceSuspendTimeout = iPaq.GetOnBatteryDeviceSuspendTimeOut();
				iPaq.SetOnBatteryDeviceSuspendTimeOut(0);
			}
			catch(MissingMethodException)
			{
			}
		}
		// Device likely to be suspended on battery if it's been a while since iPaq has been used and running on battery.
		public void ResumeDeviceSuspend()
		{
			try
			{
				// Restores the saved timeout, or 180 if it was never read.
				iPaq.SetOnBatteryDeviceSuspendTimeOut(deviceSuspendTimeout);
			}
			catch(MissingMethodException)
			{
			}
		}


		/// <summary>
		/// Blocks for at least 5 s of pauses while speaking the summary with verbose speech forced
		/// on. It covers time, distance, average speed or pace, and altitude gain. The caller's
		/// verbose setting is restored at the end.
		/// </summary>
		private void SaySummary()
		{
			bool verbose = Globals.Verbose;
			Globals.Verbose = true;
			Utilities.Pause(3000);
			OnSpeechChangedEvent("Time");
			TextToSpeech.Say(ElapsedTime);
			Utilities.Pause(500);

			OnSpeechChangedEvent("Distance");
			TextToSpeech.Say(ElapsedDistance);
			Utilities.Pause(500);
			if (Globals.Speed(CourseCategory))
			{
				OnSpeechChangedEvent("AvgSpeed");
				TextToSpeech.Say(AvgSpeed);
			}
			else
			{
				OnSpeechChangedEvent("AvgPace");
				TextToSpeech.Say(AvgPace);
			}
			Utilities.Pause(500);

			OnSpeechChangedEvent("Altitude");
			OnSpeechChangedEvent("Gained");
			TextToSpeech.Say(AltitudeGain);
			Utilities.Pause(500);


			// The comparison is skipped when there is no target or the race is its own target, as
			// in a course recording.
			if (TargetRace != null && TargetRace != LearnRace)
			{
				// With no goal time set, the finish is compared with the target's time.
				TimeSpan cp = LearnRace.ElapsedTime.Subtract(LearnRace.GoalTime != TimeSpan.MinValue ? LearnRace.GoalTime : TargetRace.ElapsedTime);
				if (cp != TimeSpan.MinValue)
				{
					OnCheckpointChangedEvent(cp);
					TextToSpeech.SayCheckpoint(cp);
				}
			}
			Globals.Verbose = verbose;

		}

		/// <summary>
		/// Provides an indication for whether the start has been reached.
		/// </summary>
		/// <param name="p">Geographic coordinates.</param>
		/// <param name="d">The direction.</param>
		/// <param name="s">The speed.</param>
		/// <param name="curTime">The time of the fix.</param>
		/// <returns>True indicates the start has been reached, false indicates otherwise.</returns>
		private bool ApproachStart(Position p, Azimuth d, Speed s, DateTime curTime)
		{
			// The start gate is queried with TimeSpan.MaxValue in place of an elapsed time.
			return startIP.Approach(p, d, s, TimeSpan.MaxValue, curTime);
		}

		/// <summary>
		/// Provides an indication for whether the finish has been reached.
		/// </summary>
		/// <param name="p">Geographic coordinates.</param>
		/// <param name="d">The direction.</param>
		/// <param name="s">The speed.</param>
		/// <param name="et"></param>
		/// <param name="curTime">The time of the fix.</param>
		/// <returns>True indicates the finish has been reached, false indicates otherwise.</returns>
		private bool ApproachFinish(Position p, Azimuth d, Speed s, TimeSpan et, DateTime curTime)
		{
			if (finishIP == null)
				return false;
			return finishIP.Approach(p, d, s, et, curTime);
		}
	}
}
