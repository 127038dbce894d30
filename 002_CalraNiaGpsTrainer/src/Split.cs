/*
 * Pairs a distance with a time span as a mutable split; ToString joins their own string forms with
 * a single space.
 */
#region Using directives

using System;

#endregion

namespace CalraNia.GpsTrainer {

	public class Split {
		GeoFramework.Distance	d;
		TimeSpan ts;

		public Split (GeoFramework.Distance d, TimeSpan ts ) {
			this.d = d;
			this.ts = ts;
		}

		public GeoFramework.Distance Distance {
			get {
				return d;
			}
			set {
				d = value;
			}
		}

		public TimeSpan TimeSpan {
			get {
				return ts;
			}
			set {
				ts = value;
			}
		}

		public override string ToString() {
			return d.ToString() + " " + ts.ToString();
		}
	}
}
