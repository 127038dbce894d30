/*
 * Wraps a GeoFramework Distance as an altitude, built from kilometres or an existing Distance,
 * with equality and hashing both delegated to that Distance.
 */
using GeoFramework;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Class for measuring altitude.  Typically available only when a GPS reports 3-D
	/// location.
	/// </summary>
	public class Altitude
	{
		public static readonly Distance UnknownAltitude = Distance.FromMeters(-10000);
		Distance d;
		public override bool Equals(object obj)
		{
			if(obj == null) return false;
			// A non-Altitude object casts to null, so the typed Equals returns false for it.
			Altitude a = obj as Altitude;
			return Equals(a);
		}
		public override int GetHashCode() 
		{
			return d.GetHashCode ();
		}
		public bool Equals(Altitude a)
		{
			if(a == null) return false;
			return Distance == a.Distance;
		}
		public static Altitude FromKilometers(double km)
		{
			return new Altitude(km);
		}
		public Distance Distance
		{
			get
			{
				return d;
			}
			set
			{
				d = value;
			}
		}
		public Altitude()
		{
			d = Distance.Empty;
		}
		public Altitude(Distance d)
		{
			this.d = d;
		}
		public double Value
		{
			get
			{
				return Distance.Value;
			}
		}
		/// <summary>
		/// FromKilometers(1.5) arrives here and stores a Distance of 1.5 km, so Value then reads
		/// 1.5.
		/// </summary>
		public Altitude(double altitudeKM)
			: this(new Distance(altitudeKM, DistanceUnit.Kilometers))
		{
		}
	}
}
