/*
 * Turns navigation and training values into sequences of word tokens and plays recorded sounds.
 * Each Say overload reduces a number, distance, speed, pace, altitude, time or waypoint to tokens
 * such as "Point", digits and unit names. All of these end in Say(string), which passes the token
 * to the current run state's speech event. Globals.Verbose adds unit words and
 * Globals.HighResolution adds tenths of a second. Every phrase is built under one shared lock,
 * which the same thread may take again, so nested calls are fine and phrases from different
 * threads do not interleave.
 */
using System;
using System.Globalization;
using System.IO;
using GeoFramework;
namespace CalraNia.GpsTrainer
{
	public sealed class TextToSpeech
	{
		private TextToSpeech()
		{
		}

		/// <summary>
		/// Shared by every overload; Monitor locks are re-entrant, so an overload that calls others
		/// while holding it does not block itself.
		/// </summary>
		private static Object syncRoot = new Object();

		public static void Beep()
		{
			Say("Beep");
		}

		/// <summary>
		/// Plays the wave file named by the token, taken relative to the sound path; a waypoint
		/// token such as "12\20240101093000" therefore resolves to a file inside that course's
		/// folder.
		/// </summary>
		public static void InvokeSay(string word)
		{
			Sound.Play(Utilities.GetSoundPath + word + ".wav");
		}
	

		/// <summary>
		/// The token is not played here; it is handed to the run state's speech event.
		/// </summary>
		public static void Say(string word)
		{	
			lock(syncRoot)
			{
				try{
					Globals.CurrentRunState.OnSpeechChangedEvent(word);
				}finally{
			
				}
			}
		}

        public static void Say(Waypoint wp)
        {
            if (wp == null)
                return;

            // Per-waypoint recording name: the course id folder, then the timestamp formatted as
            // yyyyMMddhhmmss. When that file exists it is spoken in place of the generic cue word.
            string wavFileName =  wp.CourseId.ToString() + "\\" +
                string.Format("{0:yyyyMMddhhmmss}", wp.Timestamp);
            string fileAndPath = Utilities.GetSoundPath + wavFileName + ".wav";



            // A distance above zero means the waypoint is still ahead, so the distance is spoken
            // with the cue. At zero, turns give only a beep unless Globals.Debug is set, and a
            // finish says nothing. Waypoint types not listed here are silent.
            if (wp.WaypointType == WaypointType.Finish)
            {
                if (wp.DistanceToWaypoint.IsGreaterThan(Distance.FromKilometers(0)))
                    Say(wp.DistanceToWaypoint);
            }
            else if (wp.WaypointType == WaypointType.TurnRight)
            {
                if (wp.DistanceToWaypoint.IsGreaterThan(Distance.FromKilometers(0)))
                {
                    // The lock keeps the distance and the turn word together as one phrase.
                    lock (syncRoot)
                    {
                        Say(wp.DistanceToWaypoint);
                        if (File.Exists(fileAndPath))
                            Say(wavFileName);
                        else
                            Say("TurnRight");

                    }

                }
                else 
                    if (Globals.Debug)
                    {
                        if (File.Exists(fileAndPath))
                            Say(wavFileName);
                        else
                            Say("TurnRight");

                    }
                    else
                        Beep();
            }
            else if (wp.WaypointType == WaypointType.TurnLeft)
            {
                if (wp.DistanceToWaypoint.IsGreaterThan(Distance.FromKilometers(0)))
                {
                    lock (syncRoot)
                    {
                        Say(wp.DistanceToWaypoint);
                        if (File.Exists(fileAndPath))
                            Say(wavFileName);
                        else
                            Say("TurnLeft");
                    }
                }
                else 
                    if (Globals.Debug)
                    {
                        if (File.Exists(fileAndPath))
                            Say(wavFileName);
                        else
                            Say("TurnLeft");
                    }
                    else
                        Beep();
            }
            else if (wp.WaypointType == WaypointType.TurnAround)
            {
                // For turn-around, summit, feed zone and interval, the cue word comes before the
                // distance.
                if (wp.DistanceToWaypoint.IsGreaterThan(Distance.FromKilometers(0)))
                {
                    lock (syncRoot)
                    {
                        Say("TurnAround");
                        Say(wp.DistanceToWaypoint);

                    }
                }
                else
                    if (Globals.Debug)
                        Say("TurnAround");
                    else
                        Beep();

            }
            else if (wp.WaypointType == WaypointType.Summit)
            {
                if (wp.DistanceToWaypoint.IsGreaterThan(Distance.FromKilometers(0)))
                {
                    lock (syncRoot)
                    {
                        Say("Summit");
                        Say(wp.DistanceToWaypoint);
                    }
                }
                else
                    Say("Summit");
            }
            else if (wp.WaypointType == WaypointType.FeedZone)
            {
                if (wp.DistanceToWaypoint.IsGreaterThan(Distance.FromKilometers(0)))
                {
                    lock (syncRoot)
                    {
                        Say("FeedZone");
                        Say(wp.DistanceToWaypoint);

                    }
                }
                else
                    Say("FeedZone");
            }
            else if (wp.WaypointType == WaypointType.Announcement)
            {
                // Announcements have no generic word, so a missing recording is logged and nothing
                // is spoken.
                if (File.Exists(fileAndPath))
                    Say(wavFileName);
                else
                    Logging.LogErrors.Log("File " + fileAndPath + " not found.");
            }
            else if (wp.WaypointType == WaypointType.StartInterval)
            {
                if (wp.DistanceToWaypoint.IsGreaterThan(Distance.FromKilometers(0)))
                {
                    lock (syncRoot)
                    {

                        Say("Interval");
                        Say(wp.DistanceToWaypoint);
                    }

                }
                else
                    Say("StartBeep");
            }
        }

