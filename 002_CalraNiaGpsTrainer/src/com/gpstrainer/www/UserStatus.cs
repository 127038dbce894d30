using System;
using System.Xml.Serialization;

namespace CalraNia.GpsTrainer.com.gpstrainer.www
{
	/// <summary>
	/// A data type of the web service: the account state the server reports for a login.
	/// </summary>
	[XmlType(Namespace = "http://routecoach.example/")]
	public class UserStatus
	{
		/// <summary>
		/// False when the licence has lapsed.
		/// </summary>
		public bool IsActive { get; set; }

		/// <summary>
		/// When the server's copy of the program configuration was last written.
		/// </summary>
		public DateTime ProgramConfigurationTimestamp { get; set; }
	}
}
