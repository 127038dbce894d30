// Part of the stand-in for the GeoFramework GPS library: licence registration.
using System.Collections.Generic;

namespace GeoFramework.Licensing
{
	/// <summary>Records the licence keys the program registers; nothing checks them here.</summary>
	public static class GeoFrameworksLicenseProvider
	{
		private static readonly List<string> licenses = new List<string>();

		/// <summary>Records a licence key.</summary>
		public static void AddLicense(string key)
		{
			lock (licenses)
				licenses.Add(key);
		}
	}
}
