using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GeoFramework;
using System.Diagnostics;
using Microsoft.Win32;

namespace CalraNia.GpsTrainer {
	/// <summary>
	/// Summary description for Utilities.
	/// </summary>
	public sealed class Utilities {
		private Utilities() {

		}

		/// <summary>
		/// Finds the magnitude of two Position objects
		/// </summary>
		/// <param name="point1"> first Position object
		/// <param name="point2"> second Position object
		/// <returns> the magnitude</returns>
		private static double Magnitude(Position p1, Position p2) {
			// This is a planar distance in raw degrees with no cosine-of-latitude correction. It
			// is only used for ratios along a segment.
			return Math.Sqrt(Math.Pow(p2.Longitude.DecimalDegrees-p1.Longitude.DecimalDegrees, 2.0) + Math.Pow(p2.Latitude.DecimalDegrees-p1.Latitude.DecimalDegrees, 2.0));
		} // end Magnitude


		/// <summary>
		/// Rounds a distance to a significant value
		/// </summary>
		/// <param name="d">distance to round</param>
		/// <returns>rounded distance</returns>
		public static Distance Round(Distance d) {
			return Round(d, 2);
		}

		/// <summary>
		/// Rounds a distance up to a given number of digits
		/// </summary>
		/// <param name="d">distance to round</param>
		/// <param name="numDigits">significant digits after decimal</param>
		/// <returns>rounded distance</returns>
		public static Distance Round(Distance d, int numDigits) {

			// check for valid digits
			if (numDigits < 1 || numDigits > 19) {
				// When the digits are out of range, a debug build asserts and a release build
				// returns d unchanged.
				Debug.Assert(false, "Cannot round to " + numDigits + " digits", "Argument out of range (1-19)");
				return d;
			}
			
			// only round meters
			if (d.Units == DistanceUnit.Meters) {
	
				// Dividing by 10^numDigits and truncating to int rounds to a multiple of that
				// power. For example, 1234 m with 2 digits gives 12 * 100 = 1200 m. It does not
				// round to decimal places.
				double multiplier = Math.Pow(10, numDigits);
				return Distance.FromMeters((int)Math.Round(d.Value / multiplier) * multiplier);
				
			} else
				return d;
		} // end Round
		
		/// <summary>
		/// Waits for the given amount of time (with DoEvents) to allow events and key presses to process.
		/// </summary>
		/// <param name="milliSeconds">Amount of time to wait in milliseconds</param>
		public static void Pause(int milliSeconds) {
			// Integer division means anything under 100 ms waits not at all, and 250 ms waits 200
			// ms.
			for (int i=0; i<milliSeconds/100; i++) {
				Application.DoEvents();
				Thread.Sleep(100);
			}
		} // end Pause

		/// <summary>
		/// Finds the point where a line passing through prev and curr intersects a perpendicular line through target.
		/// </summary>
		/// <param name="prev"> the first point, the line passing through it and curr is drawn
		/// <param name="curr"> the second point, the line passing through prev and it is drawn 
		/// <param name="target"> the third point, the line passing through it at a perpendicular angle to the line passing
		///   through prev and curr is drawn; the intersection between these two lines is returned</param>
		public static Position Intersection(Position prev, Position curr, Position target) {
			if (prev == null)
				return Position.Empty;
			if (curr == null)
				return Position.Empty;
			if (target == null)
				return Position.Empty;

			if (target.Equals(prev))
				return prev;
			if (target.Equals(curr))
				return curr;

			double restLen = Magnitude(prev, curr);


			// This guards the division by restLen squared when prev and curr coincide.
			if (restLen < 0.00000001)
				return Position.Empty;
			
			// This is the dot product of (target - prev) with (curr - prev) over the squared
			// length. It gives the fraction along the segment where the perpendicular from target
			// lands, with 0 at prev and 1 at curr.
			double percentage = ((target.Longitude.DecimalDegrees-prev.Longitude.DecimalDegrees)*(curr.Longitude.DecimalDegrees-prev.Longitude.DecimalDegrees) +
				(target.Latitude.DecimalDegrees-prev.Latitude.DecimalDegrees)*(curr.Latitude.DecimalDegrees-prev.Latitude.DecimalDegrees))/Math.Pow(restLen, 2.0);

			// Projections before prev, or essentially on it, and those beyond curr count as no
			// intersection and return Empty.
			if (percentage < .00001 || percentage > 1)
				return Position.Empty;
				
			return new Position(new Longitude(prev.Longitude.DecimalDegrees+percentage*(curr.Longitude.DecimalDegrees-prev.Longitude.DecimalDegrees)),
				new Latitude(prev.Latitude.DecimalDegrees+percentage*(curr.Latitude.DecimalDegrees-prev.Latitude.DecimalDegrees)));
		} // end Intersection


