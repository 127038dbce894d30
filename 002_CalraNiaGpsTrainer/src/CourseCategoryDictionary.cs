using System;
using System.Collections.Generic;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Dictionary of course categories keyed by id.
	/// </summary>
	public class CourseCategoryDictionary : Dictionary<int, CourseCategory>
	{
		public CourseCategoryDictionary()
			: base()
		{
		}

		/// <summary>
		/// Throws KeyNotFoundException when the key is absent. Use Find(string) for a lookup that
		/// returns null instead.
		/// </summary>
		public CourseCategory Find(int key)
		{
			return this[key];
		}

		/// <summary>
		/// Ordinal by Name; every category must have a non-null Name or the sort throws.
		/// </summary>
		private int Compare(CourseCategory c1, CourseCategory c2)
		{
			return c1.Name.CompareTo(c2.Name);
		}

		/// <summary>
		/// Return a sorted list of course categories ( sorted by name )
		/// </summary>
		/// <returns></returns>
		public List<CourseCategory> SortedByValues()
		{
			List<CourseCategory> list = new List<CourseCategory>(this.Values);
			list.Sort(Compare);
			return list;
		}

		/// <summary>
		/// Seach for a value in the dictionary.
		/// </summary>
		/// <param name="value">Value to search for in the dictionary.</param>
		/// <returns>The first category with the given name. If none is found null is returned.</returns>
		public CourseCategory Find(string value)
		{
			// Linear scan, so cost grows with the count. With duplicate names, which match is
			// "first" follows dictionary enumeration order.
			foreach ( int key in this.Keys )
			{
				if ( this[key].Name == value )
					return this[key];
			}

			return null;
		}

		/// <summary>
		/// Helper function to Add a course category to the collection
		/// </summary>
		/// <param name="rc"></param>
		public void Add(CourseCategory rc)
		{
			// A null category is ignored. A duplicate Key throws ArgumentException.
			if ( rc != null )
				this.Add(rc.Key, rc);
		}
	}
}
