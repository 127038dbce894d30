/*
 * Holds one recorded point on a course: a course id, a timestamp, a position stored as separate
 * longitude and latitude, altitude, heading, elapsed distance, distance to the next point and a
 * waypoint type. Equality allows small differences: == compares the course id and type exactly,
 * and the timestamp, coordinates, altitude, elapsed distance and heading within fixed limits.
 * Equals and != both delegate to ==. The bearing, translation and distance helpers build a
 * GeoFramework Position from the stored coordinates and leave the geometry to it.
 */
using GeoFramework;
using System;
using CalraNia.GpsTrainer;

namespace CalraNia.GpsTrainer
{
	public class Waypoint
	{
		System.Guid courseId;
		DateTime timestamp;

		Longitude longitude;
		Latitude latitude;
		Azimuth heading;
		WaypointType waypointType;

		Altitude altitude;
		Distance elapsedDistance;
		Distance distanceToWaypoint; //Distance from this point to the next.


        public Waypoint()
        {
            // Only this constructor sets elapsed distance to -1 metres; the two-argument
            // constructor leaves it at the Distance default.
            ElapsedDistance = Distance.FromMeters(-1);
        }
		public Waypoint(Distance distToWaypoint, WaypointType waypointType)
		{
            this.distanceToWaypoint = distToWaypoint;
            this.waypointType = waypointType;
		}
        /// <summary>
        /// Delegates every other field to the seven-argument constructor, then sets the distance to
        /// the next point, which that constructor leaves unset.
        /// </summary>
        public Waypoint(Guid courseId, DateTime timestamp, Position p, Altitude altitude, Azimuth heading, Distance elapsedDistance,
            Distance distToWaypoint, WaypointType waypointType)
            : this(courseId, timestamp, p, altitude, heading, elapsedDistance, waypointType)
		{
            this.distanceToWaypoint = distToWaypoint;
		}
		public Waypoint(Guid courseId, DateTime timestamp, Position p, Altitude altitude, Azimuth heading, Distance elapsedDistance, WaypointType waypointType)
		{
			CourseId = courseId;
			Timestamp = timestamp;
			// With a null position, longitude and latitude keep their default values.
			if (p != null)
			{
				Longitude = p.Longitude;
				Latitude = p.Latitude;
			}
			this.Altitude = altitude;
			Heading = heading;
            ElapsedDistance = elapsedDistance;
            this.WaypointType  = waypointType;
		}

		/// <returns> A 32-bit signed integer hash code.</returns>
		public override int GetHashCode()
		{
			// Hashes on CourseId, which == requires to match exactly; timestamps need only be close.
			return courseId.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			if (!(obj is Waypoint))
				return false;
			return this == (Waypoint)obj;
		}
		/// <summary>
		/// Two null references are equal and a single null is unequal; otherwise each check returns
		/// false at the first field outside its limit. DistanceToWaypoint is not compared.
		/// </summary>
		public static bool operator ==(Waypoint c1, Waypoint c2)
		{
			if(object.ReferenceEquals(c1, c2))
				return true;
			if(object.ReferenceEquals(c1, null) && object.ReferenceEquals(c2, null) )
				return true;
			if(object.ReferenceEquals(c1, null) || object.ReferenceEquals(c2, null) )
				return false;

            if(c1.CourseId != c2.CourseId)
				return false;
			// Duration makes the difference absolute, so argument order doesn't matter; for
			// example, times 2 ms apart pass and times 3 ms apart fail.
			if(c1.Timestamp.Subtract(c2.Timestamp).Duration() >= TimeSpan.FromMilliseconds(3))
				return false;
			if(Math.Abs(c1.Longitude.DecimalDegrees - c2.Longitude.DecimalDegrees) >= 0.000000001)
				return false;
			if(Math.Abs(c1.Latitude.DecimalDegrees - c2.Latitude.DecimalDegrees) >= 0.000000001)
				return false;
			// The difference is converted to centimetres before the test, so the limit is 0.0002
			// cm whatever units the two altitudes carry.
			Distance altitudeDif = c1.Altitude.Distance.Subtract(c2.Altitude.Distance);
			altitudeDif = altitudeDif.ToCentimeters();
			if(Math.Abs(altitudeDif.Value) >= 0.0002)
				return false;
			// Converted the same way, so elapsed distances of 100.00 m and 100.02 m (2 cm apart)
			// count as equal.
			Distance elapsedDistanceDif = c1.ElapsedDistance.Subtract(c2.ElapsedDistance);
			elapsedDistanceDif = elapsedDistanceDif.ToCentimeters();
			if(Math.Abs(elapsedDistanceDif.Value) >= 3)
				return false;
			if(Math.Abs(c1.Heading.DecimalDegrees - c2.Heading.DecimalDegrees) >= 0.001)
				return false;
			return (c1.WaypointType == c2.WaypointType);

		}
		public static bool operator !=(Waypoint c1, Waypoint c2) {
			return !(c1 == c2);
		}

