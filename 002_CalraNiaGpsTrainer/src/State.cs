namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Summary description for State.
	/// </summary>
	public enum State {WaitingForGps, WaitingForData, WaitingForStart, Racing, Learning, Finished, Aborted};
}
