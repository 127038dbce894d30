/*
 * Tracks one target waypoint as fixes arrive through Approach and raises WaypointDetectedEvent at
 * most once for it. Arrival is detected in three ways: the segment between two fixes crosses the
 * waypoint; the runner is 500 m past it on course and moving away; or a countdown thread runs out.
 * That thread is started once the estimated arrival falls within 300 s; it lowers the estimate
 * every 100 ms while moving and raises WaypointApproachedEvent near the end. The object's own lock
 * guards state shared between Approach and that thread, and the triggered flag lets only the first
 * path to arrive fire. Arrival paths also set the run state's DetourDistance.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;

using GeoFramework;

namespace CalraNia.GpsTrainer {
    class WaypointDetector {
        Waypoint    targetWaypoint;
        TimeSpan    etaElapsedTime;
        Distance    etaElapsedDistance;
        EventHandler<WaypointDetectorEventArgs> waypointDetected;
        EventHandler<WaypointDetectorEventArgs> waypointApproached;

        public event EventHandler<WaypointDetectorEventArgs> WaypointDetectedEvent {
            // Synchronized on an instance accessor locks this object, the same lock used by
            // lock(this), so subscribing waits for any event being raised.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {  waypointDetected += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {  waypointDetected -= value; }
        }

        public event EventHandler<WaypointDetectorEventArgs> WaypointApproachedEvent {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {  waypointApproached += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {  waypointApproached -= value; }
        }
        
        TimeSpan    timeLag       = TimeSpan.FromSeconds(0);
        /// <summary>
        /// Lowered by one second after each approach event, so events fire as the estimate reaches
        /// 3, 2 and 1 seconds.
        /// </summary>
        TimeSpan    countDown     = TimeSpan.FromSeconds(3);  
        readonly TimeSpan      POLLING_WINDOW   = TimeSpan.FromSeconds(300);
        readonly TimeSpan      POLLING_INTERVAL = TimeSpan.FromMilliseconds(100);

        Distance     curToTarget      = Distance.FromMeters(0);        
        Position     prevPosition     = Position.Empty;
        Distance     prevToTarget     = Distance.FromMeters(0);
        DateTime     prevTime         = DateTime.MinValue;
        DateTime     curTime          = DateTime.MinValue;
        bool         triggered        = false;     // only triggered once
        Thread       thread           = null;
        TimeSpan     timeToArrival    = TimeSpan.MaxValue;
        Speed        currentSpeed     = Speed.AtRest;

        WaypointDetector() { }

        public WaypointDetector(Waypoint targetWaypoint, TimeSpan timeLag) {
            this.targetWaypoint = targetWaypoint;
            this.timeLag        = timeLag;
        }

        /// <summary>
        /// Called only from Countdown while it holds the lock, so handlers run on the countdown
        /// thread under that lock.
        /// </summary>
        private void FireWaypointApproachedEvent() {
            if (waypointApproached != null) {
                waypointApproached(this, new WaypointDetectorEventArgs(targetWaypoint));
            }
        }

        /// <summary>
        /// The check and the set of triggered under the lock ensure that only the first caller
        /// raises the event; handlers run while the lock is held.
        /// </summary>
        void TriggerArrivalEvent(string source, Waypoint wp, TimeSpan et, Distance ed) {
            lock (this) {
                if (!triggered) {
                    triggered = true;
                    if (waypointDetected != null) {
                        if (Globals.Debug) {
                            Logging.LogErrors.LogInfo(source
                                                    + "\r\nwp.ElapsedDistance:" + wp.ElapsedDistance.ToMeters().ToString() 
                                                    + "\r\nWaypoint Type:" + wp.WaypointType
                                                    + "\r\nDstToWaypoint:" + wp.DistanceToWaypoint.ToMeters().ToString()
                                                    + "\r\nElapsedDistance:" + ed
                                                    + "\r\ncurTime:" + curTime
                                                    + "\r\nDetourDistance:" + Globals.CurrentRunState.DetourDistance.ToMeters().ToString());
                        }
                        waypointDetected(this, new WaypointDetectorEventArgs(wp, et, ed));
                    }
                }
            }
        }

        void Countdown() {
            while (true) {
                // Check for block conditions
                lock (this) {
                   // The estimate only counts down while moving, so stopping pauses the countdown.
                   if (currentSpeed != Speed.AtRest) timeToArrival -= POLLING_INTERVAL;
          
                    // Exits once the estimate runs out or another path has already triggered; after
                    // another path's arrival the detour is left as that path set it.
                    if (timeToArrival.Ticks <= 0 || triggered) break;

                    if (timeToArrival <= countDown) {
                        countDown -= TimeSpan.FromSeconds(1);
                        FireWaypointApproachedEvent();            
                    }
                }
                // Uses the millisecond component of the interval, which equals the whole interval
                // only while it is under one second.
                Thread.Sleep(POLLING_INTERVAL.Milliseconds);                
            }

            lock (this) {
                if (triggered) return;
                Globals.CurrentRunState.ResyncElapsedDistance();

                // Moving away records the remaining distance as a negative detour and approaching
                // records it as positive. Example: 40 m off and receding gives -40 m.
                if (prevToTarget < curToTarget)
                    Globals.CurrentRunState.DetourDistance = Distance.FromMeters(0) - curToTarget;
                else
                    Globals.CurrentRunState.DetourDistance = curToTarget;

                // Uses the arrival time and distance estimated in the last accepted Approach
                // update.
                TriggerArrivalEvent("Countdown Timer:" + curToTarget.ToMeters().ToString(), targetWaypoint, etaElapsedTime, etaElapsedDistance);
            }
        }

        public Position Position {
            get { return targetWaypoint.Position; }
        }

        public Azimuth Direction {
            get { return targetWaypoint.Heading; }
        }

        public bool Approach(Position curPosition, Azimuth dir,
                                Speed s, DateTime ct,  
                                DateTime startTime, Distance elapsedDistance) {
            // Once triggered, every call waits up to 5 s for the countdown thread and returns
            // true.
            if (triggered) {
                if (thread != null) {
                    thread.Join(5000);
                    thread = null;
                }
                return true;
            }

            // A target without a position is never detected.
            if (targetWaypoint.Position == Position.Empty) return false;

            currentSpeed = s;

            // currentSpeed is stored before this check, so being at rest also pauses the countdown
            // thread.
            if (s == Speed.AtRest) return false;

            lock (this) {
                curToTarget = curPosition.DistanceTo(targetWaypoint.Position, true);
                curTime = ct;
            }
            
            // The detect time and distance

            Distance dtt = targetWaypoint.ElapsedDistance.Add(Globals.CurrentRunState.DetourDistance).Subtract(elapsedDistance);

            // The first moving fix only becomes the reference for later interpolation. dtt above
            // is the remaining distance along the course: the target's elapsed distance plus the
            // detour, minus the distance covered so far.
            if (prevPosition.IsEmpty) {
                prevPosition = curPosition;
                prevTime     = curTime;
                return false;
            }

             // Are we there yet?
            DateTime datTime = Utilities.InterpolatePosition(prevPosition, curPosition, targetWaypoint.Position, prevTime, curTime);
            
            if (datTime != DateTime.MinValue) {
                // Example: with fixes 4 s apart and the crossing 1 s after the earlier one,
                // fraction = 0.25, so a quarter of the segment is added.
                double  fraction      = (double)(datTime-prevTime).Ticks / (double)(curTime-prevTime).Ticks;
                Distance datDist      = prevPosition.DistanceTo(curPosition) * fraction;

                TriggerArrivalEvent("Crossed Target Waypoint:" + curToTarget.ToMeters().ToString(), 
                                            targetWaypoint, datTime - startTime, elapsedDistance + datDist);
                // Example: 1030 m elapsed, target planned at 1000 m and 10 m still to go gives a
                // detour of 20 m.
                Globals.CurrentRunState.DetourDistance = elapsedDistance - targetWaypoint.ElapsedDistance - curToTarget;
                return true;
            } else {                    
                // Uses the larger of the straight-line and along-course distances. Example: 0.2 km
                // and 0.3 km at 12 km/h (0.00333 km/s) gives 90 s; a 10 s lag leaves 80 s.
                double kilometersToGo = Math.Max(curToTarget.ToKilometers().Value, dtt.ToKilometers().Value);                
                TimeSpan ToArrival = TimeSpan.FromSeconds(kilometersToGo / s.ToKilometersPerSecond().Value);
                TimeSpan speculativeToArrival = TimeSpan.FromSeconds(Math.Max(ToArrival.Subtract(timeLag).TotalSeconds, 0));

                // If we are getting closer, start the time stuff

                lock (this) {
                    // The initial MaxValue means the first estimate is always taken. After that,
                    // estimates under 5 s only replace the current one when smaller, so the final
                    // seconds only count down.
                    if (speculativeToArrival < timeToArrival || speculativeToArrival > TimeSpan.FromSeconds(5)) {
                        timeToArrival = speculativeToArrival;
                        etaElapsedTime = curTime.Add(speculativeToArrival).Subtract(startTime);
                        etaElapsedDistance = elapsedDistance.Add(curToTarget);
                    }
                }

                // Set up polling until the WP is past

                if (thread == null && speculativeToArrival <= POLLING_WINDOW) {
                    // Started at most once; thread is only reset after a trigger.
                    thread = BackgroundThread.Start(new ThreadStart(Countdown), "WaypointDetector", ThreadPriority.Normal);
                }

                // Removing the detour gives the distance along the planned course, comparable with
                // the target's elapsed distance.
                Distance elapsedOnCourse = elapsedDistance.Subtract(Globals.CurrentRunState.DetourDistance);

                // Sometimes we miss the waypoint, and it is deemed to have been missed because the distance
                // to the waypoint is increasing.

                if (elapsedOnCourse.IsGreaterThanOrEqualTo(targetWaypoint.ElapsedDistance.Add(Distance.FromMeters(500)))
                    && curToTarget.IsGreaterThan(prevToTarget)) {
                    // Reached when 500 m or more past the waypoint on course while the
                    // straight-line distance is growing.
                    Globals.CurrentRunState.ResyncElapsedDistance();
                    TriggerArrivalEvent("Past the waypoint" + curToTarget.ToMeters().ToString(), 
                                                targetWaypoint, curTime - startTime, elapsedDistance);
                    return true;
                } else {
                    // Kept for the next call's crossing interpolation and its moving-away
                    // comparison.
                    prevToTarget     = curToTarget;
                    prevPosition     = curPosition;
                    prevTime         = curTime;
                    return false;
                }
            }      
        }
    }
}
