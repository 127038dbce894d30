using System.Windows.Forms;
using GeoFramework;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// This class encapsulates an altitude gain and loss.
	/// </summary>
	public class AltitudeGainLoss
	{
		private Distance gain;
		private Distance loss;
	
		/// <summary>
		/// The std constructor.
		/// </summary>
		public AltitudeGainLoss()
		{
			// Gain and loss start in statute miles; call Reset with another unit before
			// accumulating values in that unit.
			Reset(DistanceUnit.StatuteMiles);
		}
		
		/// <summary>
		/// Gets or sets the gain component.
		/// </summary>
		public Distance Gain
		{
			get { return gain; }
			set { gain = value; }
		}

		/// <summary>
		/// Gets or sets the loss component.
		/// </summary>
		public Distance Loss
		{
			get { return loss; }
			set { loss = value; }
		}

		/// <summary>
		/// Resets gain and loss to zero in the given unit.
		/// </summary>
		/// <param name="du">The units to have this instance be in.</param>
		public void Reset(DistanceUnit du)
		{
			// Both components are replaced together, so gain and loss always share the unit passed
			// here.
			gain = new Distance(0, du);
			loss = new Distance(0, du);
		}
	}
}
