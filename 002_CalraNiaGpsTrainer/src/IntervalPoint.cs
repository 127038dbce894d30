/*
 * Detects when a run crosses a target gate from successive GPS fixes, counting laps and speaking
 * start countdown cues. Approach is fed each fix and keeps the previous one so the crossing time
 * and point can be interpolated. Near the last crossing it starts a Countdown thread, which starts
 * Trigger; these share triggered, start and seconds with Approach under lock(this).
 */
#region Using directives

using System;
using System.Data.SqlServerCe;
using System.Drawing.Imaging;
using System.Threading;
using System.Web;
using System.Web.Services;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml.Serialization;

using GeoFramework;
using GeoFramework.Gps;

using static CalraNia.GpsTrainer.Logging;
#endregion

namespace CalraNia.GpsTrainer {
// *****************************************************************************
class IntervalPoint : IIntervalPoint {
	readonly Distance OneMeter = new Distance (1, DistanceUnit.Meters);
	WaypointTracker waypointTracker;
	/// <summary>
	/// Gate crossings still needed; each detected crossing takes one off until zero.
	/// </summary>
	int laps = 0;
	Position targetPosition = Position.Empty;
	Azimuth direction;
	Azimuth prevAzimuth = Azimuth.Empty;
	Position prevPosition = Position.Empty;
	Position interpolatedPosition = Position.Empty;
	DateTime prevTime = DateTime.MinValue;
	DateTime interpolatedTime = DateTime.MinValue;
	public event LapsToGoEventHandler LapsToGoEvent;

	/// <summary>
	/// Control.Invoke runs the handlers synchronously on the start form's UI thread, blocking this
	/// caller until they finish.
	/// </summary>
	void OnLapsToGoChangedEvent (int lapsToGo) {
		if (LapsToGoEvent != null)
			Globals.StartForm.Invoke (new LapsToGoEventHandler (LapsToGoEvent), new object[] { lapsToGo });
	}

	DateTime PrevTime {
		get {
			lock (this) {
				return prevTime;
			}
		}
		set {
			lock (this) {
				prevTime = value;
			}
		}
	}
	public DateTime InterpolatedDateTime {
		get {
			lock (this) {
				return interpolatedTime;
			}
		}
		set {
			lock (this) {
				interpolatedTime = value;
			}
		}
	}
	static bool HeadingSame (Azimuth a) {
		return true;
	}
	bool triggered = false;

