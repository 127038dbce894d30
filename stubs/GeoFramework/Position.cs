// Part of the stand-in for the GeoFramework GPS library: positions and great-circle calculations.
using System;
using System.Globalization;

namespace GeoFramework
{
	/// <summary>
	/// A point on the earth; equality is by value and == is null-safe.
	/// </summary>
	public class Position
	{
		/// <summary>Mean earth radius in metres, for the great-circle calculations.</summary>
		private const double EarthRadius = 6371008.8;
		private const double ToRadians = Math.PI / 180.0;

		private readonly Latitude latitude;
		private readonly Longitude longitude;

		/// <summary>Latitude and longitude zero.</summary>
		public static readonly Position Empty = new Position(new Latitude(0), new Longitude(0));

		/// <summary>A position from its latitude and longitude.</summary>
		public Position(Latitude latitude, Longitude longitude)
		{
			this.latitude = latitude;
			this.longitude = longitude;
		}

		/// <summary>A position from its longitude and latitude.</summary>
		public Position(Longitude longitude, Latitude latitude)
			: this(latitude, longitude)
		{
		}

		/// <summary>North-south coordinate.</summary>
		public Latitude Latitude { get { return latitude; } }
		/// <summary>East-west coordinate.</summary>
		public Longitude Longitude { get { return longitude; } }
		/// <summary>True at latitude and longitude zero.</summary>
		public bool IsEmpty { get { return latitude.DecimalDegrees == 0 && longitude.DecimalDegrees == 0; } }

		/// <summary>Great-circle distance to the other position, in metres.</summary>
		public Distance DistanceTo(Position p)
		{
			double lat1 = latitude.DecimalDegrees * ToRadians, lat2 = p.latitude.DecimalDegrees * ToRadians;
			double sinLat = Math.Sin((lat2 - lat1) / 2);
			double sinLon = Math.Sin((p.longitude.DecimalDegrees - longitude.DecimalDegrees) * ToRadians / 2);
			double a = sinLat * sinLat + Math.Cos(lat1) * Math.Cos(lat2) * sinLon * sinLon;
			return Distance.FromMeters(2 * EarthRadius * Math.Atan2(Math.Sqrt(a), Math.Sqrt(Math.Max(0, 1 - a))));
		}

		/// <summary>Great-circle distance in metres; the flag (accuracy) changes nothing here.</summary>
		public Distance DistanceTo(Position p, bool isAccurate)
		{
			return DistanceTo(p);
		}

		/// <summary>Initial great-circle bearing to the other position.</summary>
		public Azimuth BearingTo(Position p)
		{
			double lat1 = latitude.DecimalDegrees * ToRadians, lat2 = p.latitude.DecimalDegrees * ToRadians;
			double dLon = (p.longitude.DecimalDegrees - longitude.DecimalDegrees) * ToRadians;
			double y = Math.Sin(dLon) * Math.Cos(lat2);
			double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
			return new Azimuth((Math.Atan2(y, x) / ToRadians + 360) % 360);
		}

		/// <summary>The position reached by going the distance along the great circle with this bearing.</summary>
		public Position TranslateTo(Azimuth bearing, Distance distance)
		{
			return TranslateTo(new Angle(bearing.DecimalDegrees), distance);
		}

		/// <summary>The position reached by going the distance along the great circle with this bearing.</summary>
		public Position TranslateTo(Angle bearing, Distance distance)
		{
			double d = distance.ToMeters().Value / EarthRadius;
			double b = bearing.DecimalDegrees * ToRadians;
			double lat1 = latitude.DecimalDegrees * ToRadians, lon1 = longitude.DecimalDegrees * ToRadians;
			double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(d) + Math.Cos(lat1) * Math.Sin(d) * Math.Cos(b));
			double lon2 = lon1 + Math.Atan2(Math.Sin(b) * Math.Sin(d) * Math.Cos(lat1), Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));
			double lonDegrees = (lon2 / ToRadians + 540) % 360 - 180;
			return new Position(new Latitude(lat2 / ToRadians), new Longitude(lonDegrees));
		}

		/// <summary>Time to cover the distance to the other position at the speed; TimeSpan.MaxValue at rest.</summary>
		public TimeSpan TimeTo(Position p, Speed speed)
		{
			double metersPerSecond = speed.ToKilometersPerHour().Value / 3.6;
			if (metersPerSecond <= 0)
				return TimeSpan.MaxValue;
			return TimeSpan.FromSeconds(DistanceTo(p).Value / metersPerSecond);
		}

		/// <summary>Equal coordinates.</summary>
		public override bool Equals(object obj)
		{
			Position p = obj as Position;
			return p != null && p.latitude.DecimalDegrees == latitude.DecimalDegrees && p.longitude.DecimalDegrees == longitude.DecimalDegrees;
		}

		public override int GetHashCode()
		{
			return latitude.DecimalDegrees.GetHashCode() ^ longitude.DecimalDegrees.GetHashCode();
		}

		/// <summary>Null-safe comparison by value.</summary>
		public static bool operator ==(Position a, Position b)
		{
			if (ReferenceEquals(a, b))
				return true;
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
				return false;
			return a.Equals(b);
		}

		public static bool operator !=(Position a, Position b)
		{
			return !(a == b);
		}

		/// <summary>E.g. "47.123456°N 8.123456°E".</summary>
		public override string ToString()
		{
			double lat = latitude.DecimalDegrees, lon = longitude.DecimalDegrees;
			return string.Format(CultureInfo.CurrentCulture, "{0:0.000000}°{1} {2:0.000000}°{3}",
				Math.Abs(lat), lat < 0 ? "S" : "N", Math.Abs(lon), lon < 0 ? "W" : "E");
		}
	}
}