		public DateTime Timestamp { 
			get{ 
				return timestamp;
			} 
			set {
				timestamp = value;
			} 
		}
		public Altitude Altitude { 
			get{ 
				return altitude;
			} 
			set {
				altitude = value;
			} 
		}

        /// <summary>
        /// Converts to kilometres on each read; an altitude of 1500 m returns 1.5.
        /// </summary>
        public double AltitudeKM
        {
            get
            {
                return this.altitude.Distance.ToKilometers().Value;
            }
        }
        public System.Guid CourseId
        {
            get
            {
                return this.courseId;
            }
            set
            {
                this.courseId = value;
            }
        }
		/// <summary>
		/// Built fresh from the stored coordinates on every read and has no setter; to move the
		/// point, set Longitude and Latitude.
		/// </summary>
		public Position Position{
			get{ 
				return new Position(Longitude, Latitude);
			}
		}
		public Longitude Longitude { 
			get{ 
				return longitude;
			} 
			set {
				longitude = value;
			} 
		}
		public Latitude Latitude {
			get{ 
				return latitude;
			} 
			set {
				latitude = value;
			} 
		}
		public Azimuth Heading { 
			get{ 
				return heading;
			} 
			set {
				heading = value;
			} 
		}
		public Distance ElapsedDistance { 
			get{ 
				return elapsedDistance;
			} 
			set {
				elapsedDistance = value;
			} 
		}
		public Distance DistanceToWaypoint { 
			get{ 
				return distanceToWaypoint;
			} 
			set {
				distanceToWaypoint = value;
			} 
		}
		public WaypointType WaypointType { 
			get{ 
				return waypointType;
			} 
			set {
				waypointType = value;
			} 
		}
		public Angle BearingTo(Waypoint wp){
			// A null target yields Angle.Empty instead of an exception.
			if(wp == null)
				return Angle.Empty;
			return (Angle)Position.BearingTo(wp.Position);
		}
		/// <summary>
		/// Uses this point's position as the origin; the result is a Position, so no other waypoint
		/// fields carry over.
		/// </summary>
		public Position TranslateTo(Angle bearing, Distance d){
			return Position.TranslateTo(bearing, d);
		}
		public Distance DistanceTo(Waypoint wp){
			// A null target returns zero, the same result as a target at the same place.
			if(wp == null)
				return Distance.FromCentimeters(0);
			// Both positions are rebuilt from the double values of the stored coordinates before
			// measuring.
			Position thisP = new Position(
				new Longitude((double)longitude), new Latitude((double)latitude));
			Position destP = new Position(
				new Longitude((double)wp.Longitude), new Latitude((double)wp.Latitude));
			return	thisP.DistanceTo(destP);
		}
		/// <summary>
		/// True only for BearLeft, BearRight, TurnAround, TurnLeft and TurnRight; any other type
		/// counts as not a turn.
		/// </summary>
		public bool IsTurn{
            get
            {
				if(waypointType == WaypointType.BearLeft)
					return true;
				if(waypointType == WaypointType.BearRight)
					return true;
				if(waypointType == WaypointType.TurnAround)
					return true;
				if(waypointType == WaypointType.TurnLeft)
					return true;
				if(waypointType == WaypointType.TurnRight)
					return true;
				return false;
			}
		}
		
	}
}
