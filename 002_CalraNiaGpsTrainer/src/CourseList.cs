/*
 * Keeps a list of courses and sorts it in place by distance, altitude gain, best race time or
 * name, each through its own private comparer. It also finds a course by name, returning the
 * course, or by id, returning its index.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CalraNia.GpsTrainer
{
	public class CourseList : List<Course>
	{
		private class DistanceComparer : IComparer<Course>
		{
			public int Compare(Course c1, Course c2)
			{
				// A null course sorts before any non-null one; non-null courses compare by the
				// chosen field's own CompareTo.
				if (c1 == null)
					return -1;
				else if (c2 == null)
					return 1;
				else
					return c1.ElapsedDistance.CompareTo(c2.ElapsedDistance);
			}
		}

		private class AltitudeComparer : IComparer<Course>
		{
			public int Compare(Course c1, Course c2)
			{
				if (c1 == null)
					return -1;
				else if (c2 == null)
					return 1;
				else
					return c1.AltitudeGain.CompareTo(c2.AltitudeGain);
			}
		}

		private class BestTimeComparer : IComparer<Course>
		{
			public int Compare(Course c1, Course c2)
			{
				if (c1 == null)
					return -1;
				else if (c2 == null)
					return 1;
				else
					return c1.Races.BestTime.CompareTo(c2.Races.BestTime);
			}
		}

		private class NameComparer : IComparer<Course>
		{
			public int Compare(Course c1, Course c2)
			{
				if (c1 == null)
					return -1;
				else if (c2 == null)
					return 1;
				else
					return c1.Name.CompareTo(c2.Name);
			}
		}

		public void SortByDistance()
		{
			Sort(new DistanceComparer());
		}

		public void SortByAltitude()
		{
			Sort(new AltitudeComparer());
		}

		public void SortByBestTime()
		{
			Sort(new BestTimeComparer());
		}

		public void SortByName()
		{
			Sort(new NameComparer());
		}

		/// <summary>
		/// Returns the first course whose Name equals name by ordinal string equality, or null when
		/// none matches.
		/// </summary>
		public Course Find(string name)
		{
			foreach (Course courseRun in this)
			{
				if (courseRun.Name == name)
					return courseRun;
			}
			return null;
		}

		/// <summary>
		/// Returns the position of the first course with that id, or -1 when none has it, so the
		/// result can index the list directly.
		/// </summary>
		public int Find(Guid courseId)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].CourseId == courseId)
					return i;
			}
			return -1;
		}
	}
}
