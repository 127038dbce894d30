using System;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// The root of the program's data: the signed-in user and the courses, their races and the
	/// category tables, loaded from the database by FillRoot.
	/// </summary>
	public class RootClass
	{
		private static RootClass root = new RootClass();
		private User currentUser = new User();
		private CourseList courses = new CourseList();
		private CourseCategoryDictionary courseCategories = new CourseCategoryDictionary();
		private RacingCategoryList racingCategories = new RacingCategoryList();

		private RootClass() { }

		public static RootClass Root
		{
			get { return root; }
		}

		/// <summary>
		/// Reloads the courses, each with its races, and the category tables; the current user is
		/// kept.
		/// </summary>
		public static void FillRoot()
		{
			root.courseCategories = DataLayer.CourseCategories();
			root.racingCategories = DataLayer.RacingCategories();
			CourseList list = DataLayer.Courses();
			foreach (Course c in list)
				c.Races.AddRange(DataLayer.Races(c));
			root.courses = list;
		}

		/// <summary>
		/// A new, empty user until sign-in sets the real one.
		/// </summary>
		public User CurrentUser
		{
			get { return currentUser; }
			set { currentUser = value; }
		}

		public CourseList Courses
		{
			get { return courses; }
		}

		/// <summary>
		/// The courses of one category in the order of Courses; a null category gives them all.
		/// </summary>
		public CourseList CourseList(CourseCategory category)
		{
			CourseList list = new CourseList();
			foreach (Course c in courses)
				if (category == null || c.CourseCategoryKey == category.Key)
					list.Add(c);
			return list;
		}

		public CourseCategoryDictionary CourseCategories
		{
			get { return courseCategories; }
		}

		public RacingCategoryList RacingCategories
		{
			get { return racingCategories; }
		}
	}
}
