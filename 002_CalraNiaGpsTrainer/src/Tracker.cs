/*
 * Computes an average speed over each completed distance or time interval of a session, reading
 * interval lengths and mode from settings keyed by the tracker's name. Update is the entry point:
 * it checks race state, the distance to the finish and the mode, then advances both interval
 * trackers. When the interval chosen by the mode is reached, it stores the latest distance and
 * time, recalculates AvgSpeed and starts the next interval from that point. The first accepted
 * update sets the interval start. Update and Reset lock the instance, and Reset and the
 * constructor also lock Globals.Settings while reading it.
 */
using System;
using GeoFramework;
using System.Windows.Forms;

namespace CalraNia.GpsTrainer
{
    public class Tracker
    {
        private DistanceTracker dt;
        private TimeIntervalTracker tit;

        /// <summary>
        /// Start and end of the interval being measured. The start moves to the end each time an
        /// interval is reached, so AvgSpeed covers only the last interval, not the whole session.
        /// </summary>
        private Distance initialDistance;
        private Distance currentDistance;
        private Speed avgSpeed;
        private string name;
        private string mode;

        public string Name
        {
            get { return name; }
        }

        public Speed AvgSpeed
        {
            get { return avgSpeed; }
        }

        private Distance ElapsedDistance
        {
            get
            {
                return currentDistance.Subtract(initialDistance);
            }
        }

        /// <summary>
        /// DateTime.MinValue means no time has been recorded yet; both ElapsedTime and Update test
        /// for it.
        /// </summary>
        private DateTime initialTime = DateTime.MinValue;
        private DateTime currentTime = DateTime.MinValue;
        private TimeSpan ElapsedTime
        {
            get
            {
                // Returns TimeSpan.MinValue as a marker when either end is unset or no time has
                // passed, which keeps CalcAvgSpeed from dividing by zero hours.
                if (initialTime == DateTime.MinValue || currentTime == DateTime.MinValue || currentTime.Subtract(initialTime).Ticks == 0)
                    return TimeSpan.MinValue;
                else
                    return currentTime.Subtract(initialTime);
            }
        }

        private Speed CalcAvgSpeed
        {
            get
            {
                // Distances in miles give miles per hour; all others are taken in kilometres and
                // give km/h. A zero speed is given in knots. Example: 0.5 km over 15 minutes gives 2.
                if (currentDistance.Units == DistanceUnit.StatuteMiles)      // AMERICA !!!!
                {
                    if (ElapsedTime == TimeSpan.MinValue)
                        return new Speed(0, SpeedUnit.StatuteMilesPerHour);
                    else
                        return new Speed(ElapsedDistance.Value / ElapsedTime.TotalHours, SpeedUnit.StatuteMilesPerHour);
                }
                else
                {
                    if (ElapsedTime == TimeSpan.MinValue)
                        return new Speed(0, SpeedUnit.Knots);
                    else
                        return new Speed(ElapsedDistance.ToKilometers().Value / ElapsedTime.TotalHours, SpeedUnit.KilometersPerHour);
                }
            }
        }

        /// <summary>
        /// Reloads interval lengths and mode from settings, then passes startTime to the time
        /// tracker so the next period is measured from it. The stored interval start and last speed
        /// are left as they are.
        /// </summary>
        public void Reset(string aName, DateTime startTime)
        {
            lock (Globals.Settings)
            lock (this)
            {
                this.dt.Reset(Globals.Settings.GetDistance((aName + "Distance"), new Distance(1, DistanceUnit.StatuteMiles)));
                this.tit.Reset(Globals.Settings.GetTimeSpan((aName + "Period"), new TimeSpan(0, 1, 0)));
                this.tit.Update(startTime);
                this.mode = Globals.Settings.GetString((aName + "Mode"));
            }
        }

        /// <summary>
        /// Counts up by default.
        /// </summary>
        public Tracker(string name) : this(name, true)
        {
        }

        public Tracker(string name, bool countingUp)
        {
            lock (Globals.Settings)
            {
                dt = new DistanceTracker(Globals.Settings.GetDistance(name + "Distance", new Distance(1, DistanceUnit.StatuteMiles)), countingUp);
                tit = new TimeIntervalTracker(Globals.Settings.GetTimeSpan(name + "Period", new TimeSpan(0, 1, 0)));
                mode = Globals.Settings.GetString(name + "Mode");
            }
            this.name = name;
        }

        public bool Update(State s, Distance d, DateTime time)
        {
            // When no distance to the finish is given, 1000 feet is passed, so the finish mute
            // applies only if Globals.MuteWithinFinishDistance is longer than that.
            return Update(s, d, time, new Distance(1000, DistanceUnit.Feet));
        }

        /// <summary>
        /// Updates the tracker. Stays silent during a race within the
        /// mute distance of the finish.
        /// Returns true when the distance or period interval is reached.
        /// </summary>
        public bool Update(State s, Distance d, DateTime time, Distance toFinish)
        {
            bool intervalReached;

            lock (this)
            {
                // These early returns leave all stored values unchanged, so a muted or inactive
                // update does not move the interval start.
                if (s == State.Racing && toFinish.IsLessThan(Globals.MuteWithinFinishDistance))
                    return false;

                // Any mode other than "Off", empty or "Time" uses distance-based intervals.
                if (mode == "Off" || string.IsNullOrEmpty(mode))
                    return false;

                if (s != State.Racing && s != State.Learning)
                    return false;

                // Both trackers are fed on each accepted update so the inactive one stays current;
                // only the one chosen by the mode decides the result.
                if (this.mode == "Time")
                {
                    // Time mode ignores updates that have no timestamp.
                    if (time == DateTime.MinValue)
                        return false;

                    intervalReached = this.tit.Update(time);
                    this.dt.Update(d);
                }
                else
                {
                    this.tit.Update(time);
                    intervalReached = this.dt.Update(d);
                }

                if (intervalReached)
                {
                    currentDistance = d;
                    currentTime = time;
                    avgSpeed = this.CalcAvgSpeed;
                }

                // Example: the first accepted call at 10:00 with 2 km only sets the start. If a
                // call at 10:15 with 2.5 km reaches the interval, AvgSpeed becomes 2 km/h, and
                // 10:15 with 2.5 km becomes the new start.
                if (initialTime == DateTime.MinValue || intervalReached)
                {
                    initialDistance = d;
                    initialTime = time;
                }

                return intervalReached;
            }
        }
    }
}
