/*
 * Detects when a runner on a standing start crosses a target point after a set number of laps, and
 * speaks a countdown on the final approach. Approach is fed each GPS fix and ignores fixes until a
 * minimum time has passed since the last lap. After that it interpolates a crossing time between
 * the previous fix and the current one. Each crossing counts a lap down, and the last one records
 * the interpolated time and marks the point triggered. If no crossing is found near the predicted
 * arrival, the Countdown and Trigger threads beep and fall back to the last fix time. Fields
 * shared with those threads are guarded by locking on the instance.
 */
using System;
using System.Threading;
using GeoFramework;
using System.Windows.Forms;


namespace CalraNia.GpsTrainer.Src
{
    internal class IntervalPointStandingStart : IIntervalPoint
    {
        #region ILapsToGo Members
        public event LapsToGoEventHandler LapsToGoEvent;
        /// <summary>
        /// Handlers run through Invoke on Globals.StartForm, so they execute on that form's thread
        /// and the caller waits for them.
        /// </summary>
        private void OnLapsToGoChangedEvent(int lapsToGo)
        {
            if (LapsToGoEvent != null)
            {
                Globals.StartForm.Invoke(LapsToGoEvent, lapsToGo);
            }
        }
        #endregion
        #region Private Data Members

        /// <summary>
        /// Fixes that moved less than this since the stored previous fix are skipped.
        /// </summary>
        private readonly Distance OneMeter = new Distance(1, DistanceUnit.Meters);

        private int laps = 0;
        private Position targetPosition = Position.Empty;
        private Azimuth prevAzimuth = Azimuth.Empty;
        private Position prevPosition = Position.Empty;
        private DateTime prevTime = DateTime.MinValue;
        private DateTime interpolatedTime = DateTime.MinValue;
        private bool triggered = false;
        private Thread thread = null;
        private double seconds = 0.0;
        private bool three = false;
        private bool two = false;
        private bool one = false;
        private bool start = false;
        /// <summary>
        /// Elapsed seconds at the last counted crossing. Each lap must last RunState.MinCourseTime
        /// beyond it before a crossing is sought.
        /// </summary>
        private double etOnLastLap = 0.0;
        #region Synchronized Event Handlers
        /// <summary>
        /// Read by the Trigger thread while Approach writes it, hence the lock.
        /// </summary>
        private DateTime PrevTime
        {
            get { lock(this){return prevTime;} }
            set { lock(this){prevTime = value;} }
        }
        public void SetStandingStart()
        {
        }

        #endregion
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p">Wanted coordinate</param>
        /// <param name="d">Direction in which runners are traveling</param>
        public IntervalPointStandingStart(Position p, Azimuth d, int l)
        {
            targetPosition = p;
            direction = d;
            laps = l;
        }
        #endregion

