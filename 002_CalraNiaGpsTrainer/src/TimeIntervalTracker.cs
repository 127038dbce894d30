using System;

namespace CalraNia.GpsTrainer
{
	class TimeIntervalTracker
	{
		DateTime initialTime = DateTime.MinValue;
		TimeSpan roundup = new TimeSpan(0, 0, 0, 0, 500);
		TimeSpan interval;

		public void Reset(TimeSpan anInterval)
		{
			interval = anInterval;
			initialTime = DateTime.MinValue;
		}

		/// <summary>
		/// Track a continuous time interval.
		/// </summary>
		/// <param name="interval">Length of the interval to track.</param>
		public TimeIntervalTracker(TimeSpan interval)
		{
			this.interval = interval;
		}

		/// <summary>
		/// Return the amount of time left in the current interval. If the interval just ended,
		//  this will return the negative amount of time that has passed in the new interval.
		/// </summary>
		/// <param name="time">Input time.</param>
		/// <returns>Time to go until next interval.</returns>
		public TimeSpan TimeToGo(DateTime time)
		{
			// Before the first Update, initialTime is MinValue, so this result is not meaningful.
			return interval.Subtract(time.Subtract(initialTime));
		}

		/// <summary>
		/// Track a continuous time interval.
		/// </summary>
		/// <param name="time">Input time.</param>
		/// <returns>True if an interval has elapsed.</returns>
		public bool Update(DateTime time)
		{
			// MinValue marks "not started"; the first update only fixes the start time.
			if (initialTime == DateTime.MinValue)
			{
				initialTime = time;
				return false;
			}
			TimeSpan span = time.Subtract(initialTime);
			// The 500 ms roundup lets an update arriving just before the boundary count as the end
			// of the interval.
			if (span.Add(roundup) >= interval)
			{
				// Advance by whole intervals so the schedule keeps its original phase; a long gap
				// skips several intervals but still reports only one.
				while (time.Subtract(initialTime).Add(roundup) >= interval)
					initialTime = initialTime.Add(interval);

				return true;
			}
			return false;
		}
	}
}
