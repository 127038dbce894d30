// Part of the stand-in for the GeoFramework GPS library: distances, their units, formatting and parsing.
using System;
using System.Globalization;

namespace GeoFramework
{
	/// <summary>
	/// Units of a Distance.
	/// </summary>
	public enum DistanceUnit
	{
		Meters = 0,
		Kilometers = 1,
		StatuteMiles = 2,
		Feet = 3,
		Centimeters = 4
	}

	/// <summary>
	/// Exists only so that <c>Distance d = null;</c> compiles; null converts to Distance.Empty.
	/// </summary>
	public sealed class NullDistance
	{
		private NullDistance()
		{
		}
	}

	/// <summary>
	/// A length with its unit. Comparisons convert units first; arithmetic keeps the left operand's unit.
	/// </summary>
	public struct Distance
	{
		private readonly double value;
		private readonly DistanceUnit units;

		/// <summary>Zero metres.</summary>
		public static readonly Distance Empty = new Distance(0, DistanceUnit.Meters);
		/// <summary>The largest distance.</summary>
		public static readonly Distance Maximum = new Distance(double.MaxValue, DistanceUnit.Meters);
		/// <summary>The smallest distance the program uses: zero metres.</summary>
		public static readonly Distance Minimum = new Distance(0, DistanceUnit.Meters);

		/// <summary>A value in the given unit.</summary>
		public Distance(double value, DistanceUnit units)
		{
			this.value = value;
			this.units = units;
		}

		/// <summary>Reads text such as "50m", "1.00 km", "0.10 mi" or what ToString wrote.</summary>
		public Distance(string text, CultureInfo culture)
		{
			this = Parse(text, culture);
		}

		/// <summary>The number, in Units.</summary>
		public double Value { get { return value; } }
		/// <summary>The unit of Value.</summary>
		public DistanceUnit Units { get { return units; } }
		/// <summary>True for metres, kilometres and centimetres.</summary>
		public bool IsMetric { get { return units == DistanceUnit.Meters || units == DistanceUnit.Kilometers || units == DistanceUnit.Centimeters; } }

		/// <summary>Metres in one of the unit.</summary>
		private static double MetersPer(DistanceUnit u)
		{
			switch (u)
			{
				case DistanceUnit.Kilometers: return 1000.0;
				case DistanceUnit.StatuteMiles: return 1609.344;
				case DistanceUnit.Feet: return 0.3048;
				case DistanceUnit.Centimeters: return 0.01;
				default: return 1.0;
			}
		}

		/// <summary>The unit's abbreviation used by "u" in formats.</summary>
		private static string Abbreviation(DistanceUnit u)
		{
			switch (u)
			{
				case DistanceUnit.Kilometers: return "km";
				case DistanceUnit.StatuteMiles: return "mi";
				case DistanceUnit.Feet: return "ft";
				case DistanceUnit.Centimeters: return "cm";
				default: return "m";
			}
		}

		private double InMeters { get { return value * MetersPer(units); } }

		/// <summary>A distance in the unit the name gives.</summary>
		public static Distance FromCentimeters(double v) { return new Distance(v, DistanceUnit.Centimeters); }
		public static Distance FromFeet(double v) { return new Distance(v, DistanceUnit.Feet); }
		public static Distance FromKilometers(double v) { return new Distance(v, DistanceUnit.Kilometers); }
		public static Distance FromMeters(double v) { return new Distance(v, DistanceUnit.Meters); }
		public static Distance FromStatuteMiles(double v) { return new Distance(v, DistanceUnit.StatuteMiles); }

		/// <summary>The same length in another unit.</summary>
		public Distance ToUnitType(DistanceUnit u)
		{
			if (u == units)
				return this;
			return new Distance(InMeters / MetersPer(u), u);
		}

		/// <summary>The same length in the unit the name gives.</summary>
		public Distance ToCentimeters() { return ToUnitType(DistanceUnit.Centimeters); }
		public Distance ToFeet() { return ToUnitType(DistanceUnit.Feet); }
		public Distance ToKilometers() { return ToUnitType(DistanceUnit.Kilometers); }
		public Distance ToMeters() { return ToUnitType(DistanceUnit.Meters); }
		public Distance ToStatuteMiles() { return ToUnitType(DistanceUnit.StatuteMiles); }

		/// <summary>Sum in this distance's unit.</summary>
		public Distance Add(Distance d) { return new Distance(value + d.ToUnitType(units).value, units); }
		/// <summary>Difference in this distance's unit.</summary>
		public Distance Subtract(Distance d) { return new Distance(value - d.ToUnitType(units).value, units); }
		/// <summary>Ratio of the two lengths, carried in this distance's unit.</summary>
		public Distance Divide(Distance d) { return new Distance(value / d.ToUnitType(units).value, units); }

