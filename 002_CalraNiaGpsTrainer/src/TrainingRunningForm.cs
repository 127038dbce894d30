namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// The running screen while training on a course.
	/// </summary>
	public class TrainingRunningForm : RunningForm
	{
		private TrainingRunningForm() : base(RunningMode.Training)
		{
		}
	}
}
