/*
 * Signals each time a growing or shrinking distance passes another whole multiple of a set
 * interval. The first Update only anchors a baseline, which is snapped down to a multiple of the
 * interval when counting up, or up to one when counting down. Later calls return true once the
 * distance has moved a full interval past the baseline, and then advance the baseline. Reset swaps
 * the interval and makes the next Update anchor again.
 */
using System;
using GeoFramework;
namespace CalraNia.GpsTrainer
{
    public class DistanceTracker
    {
        private Distance initial = null;
        private Distance interval = null;
        private bool countingUp = true;
        private bool initialized = false;

        public void Reset(Distance anInterval)
        {
            interval = anInterval;
            initialized = false;
        }

        public DistanceTracker(Distance interval, bool countingUp)
        {
            this.interval = interval;
            this.countingUp = countingUp;
        }

        public bool Update(Distance d)
        {
            // Metres become kilometres so the baseline and the readings share a unit.
            if (d.Units == DistanceUnit.Meters) d = d.ToKilometers();
            if (initialized == false)
            {
                initialized = true;
                if (countingUp)
                {
                    // Example: an interval of 1 km and a first reading of 2.3 km give a baseline
                    // of 2 km.
                    initial = new Distance(Math.Floor(d.Value / interval.ToUnitType(d.Units).Value) * interval.ToUnitType(d.Units).Value, d.Units);
                }
                else
                {
                    initial = new Distance(Math.Ceiling(d.Value / interval.ToUnitType(d.Units).Value) * interval.ToUnitType(d.Units).Value, d.Units);
                }
                return false;
            }
            if (countingUp)
            {
                // A change of unit converts the baseline and snaps it again, so comparisons stay
                // in one unit.
                if (initial.Units != d.Units)
                {
                    initial = initial.ToUnitType(d.Units);
                    initial = new Distance(Math.Floor(initial.Value / interval.ToUnitType(initial.Units).Value) * interval.ToUnitType(initial.Units).Value, initial.Units);
                }
                if (d.Subtract(initial).IsGreaterThanOrEqualTo(interval))
                {
                    // The baseline steps over every interval crossed but the method reports once.
                    // From a 2 km baseline, a reading of 4.1 km moves it to 4 km and returns true.
                    while (d.Subtract(initial).IsGreaterThanOrEqualTo(interval))
                    {
                        initial = initial.Add(interval);
                    }
                    return true;
                }
            }
            else
            {
                if (initial.Units != d.Units)
                {
                    initial = initial.ToUnitType(d.Units);
                    initial = new Distance(Math.Ceiling(initial.Value / interval.ToUnitType(initial.Units).Value) * interval.ToUnitType(initial.Units).Value, initial.Units);
                }
                if (interval.Value == 0) return true;
                if (initial.Subtract(d).IsGreaterThanOrEqualTo(interval))
                {
                    while (initial.Subtract(d).IsGreaterThanOrEqualTo(interval))
                    {
                        initial = initial.Subtract(interval);
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
