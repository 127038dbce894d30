/*
 * Holds a speed normalized to mph or km/h and presents its reciprocal as minutes per mile or per
 * kilometre, capped at 59:59 for very slow paces or no movement. The h/m/s constructor turns a
 * pace into a speed of one unit per that many hours.
 */
using System;
using System.Globalization;
using GeoFramework;

namespace CalraNia.GpsTrainer {
    /// <summary>
    /// A GeoFramework.Speed with a custom display form of mm:ss/Unit
    /// </summary>
    public class Pace {
        Speed s;

        public Pace(Speed s) {
            // Feet per second and mph become mph, shown per mile; every other unit becomes km/h,
            // shown per kilometre.
            if (s.Units == SpeedUnit.FeetPerSecond || s.Units == SpeedUnit.StatuteMilesPerHour) {
                this.s = s.ToStatuteMilesPerHour();
            } else {
                this.s = s.ToKilometersPerHour();
            }
        }

        /// <summary>
        /// Example: 0:05:00 per kilometre is 1/12 hour, giving 12 km/h. Paces longer than 59:59 are
        /// clamped to it first.
        /// </summary>
        public Pace(int h, int m, int s, PaceUnit units)
            :this(new Speed( 1 / Math.Min(new TimeSpan(h, m, s).TotalHours, MAX_PACE.TotalHours),
                            units == PaceUnit.MinPerKilo ? SpeedUnit.KilometersPerHour : SpeedUnit.StatuteMilesPerHour)) {}

        public PaceUnit Units {
            get { 
                // Anything other than km/h reads as per mile, which matches the constructor's
                // normalization.
                if (s.Units == SpeedUnit.KilometersPerHour) return PaceUnit.MinPerKilo;
                return PaceUnit.MinPerMile;
            }
        }

        public bool AtRest() {
            return s.IsEmpty;
        }

        public TimeSpan ToTimeSpan() {
            // Value is minutes per unit; at 12 km/h it is 60/12 = 5.0, shown as 05:00.
            if (s.Value == 0 || Value >= 60) return MAX_PACE;
            // A pace of an hour or more gives the 59:59 cap. Rounding the seconds can give 60,
            // which carries into the next minute.
            int min = Math.Min((int)Value, 59);
            // Example: 7 km/h gives Value 8.571..., so min 8 and sec round(0.571 × 60) = 34, shown
            // as 08:34.
            int sec = (int)Math.Round((Value - (int)Value) * 60);
            return new TimeSpan(0, min, sec);
        } 

        static TimeSpan MAX_PACE = new TimeSpan(0, 59, 59);

        double Value {
            get {
                if (s.Value == 0) {
                    return double.PositiveInfinity;
                } else return 60 / s.Value;
            }
        }

        string UnitsString {
            get { 
                if (Units == PaceUnit.MinPerKilo) return "mpk";
                return "mpm";
            }
        }

        public string ToString() {
            return ToString(CultureInfo.CurrentCulture);
        }

        public string ToString(CultureInfo ci) {
            TimeSpan T = ToTimeSpan();
            // Floor of TotalMinutes prints whole minutes, so a carried 60 seconds appears as the
            // next minute with 00.
            return string.Format(ci,  "{0:00}:{1:00} " + UnitsString, 
                                    Math.Floor(T.TotalMinutes), T.Seconds);
        }
    }
}
