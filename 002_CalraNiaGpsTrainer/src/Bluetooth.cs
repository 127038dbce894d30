/*
 * Switches the Bluetooth radio on under Windows CE and makes it connectable. Each native call is
 * tried separately, so a missing entry point for one does not stop the other.
 */
using System;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Summary description for Bluetooth.
	/// </summary>
	internal class Bluetooth
	{
		private Bluetooth()
		{
		}

		public static void Enable()
		{
			int on = 1;
			try
			{
				if (Environment.OSVersion.Platform == PlatformID.WinCE) NativeMethods.iPAQSetBlueToothRadio(ref on);
			}
			catch (MissingMethodException)
			{
			}
			try
			{
				if (Environment.OSVersion.Platform == PlatformID.WinCE) NativeMethods.BthSetMode(RadioMode.Connectable);
			}
			catch (MissingMethodException)
			{
			}
		}

		public enum RadioMode
		{
			PowerOff = 0x00,
			Connectable = 0x01,
			Discoverable = 0x02
		}
	}
}
