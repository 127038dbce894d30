/*
 * Event data for a reached waypoint, optionally with elapsed time and distance; the one-argument
 * constructor leaves those two fields unset, at their type defaults.
 */
using System;
using GeoFramework;

namespace CalraNia.GpsTrainer {

	public class WaypointDetectorEventArgs : EventArgs {
		// Fields
		Waypoint waypoint;
		TimeSpan elapsedTime;
		Distance elapsedDistance;

		// Properties
		public Waypoint Waypoint {
			get { return waypoint; }
		}
		public TimeSpan ElapsedTime {
			get { return elapsedTime; }
		}

		public Distance ElapsedDistance {
			get { return elapsedDistance; }
		}

		// Constructors
		public WaypointDetectorEventArgs (Waypoint wp) {
			this.waypoint = wp;
		}

		public WaypointDetectorEventArgs (Waypoint wp, TimeSpan et, Distance ed) {
			this.waypoint = wp;
			this.elapsedTime = et;
			this.elapsedDistance = ed;
		}
	}
}