		public static void Say(Speed s)
		{
			lock(syncRoot)
			{
				// Only miles per hour is spoken in miles; every other unit is converted to
				// kilometres per hour.
				if (s.Units == SpeedUnit.StatuteMilesPerHour)
				{
					double milesPerHour = Math.Round(s.ToStatuteMilesPerHour().Value,1);
					// The tenths digit of the value rounded to one place: for 12.34 km/h the value
					// becomes 12.3 and the digit 3, so "12", "Point", "3" is spoken. A value under
					// 0.05 rounds to 0.0 and is spoken as "Zero".
					int lastDigit = (int) Math.Round((milesPerHour - Math.Floor(milesPerHour)) * 10);
					if(Math.Floor(milesPerHour) >= 1)
                    {
						Say((int) Math.Floor(milesPerHour));
						if(lastDigit > 0)
						{
							Say("Point");
							Say(lastDigit);
							if(Globals.Verbose)
								Say("MilesPerHour");
						}
                        else
                        {
                            if(Globals.Verbose)
								Say("MilesPerHour");
						}
					}
                    else
                    {
						if(lastDigit > 0)
						{
							Say("Point");
							Say(lastDigit);
							if(Globals.Verbose)
								Say("MilesPerHour");
						}
                        else
                        {
                            Say("Zero");
                            if(Globals.Verbose)
								Say("MilesPerHour");
						}
					}
				}
                else
                {
					double kilosPerHour  = Math.Round(s.ToKilometersPerHour().Value,1);
					int lastDigit = (int) Math.Round((kilosPerHour - Math.Floor(kilosPerHour)) * 10);
					if(Math.Floor(kilosPerHour) >= 1)
                    {
						Say((int) Math.Floor(kilosPerHour));
						if(lastDigit >0)
						{
							Say("Point");
							Say(lastDigit);
							if(Globals.Verbose)
								Say("KilosPerHour");
						}
                        else
                        {
							if(Globals.Verbose)
								Say("KilosPerHour");

						}
					}
                    else
                    {
						if(lastDigit > 0)
						{
							Say("Point");
							Say(lastDigit);
                            if (Globals.Verbose)
                                Say("KilosPerHour");
						}
                        else
                        {
                            Say("Zero");
                            if(Globals.Verbose)
								Say("KilosPerHour");

						}
					}
				}
			}
		}

