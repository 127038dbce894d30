/*
 * Follows a run through an ordered list of waypoints, announcing each one and starting or
 * finishing timed intervals. Each Update sets the current index on the first call, skipping a
 * leading start waypoint. It then asks a WaypointDetector built for the current waypoint whether
 * that waypoint has been reached. When it has, the index advances and a new detector is built. The
 * detector's events drive the speech and the run state's interval calls.
 */
using System;
using System.Data.SqlServerCe;

using System.Collections.ObjectModel;
using GeoFramework;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Summary description for WaypointTracker.
	/// </summary>
	public class WaypointTracker
	{


        /// <summary>
        /// -1 means not yet initialised; after the last waypoint is passed, it equals the
        /// collection count.
        /// </summary>
        private int waypointIndex = -1;
        private WaypointDetector waypointDetector = null;


        /// <summary>
        /// Replaced by the list passed to each Update; NumberWaypointsToGo and
        /// DistanceToNextWaypoint read it.
        /// </summary>
        private Collection<Waypoint> waypointCollection = null;

        public WaypointTracker()
        {
        }

        private void InitializeWaypointDetector(Collection<Waypoint> waypoints)
        {
            // A new detector is made for each waypoint, with Globals.CalConstant taken as seconds;
            // it replaces the detector for the previous waypoint.
            waypointDetector = new WaypointDetector(waypoints[waypointIndex], TimeSpan.FromSeconds(Globals.CalConstant));
            waypointDetector.WaypointDetectedEvent += new EventHandler<WaypointDetectorEventArgs>(waypointDetector_WaypointDetectedEvent);
            // The approach countdown is wired only for interval start or finish waypoints at zero
            // distance, the same ones whose detection starts or finishes an interval.
            if ((waypoints[waypointIndex].WaypointType == WaypointType.StartInterval
                ||
                waypoints[waypointIndex].WaypointType == WaypointType.FinishInterval)
                && waypoints[waypointIndex].DistanceToWaypoint.Equals(Distance.FromMeters(0)))
            {
                waypointDetector.WaypointApproachedEvent += new EventHandler<WaypointDetectorEventArgs>(waypointDetector_WaypointApproachedEvent);
            }
        }

        void waypointDetector_WaypointApproachedEvent(object sender, WaypointDetectorEventArgs e)
        {
            TextToSpeech.Say("Start54321");
        }

        public int NumberWaypointsToGo
        {
            // Counts from the current index: with 5 waypoints and index 2 it is 3, and it is 0
            // once all waypoints are passed.
            get { return waypointCollection == null ? 0 : waypointCollection.Count - waypointIndex; }
        }

        public Distance DistanceToNextWaypoint(Position currPosition)
        {
            // Zero is returned before the first Update and after the last waypoint is passed.
            if (waypointIndex >= 0
                && waypointCollection != null
                && waypointIndex < waypointCollection.Count)
                return waypointCollection[waypointIndex].Position.DistanceTo(currPosition, true);
            else
                return Distance.FromMeters(0);
        }

        public void Update(Collection<Waypoint> waypoints, Position pos, Azimuth heading, Speed speed, DateTime currentTime, DateTime startTime, Distance elapsedDistance)
        {
            waypointCollection = waypoints;

            // Initialize waypointindex
            if (waypointIndex == -1)
            {
                // With an empty list the index stays 0 and no detector is built; later calls stop
                // at the count check below.
                waypointIndex = 0;
                // Skip waypoint if it is a start, since we are already there
                if (waypointIndex >= waypoints.Count)
                    return;
                if (waypoints[waypointIndex].WaypointType == WaypointType.Start)
                    waypointIndex++;
                // A list holding only a start waypoint leaves nothing to detect, so no detector is
                // made.
                if (waypointIndex >= waypoints.Count)
                    return;
                InitializeWaypointDetector(waypoints);
            }

            // Once every waypoint is passed, later Updates do nothing.
            if (waypointIndex >= waypoints.Count)
                return;

            // At most one waypoint is passed per Update, even if the next one is already within
            // reach.
            if (waypointDetector.Approach(pos, heading, speed, currentTime, startTime, elapsedDistance))
            {
                waypointIndex++;

                if (waypointIndex >= waypoints.Count)
                    return;

                InitializeWaypointDetector(waypoints);
            }

        }

        private void waypointDetector_WaypointDetectedEvent(object sender, WaypointDetectorEventArgs e)
        {
            // Every detected waypoint is spoken. Only zero-distance interval waypoints also start
            // or finish the run's interval, using the elapsed distance and time the detector
            // reported.
            TextToSpeech.Say(e.Waypoint);
            if (e.Waypoint.WaypointType == WaypointType.StartInterval
                && e.Waypoint.DistanceToWaypoint.Equals(Distance.FromMeters(0)))
            {
                RunState.CurrentRunState.StartInterval(e.ElapsedDistance, e.ElapsedTime);
            }
            else if (e.Waypoint.WaypointType == WaypointType.FinishInterval
                && e.Waypoint.DistanceToWaypoint.Equals(Distance.FromMeters(0)))
            {
                RunState.CurrentRunState.FinishInterval(e.ElapsedDistance, e.ElapsedTime);
            }


        }
	}
}
