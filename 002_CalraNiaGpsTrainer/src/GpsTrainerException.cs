using System;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// An error in the program's own logic, such as a state change the run state does not allow.
	/// </summary>
	public class GpsTrainerException : Exception
	{
		public GpsTrainerException(string message)
			: base(message)
		{
		}
	}
}
