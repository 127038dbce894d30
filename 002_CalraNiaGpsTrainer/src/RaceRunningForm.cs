namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// The running screen while racing against an earlier race.
	/// </summary>
	public class RaceRunningForm : RunningForm
	{
		private RaceRunningForm() : base(RunningMode.Racing)
		{
		}
	}
}
