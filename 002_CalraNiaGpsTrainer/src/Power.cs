namespace CalraNia.GpsTrainer
{
	using System;

	internal sealed class Power
	{
		const int POWER_NAME = 0x00000001;    // POWER_STATE is a string (L"name")
		const int POWER_FORCE = 0x00001000; // force the request
		/// <summary>
		/// Only the latest requirement is tracked. Zero means none is held.
		/// </summary>
		private static IntPtr handle;

		private Power()
		{
			// this class should not be instantiated
		}

		public static void On(Power.PowerState level)
		{
			// Does nothing off Windows CE, and so does Release.
			if ( Environment.OSVersion.Platform == PlatformID.WinCE )
				handle = NativeMethods.SetPowerRequirement("BKL1:", level, POWER_FORCE | POWER_NAME, IntPtr.Zero, 0);
		}

		public static void Release()
		{
			if ( Environment.OSVersion.Platform == PlatformID.WinCE )
			{
				if ( ((int)handle) != 0 )
				{
					NativeMethods.ReleasePowerRequirement(handle);
					// Zeroed so a second Release call does nothing.
					handle = IntPtr.Zero;
				}
			}
		}
		#region PowerState enums

		public enum PowerState
		{
			PwrDeviceUnspecified = -1,
			FULL = 0,      // Full On : full power, full functionality
			LOW = 1,      // Low Power On : fully functional at low power/performance
			STANDBY = 2,      // Standby : partially powered with automatic wake
			SLEEP = 3,      // Sleep : partially powered, w/autowake disabled
			OFF = 4,      // Off : unpowered
			PwrDeviceMaximum = 5
		}

		#endregion
	}
}