		/// <summary>
		/// Projects targetPosition onto the line extending from prevPosition to curPosition
		/// </summary>
		public static Position Project(Position prev, Position curr, Position target) {
			if (prev == null)
				return Position.Empty;
			if (curr == null)
				return Position.Empty;
			if (target == null)
				return Position.Empty;

			if (target.Equals(prev))
				return prev;
			if (target.Equals(curr))
				return curr;

			double restLen = Magnitude(prev, curr);

			if (restLen < 0.00000001)
				return Position.Empty;
			
			// Unlike Intersection, the fraction is not limited, so the point may lie on the line
			// beyond either end.
			double percentage = ((target.Longitude.DecimalDegrees-prev.Longitude.DecimalDegrees)*(curr.Longitude.DecimalDegrees-prev.Longitude.DecimalDegrees) +
				(target.Latitude.DecimalDegrees-prev.Latitude.DecimalDegrees)*(curr.Latitude.DecimalDegrees-prev.Latitude.DecimalDegrees))/Math.Pow(restLen, 2.0);

			return new Position(new Longitude(prev.Longitude.DecimalDegrees+percentage*(curr.Longitude.DecimalDegrees-prev.Longitude.DecimalDegrees)),
				new Latitude(prev.Latitude.DecimalDegrees+percentage*(curr.Latitude.DecimalDegrees-prev.Latitude.DecimalDegrees)));
		} // end Project

		/// <summary>
		/// Tests whether the location of target is on the line segment from start to stop
		/// </summary>
		/// <param name="start"> the first point, the line passing through it and stop is drawn
		/// <param name="stop"> the second point, the line passing through start and it is drawn 
		/// <param name="target"> the third point to test
		public static bool Intersects(Position start, Position stop, Position target) {
			if (start == null)
				return false;
			if (stop == null)
				return false;
			if (target == null)
				return false;

			double minLatitude, maxLatitude, minLongitude, maxLongitude;

			// The test is a bounding box, not a check that target is on the line itself.
			minLatitude = Math.Min(start.Latitude.DecimalDegrees, stop.Latitude.DecimalDegrees);
			maxLatitude = Math.Max(start.Latitude.DecimalDegrees, stop.Latitude.DecimalDegrees);
			minLongitude = Math.Min(start.Longitude.DecimalDegrees, stop.Longitude.DecimalDegrees);
			maxLongitude = Math.Max(start.Longitude.DecimalDegrees, stop.Longitude.DecimalDegrees);

			return target.Latitude >= minLatitude && target.Latitude <= maxLatitude && target.Longitude >= minLongitude && target.Longitude <= maxLongitude;
		} // end Intersects