		public static void Say(Pace p)
		{
			lock(syncRoot)
			{
				if(p==null)
					return ;
				// The pace is spoken to whole seconds whatever Globals.HighResolution holds, and
				// the flag is restored afterwards.
				bool hr = Globals.HighResolution;
				Globals.HighResolution = false;
				Say(p.ToTimeSpan());
				Globals.HighResolution = hr;
                // Verbose mode says "PerKilometer" or "PerMile" after the time; otherwise the unit
                // word is "MinutesPerKilo" or "MinutesPerMile".
                if (Globals.Verbose)
                {
                    if (p.Units == PaceUnit.MinPerKilo)
                        Say("PerKilometer");
                    else
                        Say("PerMile");
                }
                else
                {
                    if (p.Units == PaceUnit.MinPerKilo)
                        Say("MinutesPerKilo");
                    else
                        Say("MinutesPerMile");

                }
			}
		}

		public static void Say(Altitude a)
		{
			lock(syncRoot)
			{
				if(a==null)
					return ;
			
				// Rounds to the nearest ten before the multiply: 1234 becomes 123.4, then 123,
				// then 1230. Math.Round rounds a half to even, so 125 gives 120.
				int alt = (int) Math.Round(a.Distance.Value/10) * 10;
				if(alt == 0)
					Say("Zero");
				else
					Say(alt);
                if (Globals.Verbose)
                {
                    if (a.Distance.Units == DistanceUnit.Feet)
                        Say("Feet");
                    else if (a.Distance.Units == DistanceUnit.Meters)
                        Say("Meters");
                    else
                        Say("Beep");
				}

			}

		}

		/// <summary>
		/// Summary phrase: a start beep, then time, distance to one decimal and the interval,
		/// separated by half-second pauses. The beep and the first pause happen before the lock is
		/// taken.
		/// </summary>
		public static void Say(TimeSpan time, Distance d,TimeSpan interval)
		{
			Say("StartBeep");
			Utilities.Pause(500);
			lock(syncRoot)
			{
				
				Say("Time");
				Say(time);
				Utilities.Pause(500);
				Say("Distance");
				Say(Utilities.Round(d,1));
				Utilities.Pause(500);
				SayInterval(interval);
			}
		}

