namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// The running screen while a new course is recorded.
	/// </summary>
	public class CourseRunningForm : RunningForm
	{
		private CourseRunningForm() : base(RunningMode.Course)
		{
		}
	}
}