	// Sometimes the fix time remains static even though GPS updates. Try
	// to detect this and use our PDA clock to do the timing.
	void Trigger () {
		// Captured before the sleep, so the fallback start is the last fix time seen when the
		// countdown ran out.
		DateTime t = PrevTime;
		Thread.Sleep (2000);
		lock (this) {
			// Approach may find the real crossing during the wait; only if it has not is the
			// captured time used.
			if (!triggered) {
				LogErrors.LogWarning ("Start not found");
				InterpolatedDateTime = t;
				triggered = true;
			}
		}
	}
	Thread thread = null;
	double seconds = 0;
	bool three = false, two = false, one = false, start = false;
	/// <summary>
	/// Sleeps the predicted seconds to the gate, then beeps unless Approach already has; the start
	/// flag stops a second beep.
	/// </summary>
	void Countdown () {
		// Round to the closest millisecond
		Thread.Sleep ((int)Math.Round(seconds*1000));
		if (!triggered) {
			lock (this) {
				if (!start) {
					start = true;
					Globals.CurrentRunState.OnSpeechChangedEvent ("StartBeep");
					BackgroundThread.Start (new ThreadStart (this.Trigger), "Trigger");
				}
			}
		}
	}
	#region Regression Support
	public string PositionString {
		get {
			// The invariant culture keeps a period as the decimal separator in every locale.
			return targetPosition.Latitude.DecimalDegrees.ToString ("f8", System.Globalization.CultureInfo.InvariantCulture) + ","
				+ targetPosition.Longitude.DecimalDegrees.ToString ("f8", System.Globalization.CultureInfo.InvariantCulture);
		}
	}
	#endregion
	#region IIntervalPoint
	public Position TargetPosition {
		get { return targetPosition; }
		set { targetPosition = value; }
	}
	public Position InterpolatedPosition {
		get {
			if (interpolatedPosition == Position.Empty) return targetPosition;
			else return interpolatedPosition;
		}
	}
	public Azimuth Direction { get { return direction; } }
	#endregion
	public IntervalPoint () {
	}
	public IntervalPoint (Position p, Azimuth d, int l, WaypointTracker theWaypointTracker) {
		targetPosition = p;
		direction = d;
		laps = l;
		waypointTracker = theWaypointTracker;
	}
	public void SetStandingStart () {
		// Marks every spoken cue as already said, so only the final countdown inside one second
		// runs.
		one = two = three = true;
	}
	// Laps only used for repeats
	public IntervalPoint (Position p, Azimuth d) {
		targetPosition = p;
		direction = d;
		laps = 1;
	}
	double etOnLastLap = 0;
	public bool Approach (Position curPosition, Azimuth dir, Speed s, System.TimeSpan et, DateTime curTime) {
		// Fix Ultimo bug:
		if ((object) curPosition == null) return false;
		if (triggered)
			return true; // Waiting for StartEvent
		// Crossings are ignored until MinCourseTime has passed since the last lap crossing, but
		// the fix is still stored as the interpolation base.
		if (et.TotalSeconds < RunState.MinCourseTime.TotalSeconds + etOnLastLap) {
			prevPosition = curPosition;
			PrevTime = curTime;
			return false;
		}
		if (targetPosition == Position.Empty)
			return false;	// Start gate not found! Do nothing.
		// prevPosition is not updated here, so slow drift accumulates until it clears one meter
		// from the stored fix.
		if (prevPosition.DistanceTo (curPosition, true).IsLessThan (OneMeter))
			return false;	// Don't evaluate if we haven't moved
		if (s.Value == 0) return false;
		if (laps <= 1 && (waypointTracker == null || waypointTracker.NumberWaypointsToGo <= 1)) {
			// Predicted seconds to the gate less Globals.CalConstant, floored at 0; e.g. 3.5 s to
			// go with a constant of 0.5 gives 3.0, the two-to-three window.
			double seconds2Go = Math.Max (curPosition.TimeTo (targetPosition, s).TotalSeconds - Globals.CalConstant, 0);
			lock (this) {
				this.seconds = seconds2Go;	// So that the countdown subroutine can start from correct value
			}
			if (seconds2Go <= 4 && seconds2Go > 3 && !three) {
				three = true;
				Globals.CurrentRunState.OnSpeechChangedEvent ("Start54321");
			} else if (seconds2Go <= 3 && seconds2Go > 2 && !two) {
				two = true;
				Globals.CurrentRunState.OnSpeechChangedEvent ("Start54321");
			} else if (seconds2Go <= 2 && seconds2Go > 1 && !one) {
				one = true;
				Globals.CurrentRunState.OnSpeechChangedEvent ("Start54321");
				if (thread == null) {
					thread = BackgroundThread.Start(new ThreadStart (this.Countdown), "Countdown");
				}
			} else if (seconds2Go <= 1 && thread == null) {
				BackgroundThread.Start (new ThreadStart (this.Countdown), "Countdown");
			}
		}
		// The first evaluated fix has no earlier fix to interpolate from, so it only seeds the
		// previous state.
		if (prevAzimuth.IsEmpty) {
			prevAzimuth = curPosition.BearingTo (targetPosition);
			prevPosition = curPosition;
			PrevTime = curTime;
			return false;
		}
		// A result of DateTime.MinValue is taken as no crossing between the previous and current
		// fix.
		DateTime crossTime = Utilities.InterpolatePosition (prevPosition, curPosition, targetPosition, PrevTime, curTime);
		if (crossTime != DateTime.MinValue) {
			if (laps >= 1) {
				laps = laps - 1;
				// Recorded so the next lap's crossing is ignored until another MinCourseTime has
				// elapsed.
				etOnLastLap = et.TotalSeconds;
			}
			if (laps == 0) {
				// With waypoints still ahead the counter stays at zero and the method falls
				// through without triggering.
				if (waypointTracker == null || waypointTracker.NumberWaypointsToGo <= 1) {
					lock (this) {
						triggered = true;
						InterpolatedDateTime = crossTime;
						interpolatedPosition = Utilities.Intersection (prevPosition, curPosition, targetPosition);
						if (!start) {
							start = true;
							Globals.CurrentRunState.OnSpeechChangedEvent ("StartBeep");
						}
					}
					direction = dir;
					return true;
				}
			} else
				OnLapsToGoChangedEvent (laps);
		} else if (waypointTracker != null && waypointTracker.NumberWaypointsToGo == 0 && laps == 0) {
			// No crossing, no waypoints and no laps left: the race is aborted and finished at the
			// current fix.
			Globals.CurrentRunState.OnSpeechChangedEvent ("RaceAborted");
			Globals.CurrentRunState.AbortRace ();
			InterpolatedDateTime = curTime;
			interpolatedPosition = curPosition;
			Globals.CurrentRunState.RaiseFinishEvent ();
			return true;
		}
		prevPosition = curPosition;
		PrevTime = curTime;
		return false;
	}
}
}
