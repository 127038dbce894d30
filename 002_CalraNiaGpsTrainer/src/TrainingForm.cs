/*
 * A RaceForm put into training mode by its constructor; the constructor is private, so only code
 * inside the class can create one.
 */
#region Using directives

using System.Data.SqlServerCe;
using System.Web;
using System.Web.Services;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml.Serialization;

using GeoFramework;
using GeoFramework.Gps;

using static CalraNia.GpsTrainer.Logging;
#endregion

namespace CalraNia.GpsTrainer {
	public class TrainingForm : RaceForm {
		private TrainingForm () {
			TrainingMode ();
		}
	}
}
