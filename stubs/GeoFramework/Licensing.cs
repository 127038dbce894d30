// Part of the stand-in for the GeoFramework GPS library: licence registration.
namespace GeoFramework.Licensing
{
	/// <summary>Takes the licence keys the program registers; nothing keeps or checks them here.</summary>
	public static class GeoFrameworksLicenseProvider
	{
		/// <summary>Takes a licence key.</summary>
		public static void AddLicense(string key)
		{
		}
	}
}
