/*
 * Unit checks of the rules the jobs rest on: settings defaults, Course and Race display strings,
 * Pace, the distance and announcement trackers, altitude gain, and the turn and waypoint
 * detectors. Each test runs under the invariant culture with the settings kept by
 * Shared.DefaultSettings, and Dispose restores both. TurnDetector and WaypointDetector are created
 * by reflection and driven through Shared.Call with waypoints built by Fix at whole-second offsets
 * from T0. Sport adds a category to the root when none is there, so courses can be built with no
 * database.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using GeoFramework;
using Xunit;
using static CalraNia.GpsTrainer.Tests.Shared;

namespace CalraNia.GpsTrainer.Tests
{
	/// <summary>
	/// The rules the jobs rest on (issue 3): settings, a course's and a race's strings, pace, the
	/// announcement trackers and the turn and waypoint detectors.
	/// </summary>
	public class RulesTests : IDisposable
	{
		/// <summary>
		/// A fixed base time, so every test timestamp is a whole offset from the same point.
		/// </summary>
		private static readonly DateTime T0 = new DateTime(2024, 5, 1, 10, 0, 0);
		private readonly string savedSettings;
		private readonly CultureInfo savedCulture = Thread.CurrentThread.CurrentCulture;

		public RulesTests()
		{
			// The invariant culture uses a point as the decimal mark, which the string assertions
			// expect.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			savedSettings = Shared.DefaultSettings();
		}

		public void Dispose()
		{
			Shared.RestoreSettings(savedSettings);
			Thread.CurrentThread.CurrentCulture = savedCulture;
		}

		/// <summary>
		/// The sport by name, added to the root's categories when no database has filled them.
		/// </summary>
		private static CourseCategory Sport(string name)
		{
			if (RootClass.Root.CourseCategories.Find(name) == null)
				RootClass.Root.CourseCategories.Add(new CourseCategory(2000 + name.Length, name));
			return RootClass.Root.CourseCategories.Find(name);
		}

		private static Course NewCourse(string sport, double km)
		{
			// The second distance is the altitude gained, 1.5 km here. 1500 m is 4921.3 ft, as the
			// string test below shows.
			return new Course("Loop", Guid.NewGuid(), Distance.FromKilometers(km), Distance.FromKilometers(1.5),
				Distance.FromKilometers(0.5), Sport(sport).Key, "", "demo", 0, false);
		}

		private static Waypoint Fix(Position p, double heading, double metres, int second)
		{
			// Every waypoint is at 100 m altitude and of type Continue. Only the position,
			// heading, distance and time vary.
			return new Waypoint(Guid.Empty, T0.AddSeconds(second), p, new Altitude(Distance.FromMeters(100)),
				new Azimuth(heading), Distance.FromMeters(metres), WaypointType.Continue);
		}

		[Fact]
		public void SettingsReadWithoutAFileStartFromTheDefaults()
		{
			// Set to a value other than the default first, so the assertion shows that Read reset
			// it.
			Globals.DefaultSport = "Rowing";
			File.Delete(Shared.SettingsFile);
			Globals.Settings.Read();
			Assert.Equal("Cycling", Globals.DefaultSport);
		}

		[Fact]
		public void CourseAndRaceStringsFollowTheSportsUnitsAndSpeedOrPace()
		{
			Course loop = NewCourse("Cycling", 5);
			// Cycling shows English units: 5 km is 3.1 mi and 1500 m is 4921.3 ft. Rowing shows
			// the same gain in metres, so the sport decides the units.
			Assert.Equal("3.1 mi", loop.ElapsedDistanceString);
			Assert.Equal("4921.3 ft", loop.AltitudeGainedString);
			Assert.Equal("1500.0 m", NewCourse("Rowing", 5).AltitudeGainedString);

			Race ride = new Race(NewCourse("Cycling", 10));
			ride.FinishTime = ride.StartTime.AddMinutes(30);
			Assert.Equal("6.2 mi", ride.DistanceString);
			// 10 km in 30 min is 20 km/h, shown as 12.4 mph for cycling, which shows speed. Rowing
			// shows pace: 30 min over 10 km is 03:00 per km, and the 40 min goal gives 04:00.
			Assert.Equal("12.4 mph", ride.PaceString);

			Race row = new Race(NewCourse("Rowing", 10));
			row.FinishTime = row.StartTime.AddMinutes(30);
			row.GoalTime = TimeSpan.FromMinutes(40);
			Assert.Equal("10.0 km", row.DistanceString);
			Assert.Equal("00:30:00", row.ElapsedTimeString);
			Assert.Equal("03:00 mpk", row.PaceString);
			Assert.Equal("04:00 mpk", row.GoalPaceString);
		}

		[Fact]
		public void PaceFromASpeedIsTimePerMileOrKilometre()
		{
			// 7.5 mph is 8 minutes a mile and 12 km/h is 5 minutes a km. 60/4.9999 km/h is 4.9999
			// minutes, shown as 05:00 rather than 04:60, and a speed of zero shows the cap 59:59.
			Assert.Equal("08:00 mpm", new Pace(Speed.FromStatuteMilesPerHour(7.5)).ToString(CultureInfo.InvariantCulture));
			Assert.Equal("05:00 mpk", new Pace(new Speed(12, SpeedUnit.KilometersPerHour)).ToString(CultureInfo.InvariantCulture));
			Assert.Equal("05:00 mpk", new Pace(new Speed(60 / 4.9999, SpeedUnit.KilometersPerHour)).ToString(CultureInfo.InvariantCulture));
			Assert.Equal("59:59 mpk", new Pace(Speed.AtRest).ToString(CultureInfo.InvariantCulture));
		}

		[Fact]
		public void DistanceTrackerAnnouncesEachIntervalOnceCountingUpOrDown()
		{
			// Counting up by 0.5 km: the first update only sets where counting starts. 1.4 km
			// stays in the interval from 1.0, 1.5 km reaches a new one, 2.7 km passes 2.0 and 2.5
			// and is announced once, and 2.9 km stays in the same interval.
			DistanceTracker up = new DistanceTracker(Distance.FromKilometers(0.5), true);
			Assert.False(up.Update(Distance.FromKilometers(1.3)));
			Assert.False(up.Update(Distance.FromKilometers(1.4)));
			Assert.True(up.Update(Distance.FromMeters(1500)));
			Assert.True(up.Update(Distance.FromKilometers(2.7)));
			Assert.False(up.Update(Distance.FromKilometers(2.9)));

			// Counting down, 1.0 km and then 0.2 km each enter a new interval, while 1.1 km and
			// 0.1 km stay in the one already announced.
			DistanceTracker down = new DistanceTracker(Distance.FromKilometers(0.5), false);
			Assert.False(down.Update(Distance.FromKilometers(1.3)));
			Assert.False(down.Update(Distance.FromKilometers(1.1)));
			Assert.True(down.Update(Distance.FromMeters(1000)));
			Assert.True(down.Update(Distance.FromKilometers(0.2)));
			Assert.False(down.Update(Distance.FromKilometers(0.1)));
		}

		[Fact]
		public void TrackerInDistModeGivesTheAverageSpeedSinceTheLastAnnouncement()
		{
			// Distance mode every 1 km: 0.6 km after 3 min is silent. 1 km after 6 min is
			// announced with an average of 10 km/h, which is 06:00 per km.
			Globals.SetTracker("RulesKm", Distance.FromKilometers(1));
			Tracker km = new Tracker("RulesKm");
			Assert.False(km.Update(State.Learning, Distance.FromKilometers(0), T0));
			Assert.False(km.Update(State.Learning, Distance.FromKilometers(0.6), T0.AddMinutes(3)));
			Assert.True(km.Update(State.Learning, Distance.FromKilometers(1), T0.AddMinutes(6)));
			Assert.Equal("06:00 mpk", new Pace(km.AvgSpeed).ToString(CultureInfo.InvariantCulture));

			Globals.SetTracker("RulesMile", Distance.FromStatuteMiles(1));
			Tracker mile = new Tracker("RulesMile");
			Assert.False(mile.Update(State.Racing, Distance.FromStatuteMiles(0), T0));
			Assert.True(mile.Update(State.Racing, Distance.FromStatuteMiles(1), T0.AddMinutes(8)));
			Assert.Equal("08:00 mpm", new Pace(mile.AvgSpeed).ToString(CultureInfo.InvariantCulture));

			// 5280 ft is one statute mile, so 8 minutes gives 7.5 mph, checked to two decimals.
			Globals.SetTracker("RulesFeet", Distance.FromFeet(5280));
			Tracker feet = new Tracker("RulesFeet");
			Assert.False(feet.Update(State.Racing, Distance.FromFeet(0), T0));
			Assert.True(feet.Update(State.Racing, Distance.FromFeet(5280), T0.AddMinutes(8)));
			Assert.Equal(7.5, feet.AvgSpeed.ToStatuteMilesPerHour().Value, 2);
		}

		[Fact]
		public void TrackerInTimeModeAnnouncesEachPeriodOnItsFirstPhase()
		{
			// One-minute time mode: 59.6 s is announced as the first minute, and 90 s is silent
			// inside that minute. 190 s, in the fourth minute, is announced, and 235 s in the same
			// minute is silent.
			Globals.SetTracker("RulesTime", TimeSpan.FromMinutes(1));
			Tracker t = new Tracker("RulesTime");
			Distance d = Distance.FromKilometers(1);
			Assert.False(t.Update(State.Learning, d, T0));
			Assert.True(t.Update(State.Learning, d, T0.AddSeconds(59.6)));
			Assert.False(t.Update(State.Learning, d, T0.AddSeconds(90)));
			Assert.True(t.Update(State.Learning, d, T0.AddSeconds(190)));
			Assert.False(t.Update(State.Learning, d, T0.AddSeconds(235)));
		}

		[Fact]
		public void TrackerIsSilentWhenIdleOrWithinTheMuteDistanceOfTheFinish()
		{
			Globals.SetTracker("RulesMute", Distance.FromKilometers(1));
			Tracker t = new Tracker("RulesMute");
			Distance far = Distance.FromKilometers(5);
			// After the first update, 30 m from the finish mutes the 1 km announcement, and
			// WaitingForGps is silent too. The same update with the finish far away is still
			// announced, so silenced updates do not use up the announcement.
			Assert.False(t.Update(State.Racing, Distance.FromKilometers(0), T0, far));
			Assert.False(t.Update(State.Racing, Distance.FromKilometers(1), T0.AddMinutes(5), Distance.FromMeters(30)));
			Assert.False(t.Update(State.WaitingForGps, Distance.FromKilometers(1), T0.AddMinutes(5), far));
			Assert.True(t.Update(State.Racing, Distance.FromKilometers(1), T0.AddMinutes(5), far));
		}

		[Fact]
		public void AltitudeGainTrackerCountsOnlyStepsAboveTheHysteresis()
		{
			// The climb from 100 m to 104 m counts 4 m of gain, and the drop to 99 m counts 5 m of
			// loss.
			AltitudeGainTracker agt = new AltitudeGainTracker();
			agt.Update(Distance.FromMeters(100));
			agt.Update(Distance.FromMeters(102));
			agt.Update(Distance.FromMeters(104));
			AltitudeGainLoss agl = agt.Update(Distance.FromMeters(99));
			Assert.Equal(Distance.FromMeters(4), agl.Gain);
			Assert.Equal(Distance.FromMeters(5), agl.Loss);
		}

		[Theory]
		[InlineData(90, WaypointType.TurnRight)]
		[InlineData(270, WaypointType.TurnLeft)]
		[InlineData(180, WaypointType.TurnAround)]
		public void TurnDetectorPutsTheTurnAtTheCorner(double newHeading, WaypointType expected)
		{
			// TurnDetector is looked up by name in the program's assembly and created by
			// reflection, since the test does not reference it directly.
			object detector = Activator.CreateInstance(typeof(Course).Assembly.GetType("CalraNia.GpsTrainer.TurnDetector"));
			Position start = new Position(new Latitude(45), new Longitude(7));
			Position corner = start.TranslateTo(new Azimuth(0), Distance.FromMeters(100));
			Speed jog = new Speed(10, SpeedUnit.KilometersPerHour);
			Waypoint turn = null;
			// Eleven positions 10 m apart heading north, 4 s apart, reach the corner 100 m along.
			// Up to five more follow the new heading, stopping at the first turn the detector
			// returns.
			for (int i = 0; i <= 10 && turn == null; i++)
				turn = (Waypoint)Call(detector, "Update", Fix(start.TranslateTo(new Azimuth(0), Distance.FromMeters(10 * i)), 0, 10 * i, 4 * i), jog);
			for (int i = 1; i <= 5 && turn == null; i++)
				turn = (Waypoint)Call(detector, "Update", Fix(corner.TranslateTo(new Azimuth(newHeading), Distance.FromMeters(10 * i)), newHeading, 100 + 10 * i, 40 + 4 * i), jog);

			Assert.NotNull(turn);
			Assert.Equal(expected, turn.WaypointType);
			// The turn must be placed within 5 m of the corner, not where the change of heading
			// was noticed.
			Assert.True(turn.Position.DistanceTo(corner, true).ToMeters().Value < 5);
		}

		[Fact]
		public void WaypointDetectorFiresOnceWhenTheFixesCrossTheWaypoint()
		{
			Position target = new Position(new Latitude(45), new Longitude(7));
			Waypoint wp = Fix(target, 0, 200, 0);
			// WaypointDetector is created by reflection with the waypoint and a zero time span,
			// and its event is hooked through reflection as well.
			object detector = Activator.CreateInstance(typeof(Course).Assembly.GetType("CalraNia.GpsTrainer.WaypointDetector"), wp, TimeSpan.Zero);
			int fired = 0;
			TimeSpan at = TimeSpan.Zero;
			detector.GetType().GetEvent("WaypointDetectedEvent").AddEventHandler(detector,
				new EventHandler<WaypointDetectorEventArgs>(delegate(object s, WaypointDetectorEventArgs e) { fired++; at = e.ElapsedTime; }));
			Speed run = new Speed(14.4, SpeedUnit.KilometersPerHour);
			Distance detour = Globals.CurrentRunState.DetourDistance;
			// The detour distance is zeroed, so the crossing alone decides, and it is restored in
			// finally.
			Globals.CurrentRunState.DetourDistance = Distance.FromMeters(0);
			try
			{
				// Positions 30 m and 10 m south, then 10 m and 30 m north, 5 s apart at 14.4 km/h,
				// which is 4 m/s. From 10 m south at 5 s, the remaining 10 m take 2.5 s, so the
				// event is expected at 7.5 s.
				Assert.False((bool)Call(detector, "Approach", target.TranslateTo(new Azimuth(180), Distance.FromMeters(30)), new Azimuth(0), run, T0, T0, Distance.FromMeters(170)));
				Assert.False((bool)Call(detector, "Approach", target.TranslateTo(new Azimuth(180), Distance.FromMeters(10)), new Azimuth(0), run, T0.AddSeconds(5), T0, Distance.FromMeters(190)));
				Assert.True((bool)Call(detector, "Approach", target.TranslateTo(new Azimuth(0), Distance.FromMeters(10)), new Azimuth(0), run, T0.AddSeconds(10), T0, Distance.FromMeters(210)));
				// Approach keeps returning true after the crossing, but the event must not fire a
				// second time.
				Assert.True((bool)Call(detector, "Approach", target.TranslateTo(new Azimuth(0), Distance.FromMeters(30)), new Azimuth(0), run, T0.AddSeconds(15), T0, Distance.FromMeters(230)));
				// The crossing's detour stays once the countdown thread, joined above, has ended.
				Assert.Equal(0, Globals.CurrentRunState.DetourDistance.ToMeters().Value, 1);
			}
			finally
			{
				Globals.CurrentRunState.DetourDistance = detour;
			}
			Assert.Equal(1, fired);
			Assert.Equal(7.5, at.TotalSeconds, 1);
		}

		[Fact]
		public void CoursesAndRunsFurtherOrHigherThanTheFirstCompareUnequal()
		{
			Course loop = NewCourse("Rowing", 5);
			Course longer = new Course(loop.Name, loop.CourseId, Distance.FromKilometers(10), Distance.FromKilometers(1.5),
				Distance.FromKilometers(0.5), loop.CourseCategoryKey, "", "demo", 0, false);
			Course higher = new Course(loop.Name, loop.CourseId, Distance.FromKilometers(5), Distance.FromKilometers(2),
				Distance.FromKilometers(0.5), loop.CourseCategoryKey, "", "demo", 0, false);
			// The same name and id with a different distance or altitude gained must make the
			// courses unequal.
			Assert.False(loop.Equals(longer));
			Assert.False(loop.Equals(higher));

			Race run = new Race(loop);
			Race marathon = new Race(loop);
			marathon.RaceId = run.RaceId;
			marathon.StartTime = run.StartTime;
			marathon.FinishTime = run.FinishTime;
			marathon.ElapsedDistance = Distance.FromKilometers(42);
			// Races with the same id and times differ when their distances differ, and compare
			// equal when nothing else differs.
			Assert.False(run.Equals(marathon));
			Assert.True(run.Equals(new Race(loop) { RaceId = run.RaceId, StartTime = run.StartTime, FinishTime = run.FinishTime }));
		}

		[Fact]
		public void TrackerResetRestartsThePeriodAtTheGivenStartTime()
		{
			Globals.SetTracker("RulesReset", TimeSpan.FromMinutes(1));
			Tracker t = new Tracker("RulesReset");
			Distance d = Distance.FromKilometers(1);
			Assert.False(t.Update(State.Learning, d, T0));
			// Reset restarts the one-minute period at 100 s. 130 s is 30 s into it and silent, and
			// 160 s completes the minute and is announced.
			t.Reset("RulesReset", T0.AddSeconds(100));
			Assert.False(t.Update(State.Learning, d, T0.AddSeconds(130)));
			Assert.True(t.Update(State.Learning, d, T0.AddSeconds(160)));
		}
	}
}
