using System.Xml.Serialization;

namespace CalraNia.GpsTrainer.com.gpstrainer.www
{
	/// <summary>
	/// A data type of the web service: the rectangle around a course's waypoints. Nothing in the
	/// program reads it, so it carries no fields.
	/// </summary>
	[XmlType(Namespace = "http://routecoach.example/")]
	public class LatLongRectangle
	{
	}
}
