// Part of the stand-in for the GeoFramework GPS library: speeds, their units, formatting and parsing.
using System;
using System.Globalization;

namespace GeoFramework
{
	/// <summary>
	/// Units of a Speed.
	/// </summary>
	public enum SpeedUnit
	{
		KilometersPerHour = 0,
		StatuteMilesPerHour = 1,
		Knots = 2,
		FeetPerSecond = 3,
		KilometersPerSecond = 4
	}

	/// <summary>
	/// A speed with its unit; the default value is at rest. Comparisons convert units first.
	/// </summary>
	public struct Speed
	{
		private readonly double value;
		private readonly SpeedUnit units;

		/// <summary>Zero kilometres per hour.</summary>
		public static readonly Speed AtRest = new Speed(0, SpeedUnit.KilometersPerHour);

		/// <summary>A value in the given unit.</summary>
		public Speed(double value, SpeedUnit units)
		{
			this.value = value;
			this.units = units;
		}

		/// <summary>The number, in Units.</summary>
		public double Value { get { return value; } }
		/// <summary>The unit of Value.</summary>
		public SpeedUnit Units { get { return units; } }
		/// <summary>True when at rest.</summary>
		public bool IsEmpty { get { return value == 0; } }

		/// <summary>Metres per second in one of the unit.</summary>
		private static double MetersPerSecondPer(SpeedUnit u)
		{
			switch (u)
			{
				case SpeedUnit.StatuteMilesPerHour: return 1609.344 / 3600.0;
				case SpeedUnit.Knots: return 1852.0 / 3600.0;
				case SpeedUnit.FeetPerSecond: return 0.3048;
				case SpeedUnit.KilometersPerSecond: return 1000.0;
				default: return 1000.0 / 3600.0;
			}
		}

		/// <summary>The unit's abbreviation used by "u" in formats.</summary>
		private static string Abbreviation(SpeedUnit u)
		{
			switch (u)
			{
				case SpeedUnit.StatuteMilesPerHour: return "mph";
				case SpeedUnit.Knots: return "kn";
				case SpeedUnit.FeetPerSecond: return "ft/s";
				case SpeedUnit.KilometersPerSecond: return "km/s";
				default: return "km/h";
			}
		}

		private double InMetersPerSecond { get { return value * MetersPerSecondPer(units); } }

		private Speed ToUnitType(SpeedUnit u)
		{
			if (u == units)
				return this;
			return new Speed(InMetersPerSecond / MetersPerSecondPer(u), u);
		}

		/// <summary>A speed given in metres per second, held in kilometres per hour.</summary>
		public static Speed FromMetersPerSecond(double v) { return new Speed(v * 3.6, SpeedUnit.KilometersPerHour); }
		/// <summary>A speed in miles per hour.</summary>
		public static Speed FromStatuteMilesPerHour(double v) { return new Speed(v, SpeedUnit.StatuteMilesPerHour); }

		/// <summary>The same speed in the unit the name gives.</summary>
		public Speed ToKilometersPerHour() { return ToUnitType(SpeedUnit.KilometersPerHour); }
		public Speed ToKilometersPerSecond() { return ToUnitType(SpeedUnit.KilometersPerSecond); }
		public Speed ToStatuteMilesPerHour() { return ToUnitType(SpeedUnit.StatuteMilesPerHour); }

		/// <summary>Comparisons after converting units.</summary>
		public bool IsLessThan(Speed s) { return UnitText.Compare(InMetersPerSecond, s.InMetersPerSecond) < 0; }

		public override bool Equals(object obj) { return obj is Speed && UnitText.Compare(InMetersPerSecond, ((Speed)obj).InMetersPerSecond) == 0; }
		public override int GetHashCode() { return ((float)InMetersPerSecond).GetHashCode(); }
		/// <summary>Equality after converting units.</summary>
		public static bool operator ==(Speed a, Speed b) { return a.Equals(b); }
		public static bool operator !=(Speed a, Speed b) { return !a.Equals(b); }

		/// <summary>The number and unit, e.g. "12.5 km/h", in the current culture.</summary>
		public override string ToString() { return ToString(null, CultureInfo.CurrentCulture); }

		/// <summary>Formats such as "#0.0 u" ("u" is the unit abbreviation); null gives the default form.</summary>
		public string ToString(string format, IFormatProvider provider)
		{
			return UnitText.Format(value, format, Abbreviation(units), provider);
		}
	}
}
