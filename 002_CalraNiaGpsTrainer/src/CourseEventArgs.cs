/*
 * Event data carrying a single Course, set at construction and read-only afterwards.
 */
using System;

namespace CalraNia.GpsTrainer {
	public class CourseEventArgs : EventArgs {
		private Course c;
		public Course Course { get { return c; } }
		public CourseEventArgs (Course c) {
			this.c = c;
		}
	}
}