		/// <summary>
		/// Projects targetPosition onto the line extending from prevPosition to curPosition,
		/// and calculates the time at which you would have crossed the point onto the perpendicular line corresponding
		/// to the distanceAlongCourse measured from prevPosition to this crossing point (as a percentage of the
		/// distance between prevPosition and curPosition).  The time at which this occurred is the time elapsed since the
		/// previous gps measurement in [prevTime, curTime] == distanceAlongCourse / distance between
		/// the two gps measurements.
		/// </summary>
		/// <returns> DateTime.MinValue if crossing projection doesn't exist
		public static DateTime InterpolatePosition(Position prevPosition, Position curPosition, Position targetPosition,
			DateTime prevTime, DateTime curTime) {

			if (curPosition == null || prevPosition == null) {
				return DateTime.MinValue;
			}
			// find distances between waypoints
			double distPrevCur = prevPosition.DistanceTo(curPosition, true).ToMeters().Value;
			double distPrevTarget = prevPosition.DistanceTo(targetPosition, true).ToMeters().Value;
			double distTargetCur = curPosition.DistanceTo(targetPosition, true).ToMeters().Value;

			if (distPrevCur == 0) {
				return DateTime.MinValue;
			}

			if (distPrevTarget == 0) {
				return prevTime;
			}

			if (distTargetCur == 0) {
				return curTime;
			}

			// check if a projection exists
			if (distPrevCur+distTargetCur == distPrevTarget) {
				return DateTime.MinValue;
			}

			double radiansToDegrees = 57.29577951308232;

			// otherwise, check if the target position is between the two waypoints, and if not return closest waypoint time
			double cosTheta = (Math.Pow(distPrevCur, 2) + Math.Pow(distTargetCur, 2) - Math.Pow(distPrevTarget, 2))/(2.0*distPrevCur*distTargetCur);

			// Rounding can push the ratio just outside [-1,1], and Math.Acos returns NaN there, so
			// it is clamped first.
			if (cosTheta < -1.0)		// fix for rounding error in above calculation
				cosTheta = -1.0;
			if (cosTheta > 1.0)
				cosTheta = 1.0;

			Azimuth theta = new Azimuth(radiansToDegrees*Math.Acos(cosTheta));

			Position intersection = Intersection(prevPosition, curPosition, targetPosition);

			// && binds tighter than ||, so this is true for an acute angle with the target within
			// 30 m of the current fix, or for any projection lying within 30 m of the target. An
			// empty intersection still takes the second distance test.
			bool intersectionCloser = theta.DecimalDegrees < 90.0 && distTargetCur < 30.0 ||
				intersection.DistanceTo(targetPosition, true).ToMeters().Value < 30.0;

			// count is static and so is shared across all calls, including the recursive ones
			// below. It starts a 16-call countdown the first time the target is near but not yet
			// judged reached.
			if (distTargetCur < 40 && !intersectionCloser && count == 0)
				count = 16;

			if (count > 0) {
				// Setting count to 1 and then decrementing leaves it at zero, which ends any
				// countdown once the target is judged reached.
				if (intersectionCloser) {
					count = 1;
				}
				count--;
			}

			if (intersectionCloser) {

				// When the projection falls before prev or past curr, the segment is extended 40 m
				// back behind prev and the projection is tried again.
				if (intersection.IsEmpty) {
					Position newPrevPosition = Position.Empty;
					newPrevPosition = prevPosition.TranslateTo(curPosition.BearingTo(prevPosition), Distance.FromMeters(40));

					// fix for extrapolating too far, where intersection point is nowhere near the line segment
					intersection = Intersection(newPrevPosition, curPosition, targetPosition);

					if (intersection.IsEmpty)
						return prevTime;

					double ratio;

					if (distPrevCur == 0)
						ratio = 1;
					else
						// the projection lies behind prev, so the ratio of its distance to prev over prev to cur is negative
						ratio = -prevPosition.DistanceTo(intersection, true).ToMeters().Value/distPrevCur;

					TimeSpan timeSpan = curTime.Subtract(prevTime);

					// Ticks are scaled by the ratio, so -0.25 of a 4 s interval puts the crossing
					// 1 s before prevTime.
					DateTime result = prevTime.Add(new TimeSpan((long)Math.Round(timeSpan.Ticks*ratio)));

					if (result > curTime)		// sanity check for negative times
						throw new InvalidOperationException("InterpolatePosition");

					return result;
				} else {
					double ratio;
					if (distPrevCur == 0)
						ratio = 1;
					else
						ratio = prevPosition.DistanceTo(intersection, true).ToMeters().Value/distPrevCur;

					TimeSpan timeSpan = curTime.Subtract(prevTime);

					DateTime result = prevTime.Add(new TimeSpan((long)Math.Round(timeSpan.Ticks*ratio)));

					if (result > curTime)		// sanity check for negative times
						throw new InvalidOperationException("InterpolatePosition");

					return result;
				}
			} else {
				// This halves the segment recursively until a piece is 15 m or shorter, so the
				// recursion depth is bounded by log2(distance/15). The time at the midpoint is
				// assumed to be halfway through the interval.
				if (distPrevCur > 15)
				{
					// do binary search, find midpoint of cosTheta to determign side of the peak to apply binary search to
					Position midpoint = prevPosition.TranslateTo(prevPosition.BearingTo(curPosition), new Distance(distPrevCur/2, DistanceUnit.Meters));
					DateTime midpointTime = prevTime.Add(TimeSpan.FromTicks((curTime.Ticks - prevTime.Ticks) / 2));

					DateTime result = InterpolatePosition(prevPosition, midpoint, targetPosition, prevTime, midpointTime);

					if (result > curTime)		// sanity check for negative times
						throw new InvalidOperationException("InterpolatePosition");

					// The first half is searched first, and the second half is searched only when
					// the first half found nothing.
					if (result == DateTime.MinValue)
						result = InterpolatePosition(midpoint, curPosition, targetPosition, midpointTime, curTime);

					if (result > curTime)		// sanity check for negative times
						throw new InvalidOperationException("InterpolatePosition");

					return result;
				}
				else
				 	return DateTime.MinValue;
			}
		} // end InterpolatePosition