        #region IIntervalPoint Members
        #region Synchronized Event Handlers
        public DateTime InterpolatedDateTime
        {
            get { lock (this) { return interpolatedTime; } }
            set { lock (this) { interpolatedTime = value; } }
        }
        public Position InterpolatedPosition
        {
            get { return targetPosition; }
        }
        #endregion
        #region More Private Methods
        private static bool HeadingSame(Azimuth d)
        {
            return true;
        }
        /// <summary>
        /// Fallback run after the start beep. If no crossing is found within two seconds, the
        /// previous-fix time read before the wait becomes the start time.
        /// </summary>
        private void Trigger()
        {
            DateTime prev = this.PrevTime;
            Thread.Sleep(2000);
            lock (this)
            {
                if (!triggered)
                {
                    Logging.LogErrors.LogWarning("Start not found");
                    this.InterpolatedDateTime = prev;
                    triggered = true;
                }
            }
        }
        /// <summary>
        /// Waits out the latest predicted seconds to the target. It then beeps once, unless a
        /// crossing has already triggered, and starts the fallback.
        /// </summary>
        private void Countdown()
        {
            Thread.Sleep((int)Math.Round((1000.0*seconds)));
            if (triggered) return;
            lock (this)
            {
                if (start == false)
                {
                    start = true;
                    Globals.CurrentRunState.OnSpeechChangedEvent("StartBeep");
                    BackgroundThread.Start(new ThreadStart(Trigger), "Trigger");
                }
            }
        }
        #endregion
        /// <summary>
        /// Determines if the current state is close enough to this interval point to qualify.
        /// </summary>
        /// <param name="curPosition">Current coordinate</param>
        /// <param name="dir">Current direction to which we are heading</param>
        /// <param name="s">Current speed</param>
        /// <returns>true if we are heading toward this point otherwise false</returns>
        public bool Approach(Position curPosition, Azimuth dir, Speed s, TimeSpan et, DateTime curTime)
        {
            if (curPosition == null) return false;
            if (triggered) return true;
            // Until the minimum lap time has passed, only the previous fix is tracked, so one
            // crossing cannot be counted twice.
            if (et.TotalSeconds < RunState.MinCourseTime.TotalSeconds + etOnLastLap)
            {
                prevPosition = curPosition;
                this.PrevTime = curTime;
                return false;
            }
            if (targetPosition == Position.Empty) return false;
            // Skipped fixes leave the previous fix unchanged, so the next fix is measured against
            // an older point.
            if (prevPosition.DistanceTo(curPosition, true).IsLessThan(OneMeter)) return false;
            if (s.Value == 0.0) return false;
            // The spoken countdown runs only on the final lap.
            if (laps <= 1)
            {
                // Seconds left to the target at the current speed, less the calibration constant,
                // and never negative. At 12 s to go and a constant of 1.5, secondsToGo is 10.5.
                double secondsToGo = Math.Max(curPosition.TimeTo(targetPosition, s).TotalSeconds - Globals.CalConstant, 0.0);
                lock (this)
                {
                    seconds = secondsToGo;
                }
                // Each spoken count fires once, the first time secondsToGo lands in its one-second band. A
                // fix that jumps past a band skips that count.
                if (secondsToGo <= 4.0 && secondsToGo > 3.0 && three == false)
                {
                    three = true;
                    Globals.CurrentRunState.OnSpeechChangedEvent("Start54321");
                }
                else if (secondsToGo <= 3.0 && secondsToGo > 2.0 && two == false)
                {
                    two = true;
                    Globals.CurrentRunState.OnSpeechChangedEvent("Start54321");
                }
                else if (secondsToGo <= 2.0 && secondsToGo > 1.0 && one == false)
                {
                    one = true;
                    Globals.CurrentRunState.OnSpeechChangedEvent("Start54321");
                    // The stored thread stops later fixes from starting a second Countdown.
                    if (thread == null)
                    {
                        thread = BackgroundThread.Start(new ThreadStart(Countdown), "Countdown");
                    }
                }
                else if (secondsToGo <= 1.0 && thread == null)
                {
                    BackgroundThread.Start(new ThreadStart(Countdown), "Countdown");
                }
            }
            // Interpolation needs two fixes, so the first usable fix only stores a bearing and a
            // previous fix.
            if (prevAzimuth.IsEmpty)
            {
                prevAzimuth = curPosition.BearingTo(targetPosition);
                prevPosition = curPosition;
                this.PrevTime = curTime;
                return false;
            }
            DateTime trigger = Utilities.InterpolatePosition(prevPosition, curPosition, targetPosition, this.PrevTime, curTime);
            // DateTime.MinValue means no crossing was found between the two fixes.
            if (trigger != DateTime.MinValue)
            {
                // Example: with 3 laps, the first two crossings raise LapsToGoEvent with 2 and
                // then 1, and the third triggers.
                if (laps >= 1)
                {
                    laps--;
                    etOnLastLap = et.TotalSeconds;
                }
                if (laps == 0)
                {
                    // Locked because Countdown and Trigger read triggered and start from other
                    // threads.
                    lock (this)
                    {
                        this.triggered = true;
                        this.InterpolatedDateTime = trigger;
                        if (start == false)
                        {
                            start = true;
                            Globals.CurrentRunState.OnSpeechChangedEvent("StartBeep");
                        }
                    }
                    direction = dir;
                    return true;
                }
                else
                {
                    OnLapsToGoChangedEvent(laps);
                }
            }
            prevPosition = curPosition;
            this.PrevTime = curTime;
            return false;
        }



        private Azimuth direction;
        public Azimuth Direction
        {
            get { return direction; }
        }



        #endregion



        #region ISync Members

        public string PositionString
        {
            get
            {
                // Latitude and longitude in decimal degrees, eight decimals each and joined by a
                // comma, in invariant culture so the decimal separator is always a point.
                return targetPosition.Latitude.DecimalDegrees.ToString("f8", System.Globalization.CultureInfo.InvariantCulture) + "," +
                targetPosition.Longitude.DecimalDegrees.ToString("f8", System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        public Position TargetPosition
        {
            get { return targetPosition; }
            set { targetPosition = value; }
        }

        #endregion




    }
}
