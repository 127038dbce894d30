using System;
using System.Reflection;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// The program's version, read from the assembly versions.
	/// </summary>
	public sealed class Revision
	{
		private Revision() { }

		private static System.Version ProgramVersion
		{
			get { return typeof(Revision).Assembly.GetName().Version; }
		}

		/// <summary>
		/// The full version, e.g. "1.0.0.0"; compared with the update manifest's version.
		/// </summary>
		public static string Version
		{
			get { return ProgramVersion.ToString(); }
		}

		/// <summary>
		/// Major and minor, e.g. "1.0".
		/// </summary>
		public static string MajorMinor
		{
			get { return ProgramVersion.ToString(2); }
		}

		public static string Build
		{
			get { return ProgramVersion.Build.ToString(); }
		}

		public static string GeoFrameworkVersion
		{
			get { return typeof(GeoFramework.Distance).Assembly.GetName().Version.ToString(); }
		}
	}
}