		/// <summary>
		/// Calculates the difference between two azimuths in the range [0,360]
		/// </summary>
		/// <param name="az"> the first azimuth
		/// <param name="bz"> the second azimuth
		/// <returns> returns abs(az-bz)
		public static Azimuth Difference(Azimuth az, Azimuth bz) {
			double degrees = az.DecimalDegrees;
			double other = bz.DecimalDegrees;

			// When the raw gap exceeds 180, both headings are shifted by 180 so the wrap at 0/360
			// lies between them. For example, 350 and 10 become 170 and 190, which gives 20.
			if (Math.Abs(degrees-other) > 180) {
				degrees = (degrees+180)%360;
				other = (other+180)%360;
			}

			return new Azimuth(Math.Abs(degrees-other));
		} // end Difference


		/// <summary>
		/// Determines if the change from az to bz in the range [0,360] is a left or right
		/// </summary>
		/// <param name="az"> the first azimuth
		/// <param name="bz"> the second azimuth
		/// <returns> returns WaypointType.TurnRight or WaypointType.TurnLeft</returns>
		public static WaypointType GetDirection(Azimuth az, Azimuth bz) {
			double degrees = az.DecimalDegrees;
			double other = bz.DecimalDegrees;

			if (Math.Abs(degrees-other) > 180) {
				degrees = (degrees+180)%360;
				other = (other+180)%360;
			}
			
			// This compares the headings after the same 180 shift as Difference, so 350 to 10
			// counts as a right turn.
			if (other > degrees)
				return WaypointType.TurnRight;
			else
				return WaypointType.TurnLeft;
		}

