/*
 * On Windows CE, opens the BAG0: device, sends it a control code that routes GPRS audio to the
 * headset, then closes the handle; on other platforms it does nothing.
 */
using System;

using System.Net.Sockets;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Summary description for BluetoothAudio.
	/// </summary>
	public sealed class BluetoothAudio
	{
		private BluetoothAudio()
		{
		}

		public static void DirectAudioToHeadset()
		{
			IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
			IntPtr hBAG;
			int junk;
			if(Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				hBAG = NativeMethods.CreateFile("BAG0:",0,0,IntPtr.Zero,(uint)ECreationDisposition.OpenExisting,0,IntPtr.Zero);
				if(INVALID_HANDLE_VALUE == hBAG)
				{
				}

				// DeviceIoControlCE takes the returned byte count by reference, so junk must be
				// assigned before the call, and its value is ignored afterwards.
				junk=0;
				// let GPRS and BlueTooth dial-up networking share the same piezo headphone
				NativeMethods.DeviceIoControlCE(hBAG, (int)IOCTL.IOCTL_BAG_SET_GPRS_AUDIO, null, 0, null, 0, ref junk, IntPtr.Zero);

				NativeMethods.CloseHandle(hBAG);
			}
		}
		// CreationDisposition
		enum ECreationDisposition : uint
		{
			New = 1,
			CreateAlways = 2,
			OpenExisting = 3,
			OpenAlways = 4,
			TruncateExisting = 5
		}
	}
}
