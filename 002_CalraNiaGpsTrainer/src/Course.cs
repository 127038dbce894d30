using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace CalraNia.GpsTrainer 
{
	/// <summary>
	///	Represents a GPS course as a set of waypoints and a distance of the route between them
	/// </summary>
	public class Course
	{
		#region Private members

		private string   name;
		private Guid     courseID;
		private string   comments;
		private string   description;
		private Collection<Waypoint> waypoints;
		private int      courseCategoryKey;
		private GeoFramework.Distance distance          = new GeoFramework.Distance(0.0,GeoFramework.DistanceUnit.Kilometers);
		private GeoFramework.Distance altitudeGained    = new GeoFramework.Distance(0.0,GeoFramework.DistanceUnit.Kilometers);
		private GeoFramework.Distance altitudeLoss      = new GeoFramework.Distance(0.0,GeoFramework.DistanceUnit.Kilometers);
        private RaceList raceList = new RaceList();
		private bool     waypointsVerified = false;
		private string   login;
		private int      laps;

		#endregion Private members

        /// <summary>
        /// Constructs a course with course Guid and default courseCategoryKey to be used for creating a new course
        /// </summary>
        public Course()
        {
            courseID            = Guid.NewGuid();
            courseCategoryKey   = 0;
            comments            = "";
            Laps                = 0; 
            raceList            = new RaceList();
        }
        /// <summary>
        /// Used to construct a course from the database
        /// </summary>
        /// <param name="name">Name of the course</param>
        /// <param name="courseID">GUID of course</param>
        /// <param name="distance">Distance of the course</param>
        /// <param name="altitudeGained">Meters gained in altitude</param>
        /// <param name="altitudeLoss">Meters lost in altitude</param>
        /// <param name="courseCategoryKey">Category to which course belongs</param>
        /// <param name="comments">User comments</param>
        /// <param name="login">Login of person who ran event</param>
        /// <param name="laps">Number of laps</param>
        /// <param name="waypointsVerified">Waypoints in course verified</param>
        public Course(
            string name,
            Guid courseID,
            GeoFramework.Distance distance,
            GeoFramework.Distance altitudeGained, 
            GeoFramework.Distance altitudeLoss, 
            int courseCategoryKey,
            string comments,
            string login,
            int laps,
            bool waypointsVerified
            )
		{					
			this.name             = name;
            this.distance         = distance;
			this.courseID         = courseID;
			this.altitudeGained   = altitudeGained;
			this.altitudeLoss     = altitudeLoss;
			this.courseCategoryKey    = courseCategoryKey;
            // Comments goes through its setter so the database text is cut to MaxCommentLength.
            // Waypoints are not loaded here.
            Comments = comments;
            Login = login;
            Laps = laps;
			this.waypointsVerified= waypointsVerified;
        }

		public override bool Equals(object obj)
		{
			// Null and objects that are not a Course compare unequal.
			if ((obj is Course) == false) return false;
			return (this == (Course)obj);
		}

		public override int GetHashCode()
		{
			// Hashes on CourseId alone. Courses that are equal under == share a CourseId, so they
			// also share a hash.
			return CourseId.GetHashCode();
		}

		public static bool operator == (Course c1,Course c2)
		{
			if (object.ReferenceEquals(c1,c2)) return true;
			if (object.ReferenceEquals(c1,null) && object.ReferenceEquals(c2,null)) return true;
			if (object.ReferenceEquals(c1,null) || object.ReferenceEquals(c2,null)) return false;
			// Distances are compared through the size of their difference against 0.1 cm instead
			// of exact equality. Each side is read through its getter, so it comes back in the unit
			// of its own course's category.
			if (c1.Name == c2.Name &&
				c1.CourseId == c2.CourseId &&
				(Math.Abs((c1.ElapsedDistance-c2.ElapsedDistance).ToCentimeters().Value) < 0.1) &&
				(Math.Abs((c1.AltitudeGain-c2.AltitudeGain).ToCentimeters().Value) < 0.1) &&
				(Math.Abs((c1.AltitudeLoss-c2.AltitudeLoss).ToCentimeters().Value) < 0.1) &&
				c1.Comments == c2.Comments &&
				c1.Description == c2.Description &&
				c1.CourseCategoryKey == c2.CourseCategoryKey &&
                c1.Login == c2.Login &&
				c1.WaypointsVerified == c2.WaypointsVerified &&
				c1.Laps == c2.Laps)
			{
				return true;
			}
			else
			{
				return false;
			}			
		}
		
		public static bool operator != (Course c1,Course c2)
		{
			return !(c1==c2);
		}

		/// <summary>
		/// Gets the list of waypoints that make up this course.
		/// To be called from anything that requires a list of waypoints.  
		/// Waypoints are cached, but if the course has been changed, the local
		/// waypoint array may no longer be valid.
		/// </summary>
		public Collection<Waypoint> Waypoints 
		{
			get 
			{
				// Waypoints load lazily only for a verified course. An unverified course returns
				// null here until VerifyWaypoints has loaded them, and a cached list is never
				// refreshed.
				if (waypoints == null && waypointsVerified == true)
				{
					waypoints = DataLayer.RelevantWaypoints(this.CourseId);
				}
				return waypoints;
			}
		}

        public int Laps
        {
            get { return laps; }
            set { laps = value;;  }
        }

        /// <summary>
		/// Verify the waypoints in the course.
		/// Returns true if course waypoints are verified (they must hit the required checkpoints)
		/// to be valid.
		/// </summary>
		/// <returns></returns>
		public bool VerifyWaypoints()
		{

			// Loads waypoints whatever the verified flag says, so an unverified course can still
			// be checked. The list stays cached afterwards.
			if (waypoints==null) waypoints = DataLayer.RelevantWaypoints(this.CourseId);
			try
			{
				WaypointsVerified = DataLayer.Validate(waypoints);
			}
			catch (System.InvalidOperationException) 
			{
				WaypointsVerified = false;
			}
			return WaypointsVerified;
		}

		public bool WaypointsVerified
		{
			get {return waypointsVerified;}
			set {waypointsVerified = value;}
		}

        public string Login
        {
            get { return login; }
            set { login = value; }
        }

		public int CourseCategoryKey
		{
			get { return courseCategoryKey; }
			set { courseCategoryKey = value; }
		}

		public string CourseCategoryName
		{
			// A key missing from the root category table reads as "Other", while CourseCategory
			// below returns null for it.
			get { if (RootClass.Root.CourseCategories.ContainsKey(courseCategoryKey)) return RootClass.Root.CourseCategories[courseCategoryKey].Name; else return "Other"; }
		}

		public CourseCategory CourseCategory
		{
			get { if (RootClass.Root.CourseCategories.ContainsKey(courseCategoryKey)) return RootClass.Root.CourseCategories[courseCategoryKey]; else return null; }
		}


		public string Comments
		{
			get {return comments;}
			set 
			{ 
				// Null is kept as null. Longer text is cut to MaxCommentLength characters, with no
				// error.
				if (value == null) comments = null;
				else if (value.Length > DataLayer.MaxCommentLength) 
				{
					comments = value.Substring(0,DataLayer.MaxCommentLength);
				}
				else comments = value;
			}
		}

		public string AltitudeGainedString
		{
			get { return AltitudeGain.ToString("#0.0 u", System.Globalization.CultureInfo.CurrentCulture); }
		}

        public GeoFramework.Distance AltitudeGain
        {
            // Returned in feet or metres by category, and the setter keeps whatever unit it is
            // given. For example, a stored 1.5 km reads as about 4921.3 ft under English units and
            // 1500 m otherwise.
            get { return Globals.EnglishUnits(CourseCategory) ? altitudeGained.ToFeet() : altitudeGained.ToMeters(); }
            set { altitudeGained = value; }
        }

		public string AltitudeLossString
		{
			get { return AltitudeLoss.ToString("#0.0 u", System.Globalization.CultureInfo.CurrentCulture); }
		}

        public GeoFramework.Distance AltitudeLoss
        {
            get { return Globals.EnglishUnits(CourseCategory) ? altitudeLoss.ToFeet() : altitudeLoss.ToMeters(); }
            set { altitudeLoss = value; }
        }

		public Guid CourseId
		{
			get {return courseID;}
			set {courseID=value;}
		}

		/// <summary>
		/// Return a string, formatted "33 N 22 W" to denote
		/// the latitude and longitude to 0.01 minutes.
		/// </summary>
		public string StartPositionString
		{
			get {return Utilities.PositionString(StartPosition); }
		}

		/// <summary>
		/// Return a string, formatted "33 N 22 W" to denote
		/// the latitude and longitude to 0.01 minutes.
		/// </summary>
		public string FinishPositionString
		{
			get {return Utilities.PositionString(FinishPosition); }
		}

		/// <summary>
		/// Return a GeoFramework.Position based on the final waypoint.
		/// </summary>
		public GeoFramework.Position FinishPosition
		{
			get 
			{
				// A finish needs at least two waypoints with the last typed Finish, so a
				// one-waypoint course never has a finish position.
				if (Waypoints==null || 
					Waypoints.Count<2 || 
					Waypoints[Waypoints.Count-1].WaypointType != WaypointType.Finish
					)
				{
					return GeoFramework.Position.Empty;
				}
				else
				{
					return new GeoFramework.Position(
						Waypoints[Waypoints.Count-1].Longitude,
						Waypoints[Waypoints.Count-1].Latitude);
				}
			}
		}

		/// <summary>
		/// Return a GeoFramework.Position based on the start waypoint.
		/// </summary>
		public GeoFramework.Position StartPosition
		{
			get 
			{
				// Only a first waypoint typed Start counts. In every other case, Position.Empty is
				// returned.
				if (Waypoints==null || 
					Waypoints.Count==0 ||
					Waypoints[0].WaypointType != WaypointType.Start
					)
				{
					return GeoFramework.Position.Empty;
				}
				else
				{
					return new GeoFramework.Position(
						Waypoints[0].Longitude,
						Waypoints[0].Latitude);
				}
			}
		}

		/// <summary>
		/// Return a GeoFramework.Azimuth based on the start waypoint.
		/// </summary>
		public GeoFramework.Azimuth StartAzimuth
		{
			get 
			{
				if (Waypoints==null || 
					Waypoints.Count==0 ||
					Waypoints[0].WaypointType != WaypointType.Start
					)
				{
					// Azimuth.Minimum stands in for a missing start, so callers cannot tell it
					// from a real heading of that value.
					return GeoFramework.Azimuth.Minimum;
				}
				else
				{
					return Waypoints[0].Heading;
				}
			}
		}

		/// <summary>
		/// Return a GeoFramework.Azimuth based on the finish waypoint.
		/// </summary>
		public GeoFramework.Azimuth FinishAzimuth
		{
			get 
			{
				if (Waypoints==null || 
					Waypoints.Count<2 ||
					Waypoints[Waypoints.Count-1].WaypointType != WaypointType.Finish
					)
				{
					// The same two-waypoint and Finish-type rule as FinishPosition applies here.
					return GeoFramework.Azimuth.Minimum;
				}
				else
				{
					return Waypoints[Waypoints.Count-1].Heading;
				}
			}
		}

		public string Name
		{
			get { return name; }
			set 
			{
				if (value == null)
				{
					name = null;
				}
					//truncate name to no more than MaxCourseNameLength characters.
				else if (value.Length > DataLayer.MaxCourseNameLength) 
				{
					name = value.Substring(0,DataLayer.MaxCourseNameLength);
				}
				else 
				{
					name = value;
				}
			}
		}

		public string ElapsedDistanceString
		{
			get {return ElapsedDistance.ToString("#0.0 u", System.Globalization.CultureInfo.CurrentCulture);}
		}

        public GeoFramework.Distance ElapsedDistance
        {
            // For example, a stored 5 km reads as about 3.1 miles under English units and 5 km
            // otherwise.
            get { return Globals.EnglishUnits(CourseCategory) ? distance.ToStatuteMiles() : distance.ToKilometers(); }
            set { distance = value; }
        }

		public string Description
		{
			get { return description; }
			set 
			{
				description = value;
			}
		}

        public RaceList Races { get { return raceList; } }
	}
}
