using System;
using System.Xml.Serialization;

namespace CalraNia.GpsTrainer.com.gpstrainer.www
{
	/// <summary>
	/// A data type of the web service: a file on the server, its path relative to the sound
	/// folder and its last write time.
	/// </summary>
	[XmlType(Namespace = "http://routecoach.example/")]
	public class GpsFileInfo
	{
		public string Name { get; set; }

		public DateTime LastWriteTime { get; set; }
	}
}