		public static void Say(Distance d)
		{
			lock(syncRoot)
			{
				if(d.Units == DistanceUnit.StatuteMiles)
				{
					// Miles are rounded to the nearest 0.05. For example 2.37 becomes 2.35, the
					// tenths digit 3 and the hundredths 5, spoken as "2", "Point", "3", "5".
					double miles = Math.Round(d.ToStatuteMiles().Value,2);
					miles = Math.Round(miles * 100 / 5) * 0.05;
					int lastDigit = (int) Math.Round((miles - Math.Floor(miles)) * 10,2);
					int lastTwoDigits = (int) Math.Round((miles - Math.Floor(miles) - lastDigit * 0.1) * 100,2);
					if(Math.Floor(miles) >= 1)
					{
						Say((int) Math.Floor(miles));
						if(lastDigit > 0 || lastTwoDigits >0)
						{
							Say("Point");
							Say(lastDigit);
							if(lastTwoDigits >0)
								Say(lastTwoDigits);
							if(Globals.Verbose)
								Say("Miles");
						}
						else
						{
							if(Globals.Verbose)
								if(Math.Floor(miles) == 1)
								{
									Say("Mile");
								}
								else
							
									Say("Miles");
							

						}
					}
					else
					{
						if(lastDigit > 0 || lastTwoDigits >0)
						{
							Say("Point");
							Say(lastDigit);
							if(lastTwoDigits >0)
								Say(lastTwoDigits);

							// Under one mile the verbose unit word is "Mile" whatever the
							// fraction.
							if(Globals.Verbose)
								Say("Mile");
						}
						else
						{
							Say("Zero");
							if(Globals.Verbose)
								Say("Miles");
						}
					}
				}
				else if(d.Units == DistanceUnit.Kilometers)
				{
					// From one kilometre up, a single decimal is spoken, so 3.46 becomes "3",
					// "Point", "5".
					double kilos = Math.Round(d.ToKilometers().Value,1);
					int lastDigit = (int) Math.Round((kilos - Math.Floor(kilos)) * 10);
					if(Math.Floor(kilos) >= 1)
					{
						Say((int) Math.Floor(kilos));
						if(lastDigit>0)
						{
							Say("Point");
							Say(lastDigit);
							if(Globals.Verbose)
								Say("Kilos");
						}
						else
						{
							if(Globals.Verbose)
								if(Math.Floor(kilos) == 1)
								{
									Say("Kilo");
								}
								else
							
									Say("Kilos");
							

						}
					}
					else
					{

						// Under one kilometre the value is spoken in metres: 0.43 km rounds to 0.4
						// and is spoken as 400.
						if(lastDigit>0)
						{
							Say(lastDigit *100);
							if(Globals.Verbose)
								Say("Meters");
						}
						else
						{
							// Below 0.05 km the hundredths are used: 0.04 km gives 4, spoken as 40
							// metres.
							double kilometers = Math.Round(d.ToKilometers().Value,2);
							int lastTwoDigits = (int) Math.Round((kilometers - Math.Floor(kilometers)) * 100);

							if(lastTwoDigits == 0)
								Say("Zero");
							else
								Say(lastTwoDigits * 10);

							if (Globals.Verbose)
								Say("Meters");
						}
					}
				}
				else if(d.Units == DistanceUnit.Feet)
				{
					// Feet and metres drop any fraction, and a distance in any other unit says
					// nothing.
					int feet = (int) d.Value;
					if(feet == 0)
						Say("Zero");
					else
						Say(feet);
					if(Globals.Verbose)
						Say("Feet");

				}
				else if(d.Units == DistanceUnit.Meters)
				{
					int meters = (int) d.Value;
					if(meters == 0)
						Say("Zero");
					else
						Say(meters);
					if(Globals.Verbose)
						Say("Meters");
				}
			}
		}

		/// <summary>
		/// Splits a number into tokens for the digits 0 to 20, the tens, the hundreds and "1000".
		/// For example 1250 gives Say(1), "1000", then 250 gives "200" and "50", and 345 gives
		/// "300", "40", "5".
		/// </summary>
		public static void Say(int n)
		{

			lock(syncRoot)
			{
				if(n <= 20)
					Say(n.ToString(CultureInfo.InvariantCulture));

				else if(n >= 1000)
				{
					// The thousands count is itself spoken recursively, so 21000 becomes "20",
					// "1", "1000".
					int thousand = n / 1000;
					Say(thousand);
					Say("1000");
					if(n % 1000 > 0)
						Say(n % 1000);
				}
				else if(n >= 100)
				{
					int hundred = (n/100) * 100;
					Say(hundred.ToString(CultureInfo.InvariantCulture));
					if(n % 100 == 0)
						return;
					else
						Say(n % 100);
				}
				else
				{
					int ten = (n/10) * 10;
					Say(ten.ToString(CultureInfo.InvariantCulture));
					int remainder = n % 10;
					if(remainder > 0)
						Say(remainder.ToString(CultureInfo.InvariantCulture));
				}

			}
		}

		public static void SayCheckpoint(TimeSpan ts)
		{
			// MinValue is treated as "no value", and returning here also avoids Negate, which
			// throws OverflowException for MinValue.
			if(ts == TimeSpan.MinValue)
				return;
			bool isNegative = false;
			// The magnitude is spoken, and the sign only picks "Ahead" or "Behind".
			if(ts.ToString().StartsWith("-"))
			{
				isNegative = true;
				ts = ts.Negate();
			}
			lock(syncRoot)
			{
				Say("CheckPoint");
				Say(ts);
				if(!isNegative)
					Say("Ahead");
				else
					Say("Behind");

			}
		}

