using System;
using GeoFramework;

namespace CalraNia.GpsTrainer
{
	public class AltitudeGainTracker
	{
		private bool initialized = false;
		private Distance last;
		private AltitudeGainLoss agl;
		private static Distance hysteresis = Distance.FromFeet(10); // Default value.

		/// <summary>
		/// Don't update the altitude unless it changes at least this much. Keeps us from getting
		/// random noise from small altitude changes. Set this pretty low
		/// it stops things from adding up hiking up and down a level ridge.
		/// </summary>
		public static Distance Hysteresis
		{
			get { return AltitudeGainTracker.hysteresis; }
			set { AltitudeGainTracker.hysteresis = value; }
		}


		public AltitudeGainTracker()
		{
			agl = new AltitudeGainLoss();
		}

		public void Reset()
		{
			initialized = false;
			agl.Reset(DistanceUnit.Feet);
		}

		public AltitudeGainLoss GainLoss
		{
			get { return agl; }
		}

		public AltitudeGainLoss Update(Distance d)
		{
			if (!initialized)
			{
				// The first reading only sets the baseline and the units of the totals; nothing is
				// counted yet.
				initialized = true;
				agl.Reset(d.Units);
				last = d;
				return agl;
			}
			else
			{
				// Compare the size of the change in meters, so the threshold test does not depend
				// on which unit the two readings carry.
				Distance dDelta = d.Subtract(last);
				dDelta = dDelta.ToMeters();
				dDelta = Distance.FromMeters(Math.Abs(dDelta.Value));
				// A step smaller than Hysteresis is dropped without moving last, so slow drifts
				// still add up once they reach the threshold.
				if (dDelta.IsLessThan(Hysteresis))
					return agl;

				if (d.IsGreaterThan(last))
					agl.Gain = agl.Gain.Add(d.Subtract(last));

				if (d.IsLessThan(last))
					agl.Loss = agl.Loss.Add(last.Subtract(d));

				last = d;
				return agl;
			}
		}
	}
}
