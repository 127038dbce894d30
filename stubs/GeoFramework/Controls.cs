// Part of the stand-in for the GeoFramework GPS library: the satellite display controls (plain, they draw nothing).
using System.Drawing;
using System.Windows.Forms;

namespace GeoFramework.Controls
{
	/// <summary>Direction in which a polar display's angles increase (counter-clockwise only here).</summary>
	public enum RotationOrientation
	{
		Ccw
	}

	/// <summary>
	/// Colours and fonts shared by the satellite controls; here they are only kept.
	/// </summary>
	public class SatelliteControl : Control
	{
		/// <summary>Raised when drawing fails (never here).</summary>
		public event ExceptionEventHandler ExceptionOccurred;

		/// <summary>Colours and fonts for each signal strength, as the designer sets them.</summary>
		public Color ExcellentSignalFillColor { get; set; }
		public Color ExcellentSignalOutlineColor { get; set; }
		public Color GoodSignalFillColor { get; set; }
		public Color GoodSignalOutlineColor { get; set; }
		public Color ModerateSignalFillColor { get; set; }
		public Color ModerateSignalOutlineColor { get; set; }
		public Color PoorSignalFillColor { get; set; }
		public Color PoorSignalOutlineColor { get; set; }
		public Color NoSignalFillColor { get; set; }
		public Color NoSignalOutlineColor { get; set; }
		public Color FixColor { get; set; }
		public Color PseudorandomNumberColor { get; set; }
		public Font PseudorandomNumberFont { get; set; }
	}

	/// <summary>Sky plot of the satellites in view.</summary>
	public class SatelliteViewer : SatelliteControl
	{
		/// <summary>Labels, ticks and orientation of the sky plot, as the designer sets them.</summary>
		public Color DirectionLabelColor { get; set; }
		public Font DirectionLabelFont { get; set; }
		public Angle DirectionLabelInterval { get; set; }
		public Color MajorTickColor { get; set; }
		public Angle MajorTickInterval { get; set; }
		public Color MinorTickColor { get; set; }
		public Angle MinorTickInterval { get; set; }
		public PolarCoordinateOrientation Orientation { get; set; }
		public RotationOrientation RotationOrientation { get; set; }
	}

	/// <summary>Bar chart of the satellites' signal strengths.</summary>
	public class SatelliteSignalBar : SatelliteControl
	{
		/// <summary>Signal strength labels, as the designer sets them.</summary>
		public Color SignalStrengthLabelColor { get; set; }
		public Font SignalStrengthLabelFont { get; set; }
	}
}