		public static void SayInterval(TimeSpan ts)
		{
			if(ts == TimeSpan.MinValue)
				return;
			bool isNegative = false;
			if(ts.ToString().StartsWith("-"))
			{
				isNegative = true;
				ts = ts.Negate();
			}
			lock(syncRoot)
			{
				Say("Interval");
				Say(ts);
				if(!isNegative)
					Say("Ahead");
				else
					Say("Behind");

			}
		}

		/// <summary>
		/// Speaks a duration in clock style or, in verbose mode, with unit words. Only the Hours,
		/// Minutes and Seconds parts are read.
		/// </summary>
		public static void Say(TimeSpan ts)
		{
			int tenths;

			lock(syncRoot)
			{
				if(Globals.HighResolution)
				{

					// Adding 50 ms and then truncating to tenths rounds to the nearest tenth: 1.96
					// s becomes 2.01 s, which is 2 s and 0 tenths.
					ts = ts.Add(TimeSpan.FromMilliseconds(50));
					tenths = (int) ((double) ts.Milliseconds/100);

					if(ts.Hours == 0 && ts.Minutes == 0 && ts.Seconds == 0 && tenths == 0)
					{
						Say("Zero");
						if(Globals.Verbose)
							Say("Seconds");
						return;
					}

				}
				else
				{
							
					// Rounds to the nearest whole second: 59.6 s becomes 60.1 s, which is spoken
					// as one minute.
					ts = ts.Add(TimeSpan.FromSeconds(.5));
					if(ts.Hours == 0 && ts.Minutes == 0 && ts.Seconds == 0)
					{
						Say("Zero");
						if(Globals.Verbose)
							Say("Seconds");
						return;
					}

				}
				if( ts.Hours >= 1)
					{
						Say(ts.Hours);
						if(Globals.Verbose)
						{
							if(ts.Hours == 1)
								Say("Hour");
							else
								Say("Hours");
						}
						else
						{
							// Without unit words the minutes are padded like a clock: 1:05:30 is
							// spoken as "1", "0", "5", "30". At zero minutes a second "0" is added
							// and the minutes step below is skipped.
							if(ts.Minutes <= 9)
								Say(0);

							if(ts.Minutes == 0)
								Say(0);
						}
					}
				if(ts.Minutes >=1)
				{
					Say(ts.Minutes);
					if(Globals.Verbose)
					{
						if(ts.Minutes == 1)
							Say("Minute");
						else
							Say("Minutes");
					}
					
				}
				
				// A leading zero for seconds under ten once minutes or hours were spoken, so 2:07
				// is spoken as "2", "0", "7".
				if(((!Globals.Verbose && ts.Seconds <= 9) && (ts.Minutes >= 1 || ts.Hours >= 1)))
					Say(0);
				
				if(Globals.HighResolution)
				{
					// Tenths are taken again after the rounding added above.
					tenths =(int) ((double) ts.Milliseconds/100);
					if(ts.Seconds >=1)
						Say(ts.Seconds);
				
					else if(!Globals.Verbose && (ts.Hours >= 1 || ts.Minutes >= 1))
						Say(0);

					if(tenths > 0)
					{
						Say("Point");
						Say(tenths);

					}

					if(Globals.Verbose)
					{
						if((ts.Seconds >=1 || tenths > 0))
						{
							// The singular "Second" is used only for exactly one second with no
							// tenths.
							if(ts.Seconds == 1 && tenths == 0)
								Say("Second");
							else
							{
								Say("Seconds");
							}
						}
					}
					

				}else{
					if(Globals.Verbose)
					{
						if(ts.Seconds >=1)
						{
							Say(ts.Seconds);
							if(ts.Seconds == 1)
								Say("Second");
							else
								Say("Seconds");
						}
					}
					else
						Say(ts.Seconds);
				}
			}
		}
	}
}
