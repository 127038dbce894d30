// Part of the stand-in for the GeoFramework GPS library: event data, delegates and small shared types.
using System;

namespace GeoFramework
{
	/// <summary>Handles events that carry a position.</summary>
	public delegate void PositionEventHandler(object sender, PositionEventArgs e);

	/// <summary>Handles events that carry an exception.</summary>
	public delegate void ExceptionEventHandler(object sender, ExceptionEventArgs e);

	/// <summary>A position and the UTC time it was taken.</summary>
	public class PositionEventArgs : EventArgs
	{
		public PositionEventArgs(Position position, DateTime positionTimeStamp)
		{
			Position = position;
			PositionTimeStamp = positionTimeStamp;
		}

		public Position Position { get; private set; }
		public DateTime PositionTimeStamp { get; private set; }
	}

	/// <summary>A bearing.</summary>
	public class AzimuthEventArgs : EventArgs
	{
		public AzimuthEventArgs(Azimuth azimuth)
		{
			Azimuth = azimuth;
		}

		public Azimuth Azimuth { get; private set; }
	}

	/// <summary>A distance (e.g. an altitude).</summary>
	public class DistanceEventArgs : EventArgs
	{
		public DistanceEventArgs(Distance distance)
		{
			Distance = distance;
		}

		public Distance Distance { get; private set; }
	}

	/// <summary>A speed.</summary>
	public class SpeedEventArgs : EventArgs
	{
		public SpeedEventArgs(Speed speed)
		{
			Speed = speed;
		}

		public Speed Speed { get; private set; }
	}

	/// <summary>A date and time (UTC from the receiver).</summary>
	public class DateTimeEventArgs : EventArgs
	{
		public DateTimeEventArgs(DateTime dateTime)
		{
			DateTime = dateTime;
		}

		public DateTime DateTime { get; private set; }
	}

	/// <summary>An exception raised by the library.</summary>
	public class ExceptionEventArgs : EventArgs
	{
		public ExceptionEventArgs(Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; private set; }
	}

	/// <summary>Which compass direction is drawn at the top of a polar display.</summary>
	public enum PolarCoordinateOrientation
	{
		North
	}
}

namespace GeoFramework.Gps
{
	/// <summary>A satellite fix change (the program's handlers read nothing from it).</summary>
	public class SatelliteEventArgs : EventArgs
	{
	}

	/// <summary>A dilution of precision reported by the receiver; lower is better.</summary>
	public struct DilutionOfPrecision
	{
		internal DilutionOfPrecision(float value)
		{
			Value = value;
		}

		public float Value { get; private set; }
	}
}

namespace GeoFramework.Gps.Nmea
{
	/// <summary>A sentence that could not be used, and why.</summary>
	public class NmeaSentenceExceptionEventArgs : ExceptionEventArgs
	{
		public NmeaSentenceExceptionEventArgs(string sentence, Exception exception)
			: base(exception)
		{
			Sentence = sentence;
		}

		public string Sentence { get; private set; }
	}
}

namespace GeoFramework.Gps.PocketPC
{
	/// <summary>Placeholder: the program imports this namespace but uses none of its types.</summary>
	internal static class PocketPCNamespace
	{
	}
}
