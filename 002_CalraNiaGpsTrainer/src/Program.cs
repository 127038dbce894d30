/*
 * Application entry point: it registers GeoFramework licenses, runs the start form until it
 * closes, and reports any escaping exception. Afterwards it always releases the GPS, device
 * detection, forms, data layer and log.
 */
using System;

using System.Windows.Forms;
using GeoFramework.IO;
using GeoFramework.Gps;
using GeoFramework.Licensing;

namespace CalraNia.GpsTrainer
{
	class Program
	{
		public Program()
		{
			
		}

		[STAThread]
		static void Main() 
		{
            try 
            {
                     
                // The licenses are added before any form runs, so GeoFramework types created by
                // the start form already have them.
                GeoFrameworksLicenseProvider.AddLicense("GEOFRAMEWORK-LICENSE-KEY-1");
                GeoFrameworksLicenseProvider.AddLicense("GEOFRAMEWORK-LICENSE-KEY-2");
		
                Application.Run(Globals.StartForm);
            }
            catch(Exception ex)
            {
                Logging.LogErrors.Log(ex);
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs after a normal exit and after a reported error alike; the log stream is the
                // last thing closed.
                Globals.Gps.Dispose();
                Devices.CancelDetection();
                FormManager.Shutdown();
                DataLayer.Close();
                Logging.CloseLogStream();
            }
		}

	}
}
