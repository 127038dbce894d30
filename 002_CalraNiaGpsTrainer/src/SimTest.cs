/*
 * Replays a recorded GPS file to check course learning and race playback against what is stored.
 * SimulateCourse signs in, copies its arguments into the instance fields, hooks DetectStartStop to
 * the GPS position events and starts playback. It then polls until the run state reports the race
 * complete or playback stops. DetectStartStop shares those fields: it starts the course when the
 * start position is crossed and finishes it after the set number of finish crossings, noting both
 * times. Afterwards SimulateCourse requires exactly one stored race whose start and finish times
 * match the noted ones. SimulateRace replays an existing course against its first race.
 */
namespace CalraNia.GpsTrainer
{
	using System;
    using System.Data.SqlServerCe;
    using System.Xml.Serialization;
    using System.Threading;
    using GeoFramework;
	
	public class SimTest
	{
        /// <summary>
        /// Lap count handed to StartCourse when the start crossing is found.
        /// </summary>
        int laps;
        /// <summary>
        /// Countdown of finish crossings still needed; the course finishes on the counted crossing
        /// that brings it to zero.
        /// </summary>
        int numFinishPasses;
        string courseName;
        string comment;
        /// <summary>
        /// start and finish are the target positions given to InterpolatePosition; prev is the fix
        /// before the current one.
        /// </summary>
        Position start = null;
        Position finish = null;
        Position prev = null;
        /// <summary>
        /// DateTime.MinValue marks a time not yet set; for prevFinishTime it means no finish
        /// crossing has been counted.
        /// </summary>
        DateTime prevTime = DateTime.MinValue;
        DateTime startTime = DateTime.MinValue;
        DateTime finishTime = DateTime.MinValue;
        DateTime prevFinishTime = DateTime.MinValue;

        
        public SimTest()
		{
        }

        /// <summary>
        /// Handles PositionChanged. A crossing test needs two fixes, so while waiting for the start
        /// the first fix only seeds prev; prev and prevTime then advance on every fix.
        /// </summary>
        void DetectStartStop(object sender, PositionEventArgs e)
        {
            Position p = e.Position;
            if (Globals.CurrentRunState.CurrentState == State.WaitingForStart)
            {
                if (prev != null)
                {
                    // A crossing is tested on the segment from the previous fix to this one, so
                    // the first fix after a reset can never start the course.
                    if (Utilities.InterpolatePosition(prev, p, start, prevTime, e.PositionTimeStamp) != DateTime.MinValue)
                    {
                        // Keeps the local time of the fix at which the crossing was seen; this is
                        // later compared with the stored race's StartTime.
                        startTime = e.PositionTimeStamp.ToLocalTime();
                        Globals.CurrentRunState.StartCourse(courseName, comment, CourseCategory.Default, laps, startTime);
                    }
                }
                prev = p;
                prevTime = e.PositionTimeStamp;
            }

            else if (Globals.CurrentRunState.CurrentState == State.Learning)
            {
                // prev needs no null check here, because the waiting branch set it on the fix that
                // started the course.
                if (Utilities.InterpolatePosition(prev, p, finish, prevTime, e.PositionTimeStamp) != DateTime.MinValue)
                {
                    // Crossings within 10 s of the last counted one are ignored. Example: counted
                    // at 100 s, a hit at 105 s is skipped, one at 112 s counts and becomes the new
                    // reference.
                    if ((prevFinishTime == DateTime.MinValue) || (e.PositionTimeStamp.Subtract(prevFinishTime).TotalSeconds > 10))
                    {
                        prevFinishTime = e.PositionTimeStamp;
                        // With two finish passes the first counted crossing leaves 1 and the
                        // second reaches 0. A start value of 0 or less goes negative and never
                        // equals 0.
                        numFinishPasses--;
                        if (numFinishPasses == 0)
                        {
                            finishTime = e.PositionTimeStamp.ToLocalTime();
                            // The flag is set first and then the run state is asked to finish the
                            // course.
                            Globals.CurrentRunState.FinishCourseNow = true;
                            Globals.CurrentRunState.FinishCourseIfNeeded();
                        }
                    }
                }
                prev = p;
                prevTime = e.PositionTimeStamp;
            }
        }