		/// <summary>Compares the lengths; values within rounding error of the unit conversion are equal.</summary>
		public int CompareTo(Distance d) { return UnitText.Compare(InMeters, d.InMeters); }
		/// <summary>Comparisons after converting units.</summary>
		public bool IsGreaterThan(Distance d) { return CompareTo(d) > 0; }
		public bool IsGreaterThanOrEqualTo(Distance d) { return CompareTo(d) >= 0; }
		public bool IsLessThan(Distance d) { return CompareTo(d) < 0; }
		public bool IsLessThanOrEqualTo(Distance d) { return CompareTo(d) <= 0; }

		/// <summary>Equal lengths, whatever their units (0 km equals 0 m).</summary>
		public override bool Equals(object obj) { return obj is Distance && CompareTo((Distance)obj) == 0; }
		public override int GetHashCode() { return ((float)InMeters).GetHashCode(); }

		/// <summary>Arithmetic in the left operand's unit; comparisons after converting units.</summary>
		public static Distance operator +(Distance a, Distance b) { return a.Add(b); }
		public static Distance operator -(Distance a, Distance b) { return a.Subtract(b); }
		public static Distance operator *(Distance a, double b) { return new Distance(a.value * b, a.units); }
		public static Distance operator /(Distance a, double b) { return new Distance(a.value / b, a.units); }
		public static bool operator <(Distance a, Distance b) { return a.CompareTo(b) < 0; }
		public static bool operator >(Distance a, Distance b) { return a.CompareTo(b) > 0; }
		public static bool operator <=(Distance a, Distance b) { return a.CompareTo(b) <= 0; }
		public static bool operator >=(Distance a, Distance b) { return a.CompareTo(b) >= 0; }
		public static bool operator ==(Distance a, Distance b) { return a.Equals(b); }
		public static bool operator !=(Distance a, Distance b) { return !a.Equals(b); }

		/// <summary>Lets <c>Distance d = null;</c> compile: null reads as Empty.</summary>
		public static implicit operator Distance(NullDistance n) { return Empty; }

		/// <summary>The number and unit, e.g. "1.5 km", in the current culture.</summary>
		public override string ToString() { return ToString(null, CultureInfo.CurrentCulture); }

		/// <summary>Formats such as "#0.0 u" ("u" is the unit abbreviation) or "#0"; null gives the default form.</summary>
		public string ToString(string format, IFormatProvider provider)
		{
			return UnitText.Format(value, format, Abbreviation(units), provider);
		}

		/// <summary>Reads a number followed by an optional unit (metres when none).</summary>
		private static Distance Parse(string text, CultureInfo culture)
		{
			string unit;
			double v = UnitText.Split(text, culture, out unit);
			switch (unit.ToLowerInvariant())
			{
				case "":
				case "m": case "meter": case "meters": case "metre": case "metres":
					return FromMeters(v);
				case "km": case "kilometer": case "kilometers": case "kilometre": case "kilometres":
					return FromKilometers(v);
				case "mi": case "mile": case "miles": case "statutemile": case "statutemiles":
					return FromStatuteMiles(v);
				case "ft": case "foot": case "feet":
					return FromFeet(v);
				case "cm": case "centimeter": case "centimeters": case "centimetre": case "centimetres":
					return FromCentimeters(v);
			}
			throw new FormatException("Unknown distance unit: " + text);
		}
	}

	/// <summary>
	/// Formatting and parsing shared by Distance and Speed.
	/// </summary>
	internal static class UnitText
	{
		/// <summary>Compares two values in one unit, taking a relative difference below 1e-9 as equal.</summary>
		internal static int Compare(double a, double b)
		{
			if (Math.Abs(a - b) <= 1e-9 * Math.Max(Math.Abs(a), Math.Abs(b)))
				return 0;
			return a.CompareTo(b);
		}

		/// <summary>
		/// Formats the number with the numeric part of the format and puts the abbreviation where "u" stands.
		/// A null or empty format gives the number to at most three decimals, a space and the abbreviation.
		/// </summary>
		internal static string Format(double value, string format, string abbreviation, IFormatProvider provider)
		{
			if (string.IsNullOrEmpty(format) || format == "G" || format == "g")
				format = "0.### u";
			int u = format.IndexOf('u');
			if (u < 0)
				return value.ToString(format, provider);
			string number = format.Substring(0, u).TrimEnd();
			string gap = format.Substring(number.Length, u - number.Length);
			return (number.Length > 0 ? value.ToString(number, provider) : "") + gap + abbreviation + format.Substring(u + 1);
		}

		/// <summary>
		/// Splits "1.00 km" into its number, read in the culture, and its trailing unit letters.
		/// </summary>
		internal static double Split(string text, CultureInfo culture, out string unit)
		{
			if (text == null)
				throw new ArgumentNullException("text");
			text = text.Trim();
			int i = text.Length;
			while (i > 0 && char.IsLetter(text[i - 1]))
				i--;
			unit = text.Substring(i);
			string number = text.Substring(0, i).Trim();
			double v;
			if (double.TryParse(number, NumberStyles.Float, culture ?? CultureInfo.CurrentCulture, out v))
				return v;
			throw new FormatException("Not a number with a unit: " + text);
		}
	}
}
