/*
 * Holds one lap's number and its time as a TimeSpan; the constructor fills both, and both stay
 * writable through properties.
 */
using System;

namespace CalraNia.GpsTrainer
{
	public class Lap
	{
		private int lap;
		private TimeSpan time;
		
		public Lap(int lapNumber, TimeSpan time)
		{
			LapNumber = lapNumber;
			Time = time;
		}

		public int LapNumber
		{
			get
			{
				return lap;
			}
			set
			{
				lap = value;
			}
		}

		public TimeSpan Time
		{
			get
			{
				return time;
			}
			set
			{
				time = value;
			}
		}
	}
}
