/*
 * Watches the waypoints fed to Update and keeps a queue spanning up to about 150 m of travel. When
 * the current heading differs from the oldest queued heading by more than 155°, it reports a
 * turnaround; above 45°, it reports a turn classified by Utilities.GetDirection. In either case it
 * builds a waypoint halfway through the turning part of the window, clears the queue and returns
 * that waypoint; otherwise it returns null. The first call after construction or Reset only
 * creates the queue. CalculateMiddleWaypoint copies the queue, trims it to the turning part and
 * interpolates the midpoint back from the latest point.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GeoFramework;

namespace CalraNia.GpsTrainer {
    class TurnDetector {
        const double TurnThreshold = 45;
        const double TurnAroundThreshold = 155;

        Queue<Waypoint> q;
        readonly Distance MinimumDistance = Distance.FromMeters(60);
        readonly Distance LookbackDistance = Distance.FromMeters(150);
        readonly Speed ONE_MPH = Speed.FromStatuteMilesPerHour(1);

        bool initialized = false;

        public TurnDetector() {
        }

        /// <summary>
        /// Walks back from the last waypoint, using up d segment by segment until one segment is at
        /// least as long as what remains. It then places a new waypoint on that segment and
        /// interpolates altitude, time and elapsed distance by the same fraction. It returns null
        /// if the list is empty or d exceeds the whole path.
        /// </summary>
        static Waypoint InsertFromFinish(Collection<Waypoint> waypoints, Distance d, WaypointType waypointType) {
            Waypoint rc = null;
            if (waypoints == null || waypoints.Count == 0) return rc;
            Waypoint last = waypoints[waypoints.Count-1];
            for (int i = waypoints.Count-2; i >= 0; --i) {
                Waypoint o = waypoints[i];
                Distance edist = o.Position.DistanceTo(last.Position, true);
                
                if (edist.IsGreaterThanOrEqualTo(d)) {
                    Position p = last.Position.TranslateTo(last.Position.BearingTo(o.Position), d);

                    rc = new Waypoint();
                    // Example: d starts at 30 m, the last segment is 20 m and the one before is 40
                    // m; d drops to 10 m, so fraction = 10/40 = 0.25.
                    double fraction = d.ToKilometers().Value / edist.ToKilometers().Value;

                    rc.CourseId = o.CourseId;
                    rc.Altitude = new Altitude(new Distance(last.AltitudeKM + (o.AltitudeKM-last.AltitudeKM) * fraction, DistanceUnit.Kilometers));

                    rc.WaypointType = waypointType;

                    rc.Latitude     = p.Latitude;
                    rc.Longitude    = p.Longitude;
                    // The bearing from the new point toward the later point, which is the
                    // direction of travel.
                    rc.Heading      = p.BearingTo(last.Position);

                    rc.Timestamp    = last.Timestamp.Add(
                                        TimeSpan.FromSeconds(o.Timestamp.Subtract(last.Timestamp).TotalSeconds * fraction));
                    rc.ElapsedDistance = last.ElapsedDistance +
                                        ((o.ElapsedDistance - last.ElapsedDistance) * fraction);

                    waypoints.Insert(i+1, rc);
                    break;
                }

                // The remaining distance shrinks by each segment that was too short to hold the
                // point.
                d -= edist;
                last = o;
            }
            return rc;
        }

        /// <summary>
        /// Scans back from the second-to-last entry, stops at the first heading that differs from
        /// the last one by more than degrees, and removes the entries before the one just ahead of
        /// it. Example: with six entries and the first excess at index 3, i = 2, so entries 0 and 1
        /// go. If no heading exceeds the threshold, or the excess is at index 0, nothing is
        /// removed.
        /// </summary>
        static void TrimWaypoints(Collection<Waypoint> list, double degrees) {
            Azimuth a = list[list.Count-1].Heading;

            // 
            // 'quickly' trim off all elements less than -degrees
            // 
            int i = 0;
            for (int j = list.Count-2; j >= 0; --j) {
                if (j > 0) i = j-1;

                if (Utilities.Difference(a, list[j].Heading) > degrees) break;
            }
            // 
            // trim off all elements less than degrees
            // 
            for (int j=0; j<i; ++j) { list.RemoveAt(0); }
        }

        /// <summary>
        /// Works on a copy, so trimming and inserting leave the detector's queue untouched.
        /// </summary>
        static Waypoint CalculateMiddleWaypoint(Queue<Waypoint> queue, double degrees) {
            Collection<Waypoint> list = new Collection<Waypoint>();
            foreach (Waypoint s in queue) {
                list.Add(s);
            }

            TrimWaypoints(list, degrees);

            // Example: a trimmed window from 100 m to 220 m elapsed gives d = 60 m, which is
            // placed 60 m back from the latest point.
            Distance d = list[list.Count-1].ElapsedDistance - list[0].ElapsedDistance;

            d /= 2;

            return InsertFromFinish(list, d, WaypointType.Continue);        
        }
        
        public void Reset() {
            initialized = false;
        }

        /// <summary>
        /// Sums the straight-line distances between consecutive positions; fewer than two waypoints
        /// gives zero.
        /// </summary>
        static Distance CalcDistance(Collection<Waypoint> waypoints) {
            if (waypoints.Count < 2) return Distance.FromMeters(0);
            Position last = new Position(new Longitude(waypoints[0].Longitude), 
                                             new Latitude(waypoints[0].Latitude));
            Distance d =  new Distance();
            for (int i=1; i<waypoints.Count; ++i) {
                Position o = new Position(new Longitude(waypoints[i].Longitude), 
                                              new Latitude(waypoints[i].Latitude));
                d = d + last.DistanceTo(o);
                last = o; 
            }
            return d;
        }

        public Waypoint Update(Waypoint uwp, Speed speed) {             
            // The first waypoint after construction or Reset is not queued.
            if (!initialized) {
                initialized = true;
                q = new Queue<Waypoint>();
                return null;
            } else {
                // If our speed is less than 1 MPH, discard course history
                // and return -- we're stopped
                if (speed.IsLessThan(ONE_MPH)) return null;

                // put the waypoint in the queue
                q.Enqueue(uwp);

                // Ugly hack.  Just don't look at the first waypoint.
                // Something is not initializing right
                //
                if (q.Count == 1) {
                    return null;
                }  
                
                // No turn is judged until at least 60 m separate the oldest queued point from the
                // current one.
                if ((uwp.ElapsedDistance - q.Peek().ElapsedDistance).IsLessThan(MinimumDistance)) {
                    return null;
                }
         
                // Drops points more than 150 m back. The current point is always in the queue with
                // a difference of 0, so the queue never empties and Peek below is valid.
                while (q.Count > 0) {
                    if ((uwp.ElapsedDistance - q.Peek().ElapsedDistance).IsGreaterThan(LookbackDistance)) {
                        q.Dequeue();
                    } else {
                        break;
                    }
                }

                // Turnaround is checked first because any difference above 155° also exceeds 45°.
                if (Utilities.Difference(uwp.Heading, q.Peek().Heading).DecimalDegrees > TurnAroundThreshold) {
                    Waypoint rc = CalculateMiddleWaypoint(q, TurnAroundThreshold);
                    rc.WaypointType = WaypointType.TurnAround;
                    // Clearing the queue stops the same turn from being reported again on the next
                    // fixes.
                    q.Clear();
                    return rc;
                }

                if (Utilities.Difference(uwp.Heading, q.Peek().Heading).DecimalDegrees > TurnThreshold) {
                    Waypoint rc = CalculateMiddleWaypoint(q, TurnThreshold);
                    rc.WaypointType = Utilities.GetDirection(q.Peek().Heading, uwp.Heading);
                    q.Clear();
                    return rc; 
                }

                // Dequeue because we will still need a waypoint back there
                // for comparison
                
                q.Dequeue();
                return null; 
            }
        }
    }
}
