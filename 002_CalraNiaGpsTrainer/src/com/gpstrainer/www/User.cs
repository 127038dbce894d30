using System.Xml.Serialization;

namespace CalraNia.GpsTrainer.com.gpstrainer.www
{
	/// <summary>
	/// A data type of the web service, exchanged only by proxy methods the program does not call.
	/// Apart from CalraNia.GpsTrainer.User so that the proxy maps to XML; it carries no fields.
	/// </summary>
	[XmlType(Namespace = "http://routecoach.example/")]
	public class User
	{
	}
}
