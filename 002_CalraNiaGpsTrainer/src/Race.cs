/*
 * Models one recorded run: its course, start and finish times, distance, altitude change and an
 * optional target run to race against. Distances and altitudes are stored as set and converted on
 * read to English or metric units, as Globals.EnglishUnits decides for the course category. Speed,
 * pace and display strings are all computed from those values each time they are read. Equality
 * compares most fields, with small tolerances for times and distances, while the hash uses only
 * the run id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml.Serialization;
using GeoFramework;
using GeoFramework.Gps.PocketPC;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Essentially, the “run.”
	/// </summary>
	public class Race
	{

		#region fields
		private string comments;
		private DateTime startTime;
		private DateTime finishTime;
		private Collection<Split> splits;
		private Distance splitDistance;
		private Course course;
		private TimeSpan goalTime;
		private Guid raceId;
		private Guid targetRaceId;
		private Race targetRace;
		private Distance elapsedDistance;
		private Distance altitudeGain;
		private Distance altitudeLoss;
		private string login;
		private List<PositionNode> positions;
		#endregion


		#region constructors
		/// <summary>
		/// Creates only the empty position and split lists, so the id, times and distances keep
		/// their default values, unlike Race(Course).
		/// </summary>
		public Race()
		{
			positions = new List<PositionNode>();
			splits = new Collection<Split>();
		}
		#endregion

		#region properties

		public Race TargetRace
		{
			get { return targetRace; }
			set { targetRace = value; }
		}

		#endregion


		#region operator overloads
        public override bool Equals(object obj)
        {
            Race race = obj as Race;
            // Casting both sides to Object makes this a reference null check, so the overloaded ==
            // below is not called here.
            if ((Object)race == (Object)null)
                return false;
            return (this == race);
        }
        public override int GetHashCode()
        {
            // RaceId also has to match for == to be true, so runs that compare equal always share
            // a hash code.
            return RaceId.GetHashCode();
        }
		public static bool operator ==(Race race1, Race race2)
		{
            if (Object.ReferenceEquals(race1, race2))
                return true;
            if (Object.ReferenceEquals(race1, null) && Object.ReferenceEquals(race2, null))
                return true;
            // Once the identical and both-null cases are handled, exactly one null operand gives
            // false.
            if (Object.ReferenceEquals(race1, null) || Object.ReferenceEquals(race2, null))
                return false;
			// Times match within 2 ms and distances within 1 cm, while goal time, ids, comments
			// and login must match exactly; AltitudeLoss, splits and positions are not compared.
			return race1.Course == race2.Course &&
				// 2 Milliseconds work as an equals tolerance
				race1.StartTime.Subtract (race2.StartTime).Duration() < TimeSpan.FromMilliseconds(2) &&
				race1.FinishTime.Subtract (race2.FinishTime).Duration() < TimeSpan.FromMilliseconds(2) &&
				race1.GoalTime == race2.GoalTime &&
				race1.RaceId == race2.RaceId &&
				race1.TargetRaceId == race2.TargetRaceId &&
				race1.Comments == race2.Comments &&
				Math.Abs(race1.ElapsedDistance.Subtract(race2.ElapsedDistance)
				.ToCentimeters().Value) < 1 &&
				Math.Abs(race1.AltitudeGain.Subtract(race2.AltitudeGain)
				.ToCentimeters().Value) < 1 &&
				race1.Login == race2.Login;
        }
        public static bool operator !=(Race race1, Race race2)
        {
            return !(race1 == race2);
        }
		public Race Copy()
		{
			Race race = new Race(this.Course);
			race.StartTime = this.StartTime;
			race.FinishTime = this.FinishTime;
			// The copy's goal is this run's elapsed time, not its GoalTime, and its RaceId comes
			// fresh from the constructor, so the copy never compares equal to this run.
			race.GoalTime = this.FinishTime.Subtract (this.StartTime);
			return race;
		}
		#endregion

		#region data properties

		#region Serialization
		public string Login
		{
			get { return login; }
                        set { login = value; }  
		}
		public Guid TargetRaceId
		{
			get { return targetRaceId; }
			set { targetRaceId = value; }
		}
		#endregion
		/// <summary>
		/// Gives null when there is no course, and the unit and speed checks below then receive
		/// that null.
		/// </summary>
		public CourseCategory CourseCategory {get { return this.Course == null ? null : this.Course.CourseCategory;}}
		public Distance AltitudeGain
		{
			get 
			{
				if (Globals.EnglishUnits (CourseCategory))
					return altitudeGain.ToFeet ();
				else
					return altitudeGain.ToMeters ();
			}
			set { altitudeGain = value; }
		}
		public String AltitudeLossString
		{
			// The "#0.0 u" pattern prints one decimal followed by the unit, which follows the unit
			// chosen by AltitudeLoss.
			get { return this.AltitudeLoss.ToString("#0.0 u", CultureInfo.CurrentCulture); }
		}
		// This gets the current regime
		public Distance AltitudeLoss
		{
			get {
				if (Globals.EnglishUnits (CourseCategory))
					return altitudeLoss.ToFeet ();
				else
					return altitudeLoss.ToMeters (); 
			}
			set { altitudeLoss = value; }
		}
		public String AltitudeGainString
		{
			get { return this.AltitudeGain.ToString("#0.0 u", CultureInfo.CurrentCulture); }
		}
		public String PaceString
		{
			get 
			{ 
				// Globals.Speed picks between showing a speed such as km/h and showing a pace per
				// unit distance.
				if (Globals.Speed (CourseCategory))
					return this.AvgSpeed.ToString("#0.0 u", CultureInfo.CurrentCulture); 
				else
					return this.AvgPace.ToString(CultureInfo.CurrentCulture);
			}
		}
		public String GoalPaceString
		{
			get
			{ 
				if (Globals.Speed (this.CourseCategory))
					return this.GoalSpeed.ToString (); 
				else
					return this.GoalPace.ToString (CultureInfo.CurrentCulture);
			}
		}
		public String DistanceString
		{
			get { return this.ElapsedDistance.ToString("#0.0 u", CultureInfo.CurrentCulture); }
		}
		public Speed AvgSpeed
		{
			get
			{
				if (Globals.EnglishUnits (this.CourseCategory))
					return new Speed (this.elapsedDistance.ToStatuteMiles ().Value / this.ElapsedTime.TotalHours, SpeedUnit.StatuteMilesPerHour);
				else
					return new Speed (this.elapsedDistance.ToKilometers ().Value / this.ElapsedTime.TotalHours, SpeedUnit.KilometersPerHour);
			}
		}
		public Speed GoalSpeed
		{
			get 
			{ 
				if (Globals.EnglishUnits (this.CourseCategory))
					return new Speed (this.elapsedDistance.ToStatuteMiles ().Value / this.goalTime.TotalHours, SpeedUnit.StatuteMilesPerHour); 
				else
					return new Speed (this.elapsedDistance.ToKilometers ().Value / this.goalTime.TotalHours, SpeedUnit.KilometersPerHour);
			}
		}
		public Pace GoalPace
		{
			get
			{ 
				// Pace is built from GoalSpeed and inherits its units.
				return new Pace (GoalSpeed);
			}
		}
		public Pace AvgPace
		{
			get
			{
				return new Pace (AvgSpeed);
			}
		}
		public Distance ElapsedDistance
		{
			get
			{
				if (Globals.EnglishUnits (CourseCategory))
					return elapsedDistance.ToStatuteMiles ();
				else
					return elapsedDistance.ToKilometers ();
			}
			set { elapsedDistance = value; }
		}
		public Guid RaceId
		{
		     set { raceId = value; }
		     get { return raceId; }
		}
		#endregion

		#region constructors

		/// <summary>
		/// Chains to Race(Course) with the target's course field, or null without a target, then
		/// takes the target's id and its elapsed time as this run's goal.
		/// </summary>
		public Race(Race targetRace) : this (targetRace == null ? null : targetRace.course)
		{
			TargetRace = targetRace;
			if (targetRace != null) 

			{
				TargetRaceId = targetRace.RaceId;
				GoalTime = targetRace.ElapsedTime;
			}
			// An empty string is stored when the current user has no login.
			Login = (RootClass.Root.CurrentUser.Login == null) ? "" : RootClass.Root.CurrentUser.Login;
		}
		public Race(Course c)
		{
			course = c;
			splits = new Collection<Split> ();
			positions = new List<PositionNode> ();
			// Without a course the distance starts at Distance.Minimum; otherwise it is taken from
			// the course.
			ElapsedDistance = c == null ? Distance.Minimum : c.ElapsedDistance;
			RaceId = System.Guid.NewGuid ();
			targetRaceId = System.Guid.Empty;
			// Start and finish both get the same current time, so ElapsedTime starts at zero.
			FinishTime = DateTime.Now;
			StartTime = this.FinishTime;
			GoalTime = new TimeSpan ();
			AltitudeGain = new Distance ();
			Login = "";
		}

		#endregion

		#region remaining properties
		public Course Course
		{
			get { return course; }
			set { course = value; }
		}
		public Distance SplitDistance
		{
			get { return splitDistance; }
			set { splitDistance = value; }
		}
		public Collection<Split> Splits
		{
			get { return splits; }
		}
		public TimeSpan ElapsedTime
		{
			// Negative when FinishTime is set earlier than StartTime.
			get { return this.FinishTime - this.StartTime; }
		}
		public String ElapsedTimeString
		{
			get { return Utilities.TimeSpanString (ElapsedTime); }
		}
		public String GoalTimeString
		{
			get { return Utilities.TimeSpanString (GoalTime); }
		}
		public TimeSpan GoalTime
		{
			get { return goalTime; }
			set { goalTime = value; }
		}
		public String Comments
		{
			get
			{
				if (this.comments == null)
					return "";
				else
					return this.comments;
			}
			set
			{
				// A stored null is read back as an empty string by the getter.
				if (value == null)
					this.comments = null;
				else
				{
					if (value.Length > DataLayer.MaxCommentLength)
					{
						// Longer text is cut to the first DataLayer.MaxCommentLength characters.
						this.comments = value.Substring (0, DataLayer.MaxCommentLength);
					} else
						this.comments = value;
				}
			}
		}
		public List<PositionNode> Positions
		{
			get { return positions; }
		}
		public DateTime FinishTime
		{
			get { return this.finishTime; }
			set { this.finishTime = value; }
		}
		public DateTime StartTime
		{
			get { return this.startTime; }
			set { this.startTime = value; }
		}
		#endregion
		#region comparison

		/// <summary>
		/// A null argument gives -1, so this run sorts before null; otherwise shorter elapsed times
		/// come first, and an argument that is not a Race makes the cast throw
		/// InvalidCastException.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj == null)
				return -1;
			return this.ElapsedTime.CompareTo (((Race) obj).ElapsedTime);
		}

		#endregion
	}

}
