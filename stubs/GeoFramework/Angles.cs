// Part of the stand-in for the GeoFramework GPS library: angles, bearings, latitude and longitude.
using System;
using System.Globalization;

namespace GeoFramework
{
	/// <summary>
	/// An angle in decimal degrees.
	/// </summary>
	public struct Angle
	{
		private readonly double degrees;

		/// <summary>Zero degrees.</summary>
		public static readonly Angle Empty = new Angle(0);

		/// <summary>An angle of the given degrees.</summary>
		public Angle(double decimalDegrees)
		{
			degrees = decimalDegrees;
		}

		/// <summary>The angle in degrees.</summary>
		public double DecimalDegrees { get { return degrees; } }

		/// <summary>The degrees as text.</summary>
		public override string ToString() { return degrees.ToString("0.0", CultureInfo.CurrentCulture) + "°"; }
	}

	/// <summary>
	/// A compass bearing in degrees clockwise from north; compares as a double.
	/// </summary>
	public struct Azimuth
	{
		private readonly double degrees;

		/// <summary>No bearing (zero degrees).</summary>
		public static readonly Azimuth Empty = new Azimuth(0);
		/// <summary>North, zero degrees.</summary>
		public static readonly Azimuth Minimum = new Azimuth(0);

		/// <summary>A bearing of the given degrees.</summary>
		public Azimuth(double decimalDegrees)
		{
			degrees = decimalDegrees;
		}

		/// <summary>The bearing in degrees.</summary>
		public double DecimalDegrees { get { return degrees; } }
		/// <summary>True for the Empty bearing.</summary>
		public bool IsEmpty { get { return degrees == 0; } }

		/// <summary>The bearing as degrees, so it compares with numbers.</summary>
		public static implicit operator double(Azimuth a) { return a.degrees; }
		/// <summary>The bearing as an angle.</summary>
		public static explicit operator Angle(Azimuth a) { return new Angle(a.degrees); }

		/// <summary>The degrees as text.</summary>
		public override string ToString() { return degrees.ToString("0.0", CultureInfo.CurrentCulture) + "°"; }
	}

	/// <summary>
	/// A latitude in decimal degrees, north positive.
	/// </summary>
	public struct Latitude
	{
		private readonly double degrees;

		/// <summary>A latitude of the given degrees.</summary>
		public Latitude(double decimalDegrees)
		{
			degrees = decimalDegrees;
		}

		/// <summary>The latitude in degrees.</summary>
		public double DecimalDegrees { get { return degrees; } }

		/// <summary>The latitude as degrees.</summary>
		public static implicit operator double(Latitude l) { return l.degrees; }

		/// <summary>The degrees as text.</summary>
		public override string ToString() { return degrees.ToString("0.000000", CultureInfo.CurrentCulture); }
	}

	/// <summary>
	/// A longitude in decimal degrees, east positive.
	/// </summary>
	public struct Longitude
	{
		private readonly double degrees;

		/// <summary>A longitude of the given degrees.</summary>
		public Longitude(double decimalDegrees)
		{
			degrees = decimalDegrees;
		}

		/// <summary>The longitude in degrees.</summary>
		public double DecimalDegrees { get { return degrees; } }

		/// <summary>The longitude as degrees.</summary>
		public static implicit operator double(Longitude l) { return l.degrees; }

		/// <summary>The degrees as text.</summary>
		public override string ToString() { return degrees.ToString("0.000000", CultureInfo.CurrentCulture); }
	}
}