        /// <summary>
        /// Returns null when sign-in fails, the course has no races, or playback stops before the
        /// race completes; otherwise it returns the race that was replayed.
        /// </summary>
        public static Race SimulateRace(string login, string password, string courseName, String simFile)
        {
            // The data layer is closed and the root refilled so that sign-in runs for the user
            // given here.
            DataLayer.Close(); 
            RootClass.Root.CurrentUser.Login = login;
			RootClass.Root.CurrentUser.Password = password;				
            RootClass.FillRoot();

            if (DataLayer.SignIn(login, password) == null)
                return null;

            /// Simulate the file 
            Globals.Simulate = new Simulate(Globals.Gps,  Globals.CurrentRunState, simFile);
			Course course = DataLayer.FindCourseDefinition(courseName);
           
			RaceList races = DataLayer.Races(course);
			if (races.Count < 1)
				return null;

			// The first stored race of the course is the one raced against.
			Race race =  Globals.CurrentRunState.StartRace(races[0]);         
			Globals.CurrentRunState.SetReadyToRace();
			Globals.Simulate.Start();
			// Polls every 100 ms; either the race completing or playback ending stops the wait.
			while(true)
			{            
				if (Globals.CurrentRunState.RaceCompleted)
					break;
				if (!Globals.Simulate.IsRunning)
					break;
				Thread.Sleep(100);
			}
			// GPS is stopped in both cases before the result is chosen.
			Globals.StopGps();
            if (Globals.CurrentRunState.RaceCompleted)
			    return race;
            else
				return null;
        }
		
	/// Test 
		public Course SimulateCourse(string login, string password, string pCourseName, string pComment, string simFile, Position pStart, Position pFinish)
		{
			// Defaults: no laps and a single finish crossing.
			return SimulateCourse(login, password, pCourseName, pComment, simFile, pStart, pFinish, 0, 1);
		}

        /// <summary>
        /// Records a new course from the file and returns it. Returns null if sign-in fails or the
        /// course name already exists, and throws if the stored race count or times disagree with
        /// what DetectStartStop saw.
        /// </summary>
        public Course SimulateCourse(string login, string password, string pCourseName, string pComment, string simFile, Position pStart, Position pFinish, int pLaps, int pNumFinishPasses)
        {
            DataLayer.Close(); 
            RootClass.Root.CurrentUser.Login = login;
			RootClass.Root.CurrentUser.Password = password;		
			RootClass.FillRoot();
            if (DataLayer.SignIn(login, password) == null)
                return null;

			courseName	= pCourseName;
			start		= pStart;
			finish		= pFinish;
			comment		= pComment;
            laps        = pLaps;
            numFinishPasses = pNumFinishPasses; 
            // The crossing state is cleared so that fixes from an earlier run on this instance
            // cannot count.
            prev = null;
            prevTime = DateTime.MinValue;
            prevFinishTime = DateTime.MinValue;
            /// Check if course already exists
            if (DataLayer.FindCourseDefinition(courseName) != null)
                return null;


            // The handler is attached only after the early returns, so returning null leaves no
            // subscription behind.
            Globals.Gps.PositionChanged += new PositionEventHandler(DetectStartStop);
            Globals.CurrentRunState.Reset(); 
            /// Simulate the file 
            try
            { 
                // Playback is created with the same GPS object the handler listens to, so replayed
                // fixes reach DetectStartStop.
                Globals.Simulate = new Simulate(Globals.Gps, Globals.CurrentRunState, simFile);
                Globals.Simulate.Start();
                while (true)
                {
                    if (Globals.CurrentRunState.RaceCompleted)
                        break;
                    if (!Globals.Simulate.IsRunning)
                        break;
                    Thread.Sleep(100);
                }
            }

            finally
            {
                // The handler is removed and playback disposed even when the wait loop throws.
                Globals.Gps.PositionChanged -= new PositionEventHandler(DetectStartStop);
                Globals.Simulate.Dispose();
            }
            Globals.StopGps();
            /// Find race just completed
            Course course = DataLayer.FindCourseDefinition(courseName);
            RaceList races = DataLayer.Races(course);
            // Only the race recorded by this run should exist for a new course.
            if (races.Count != 1)
                throw new InvalidOperationException("Incorrect number of races" + races.Count);
            // Times must agree within 3.34 ms either way. Example: a stored start 2 ms after the
            // noted one passes, 4 ms fails.
            if (Math.Abs(startTime.Subtract(races[0].StartTime).TotalMilliseconds) > 3.34)
                throw new InvalidOperationException("Start time is incorrect " + startTime.Subtract(races[0].StartTime).TotalMilliseconds  );
            if (Math.Abs(finishTime.Subtract(races[0].FinishTime).TotalMilliseconds) > 3.34)
                throw new InvalidOperationException("Finish time is incorrect " + finishTime.Subtract(races[0].FinishTime).TotalMilliseconds );
            return course; 
        }
	}
}
