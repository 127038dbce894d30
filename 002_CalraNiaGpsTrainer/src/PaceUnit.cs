namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Summary description for PaceUnit.
	/// </summary>
	public enum PaceUnit {MinPerMile, MinPerKilo};
}