		/// <summary>
		/// Calculates the average of three given azimuths, taking care of edge conditions
		/// </summary>
		/// <param name="az"> the first azimuth
		/// <param name="bz"> the second azimuth
		/// <param name="cz"> the third azimuth
		/// <returns> returns (az+bz+cz)/3.0</returns>
		public static Azimuth Average(Azimuth az, Azimuth bz, Azimuth cz) {
			double degrees = az.DecimalDegrees;
			double other = bz.DecimalDegrees;
			double another = cz.DecimalDegrees;
			
			// splits azimuths near "cut-off" between 360 and 0
			if (Math.Max(Math.Max(degrees, other), another) - Math.Min(Math.Min(degrees, other), another) > 180) {
				degrees = (degrees+180)%360;
				other = (other+180)%360;
				another = (another+180)%360;
				return new Azimuth(((degrees+other+another)/3.0+180)%360);
			}
			else
				return new Azimuth((degrees+other+another)/3.0);
		} // end Average


		/// <summary>
		/// Returns a string representation of a Position
		/// </summary>
		/// <param name="p">Position to find string representation of</param>
		/// <returns>string representation of Position</returns>
		/// Precond: p
		public static string PositionString(Position p) {
			if (p == null)
				return "";
			else
				return p.ToString();
		} // end PositionString


		/// <summary>
		/// Rounds a TimeSpan to the nearest second
		/// </summary>
		/// <param name="ts">TimeSpan to round</param>
		/// <returns>the rounded TimeSpan</returns>
		public static TimeSpan Round(TimeSpan ts) {
			// Adding half a second before truncating rounds to the nearest second. Days are
			// dropped because only hours, minutes and seconds are kept.
			TimeSpan rounded = ts.Add(TimeSpan.FromSeconds(0.5));
			return new TimeSpan(rounded.Hours, rounded.Minutes, rounded.Seconds);
		}
	
		/// <summary>
		/// Returns a string representation of a TimeSpan in the form HH:mm:ss
		/// </summary>
		/// <param name="ts">TimeSpan to get string for</param>
		/// <returns>String representation of the TimeSpan</returns>
		public static string TimeSpanString(TimeSpan ts) {
			return TimeSpanString(ts, true);
		}

		/// <summary>
		/// Returns a string representation of a TimeSpan in the form HH:mm:ss
		/// </summary>
		/// <param name="ts">TimeSpan to get string for</param>
        /// <param name="pad">Whether to pad to at least hh:mm:ss</param>
		/// <returns>String representation of the TimeSpan</returns>
		public static string TimeSpanString(TimeSpan ts, bool pad) {
			string sign = "";
			if (ts.TotalMilliseconds < 0) {
				sign = "-";
				ts = ts.Negate();
			}

			if (Globals.HighResolution) {
				// Adding 50 ms makes the single tenth digit of the "f" format round rather than
				// truncate.
				ts = ts.Add(TimeSpan.FromMilliseconds(50));
				if (ts.TotalHours >= 1)
					return sign + new DateTime((long)ts.TotalMilliseconds*10000).ToString("HH:mm:ss.f", CultureInfo.CurrentCulture);
				else
					return sign + new DateTime((long)ts.TotalMilliseconds*10000).ToString("mm:ss.f", CultureInfo.CurrentCulture);
			} else {
				ts = Round(ts);
				if (ts.TotalHours < 1) {
					// With pad set, spans under an hour still show as 00:mm:ss.
					return sign + (pad ? "00:" : "") + new DateTime((long)ts.TotalMilliseconds*10000).ToString("mm:ss", CultureInfo.CurrentCulture);
				} else
					return sign + new DateTime((long)ts.TotalMilliseconds*10000).ToString("HH:mm:ss", CultureInfo.CurrentCulture);
			}
		}

