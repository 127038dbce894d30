namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Summary description for RunningMode.
	/// </summary>
	public enum RunningMode {Racing = 0, Training, Course}; 
}