		/// <summary>
		/// Scrolls to the currently focused control on the specified panel.
		/// </summary>
		public static void ScrollToFocused(ScrollableControl p) {

			if (p == null)
				return;

			if (HardwareKeyboardPresent()) {
				foreach (Control tc in p.Controls) {
					if (tc.Focused) {
						// Location is shifted by the current scroll, which AutoScrollPosition
						// gives negated.
						p.AutoScrollPosition = new System.Drawing.Point(tc.Left - p.AutoScrollPosition.X, tc.Top - p.AutoScrollPosition.Y);
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Scrolls to the currently focused control within the specified control (panel or group box)
		/// </summary>
		public static void ScrollToFocused(Control tc) {
			if (tc == null)
				return;

			if (HardwareKeyboardPresent()) {
				ScrollableControl f;
				// The scroll target is the parent form or panel, and only controls two levels down
				// are examined. The inner break leaves only the inner loop.
				f = tc.Parent as ScrollableControl;
				foreach (Control c in tc.Controls) {
					foreach (Control grandchild in c.Controls) {
						if (grandchild.Focused) {
							f.AutoScrollPosition = grandchild.Location;
							break;
						}
					}
				}
			}
		}

		// hack to account for digits lost in decimal conversion
		private static double RoundToNMEA(double decimalDegrees) {
			// to re-attain the nmea minute from a decimal degree: mod angle by 10, multiply by 60, and round to the 2nd digit after the decimal;
			const double exact = 1.0/600000.0;
			double cutoff = 600000.0;

			// Multiplying by 600000 and rounding snaps the value to 1/600000 degree, which is
			// 0.0001 minute.
			return Math.Floor(Math.Round(decimalDegrees*cutoff))*exact;
		}

		public static Position RoundToNmea(Position p) {
			if (p == null)
				return null;
			return new Position(new Latitude(RoundToNMEA(p.Latitude.DecimalDegrees)), new Longitude(RoundToNMEA(p.Longitude.DecimalDegrees)));
		}

		public static bool HardwareKeyboardPresent() {
			if (Environment.OSVersion.Platform == PlatformID.WinCE) {
				RegistryKey subKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Shell");
				if (subKey == null)
					return false;
				object val = subKey.GetValue("HasKeyboard");
				subKey.Close();
				if (val == null)
					return false;
				// This assumes the registry value is stored as a DWORD, because the unboxing cast
				// throws for any other type.
				return (int)val == 1;
			}
			else
				return false;
		}
		public static int ScreenWidth() {
			if (Environment.OSVersion.Platform == PlatformID.WinCE) {
				return Screen.PrimaryScreen.Bounds.Width;
			}
			else {
				// Off-device, a fixed 240-pixel width is assumed.
				return 240;
			}
		}

		public static bool SquareScreen() {
			return Screen.PrimaryScreen.Bounds.Height == Screen.PrimaryScreen.Bounds.Width;
		}
		
		public static string GetSoundPath {
            get {
				string result;
				if (Environment.OSVersion.Platform == PlatformID.WinCE)
					result = GetPath + "sound\\";
				else
					result = GetPath + @"..\..\sound\";
				return result;
			}
		}

		public static string GetFilePath {
			get {
				string result = Assembly.GetExecutingAssembly().GetName().CodeBase;
				if (result.IndexOf("file:///") == 0)
					result = result.Substring(8);
				return result;
			}
		}
		
		public static string GetWindowsPath {
			get {
				return @"/Windows/";
			}
		}

		public static string GetPath {
			get {
				return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\";
			}
		}

		/// <summary>
		/// This is the countdown state used by InterpolatePosition. It persists for the process and
		/// is not synchronized.
		/// </summary>
		private static int count = 0;
	} // end class Utilities

	/// <summary>
	/// Summary description for RacingCategoryList.
	/// </summary>
	public class RacingCategoryList : Dictionary<int, RacingCategory> {
		public RacingCategoryList() {
		}
		
		/// <summary>
		/// The base indexer throws KeyNotFoundException for an absent key.
		/// </summary>
		public RacingCategory Find(int key) {
			return base[key];
		}

		/// <summary>
		/// Null is ignored. A duplicate Key throws, just as Dictionary.Add does.
		/// </summary>
		public void Add(RacingCategory rc) {			
			if (rc != null)
				this.Add(rc.Key, rc);
		}
	} // end RacingCategoryList
}
