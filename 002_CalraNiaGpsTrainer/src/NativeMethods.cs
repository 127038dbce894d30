using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Device I/O control codes passed to NativeMethods.DeviceIoControlCE.
	/// </summary>
	public enum IOCTL
	{
		/// <summary>
		/// The audio gateway driver's (BAG0:) request to share the headset with GPRS. Its code is
		/// not recorded in this tree; the call is made on Windows CE only.
		/// </summary>
		IOCTL_BAG_SET_GPRS_AUDIO
	}

	/// <summary>
	/// Platform calls: coredll.dll and the device's utility libraries on Windows CE, winmm.dll and
	/// kernel32.dll on the desktop. Callers check the platform before calling.
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>Plays a sound file (desktop).</summary>
		[DllImport("winmm.dll", CharSet = CharSet.Auto)]
		public static extern int PlaySound(string pszSound, IntPtr hmod, int fdwSound);

		/// <summary>Plays a sound file (Windows CE).</summary>
		[DllImport("coredll.dll", EntryPoint = "PlaySound", CharSet = CharSet.Unicode)]
		public static extern int WCE_PlaySound(string pszSound, IntPtr hmod, int fdwSound);

		/// <summary>Free and total bytes of a disk (desktop).</summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		public static extern bool GetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailable, out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes);

		/// <summary>Free and total bytes of a storage card (Windows CE).</summary>
		[DllImport("coredll.dll", EntryPoint = "GetDiskFreeSpaceEx", CharSet = CharSet.Unicode)]
		public static extern bool WCEGetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailable, out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes);

		/// <summary>Keeps the device from suspending.</summary>
		[DllImport("coredll.dll")]
		public static extern void SystemIdleTimerReset();

		/// <summary>Holds a device (e.g. the backlight "BKL1:") at a power level.</summary>
		[DllImport("coredll.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr SetPowerRequirement(string pvDevice, Power.PowerState deviceState, int deviceFlags, IntPtr pvSystemState, int stateFlags);

		/// <summary>Releases a SetPowerRequirement handle.</summary>
		[DllImport("coredll.dll")]
		public static extern int ReleasePowerRequirement(IntPtr handle);

		/// <summary>Opens a driver or file.</summary>
		[DllImport("coredll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

		/// <summary>Sends a control code to a driver.</summary>
		[DllImport("coredll.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
		public static extern int DeviceIoControlCE(IntPtr hDevice, int ioControlCode, byte[] inBuffer, int inBufferSize, byte[] outBuffer, int outBufferSize, ref int bytesReturned, IntPtr overlapped);

		/// <summary>Closes a handle.</summary>
		[DllImport("coredll.dll")]
		public static extern int CloseHandle(IntPtr handle);

		/// <summary>Creates or opens a named mutex; the last error tells whether it existed.</summary>
		[DllImport("coredll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr CreateMutex(IntPtr mutexAttributes, bool initialOwner, string name);

		/// <summary>Finds a top-level window by class or caption.</summary>
		[DllImport("coredll.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr FindWindow(string className, string windowName);

		/// <summary>Brings a window to the front.</summary>
		[DllImport("coredll.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		/// <summary>iPAQ model name, e.g. containing "6515".</summary>
		[DllImport("iPAQUtil.dll", CharSet = CharSet.Unicode)]
		public static extern int iPAQGetModelID(StringBuilder modelId);

		/// <summary>iPAQ main battery charge in percent.</summary>
		[DllImport("iPAQUtil.dll")]
		public static extern int iPAQGetMainBatteryLevel(ref int percent);

		/// <summary>iPAQ suspend timeout on battery, in seconds.</summary>
		[DllImport("iPAQUtil.dll")]
		public static extern int iPAQGetOnBatteryDeviceSuspendTimeOut(ref int timeout);

		/// <summary>Sets the iPAQ suspend timeout on battery, in seconds.</summary>
		[DllImport("iPAQUtil.dll")]
		public static extern int iPAQSetOnBatteryDeviceSuspendTimeOut(ref int timeout);

		/// <summary>Turns the iPAQ Bluetooth radio on (1) or off (0).</summary>
		[DllImport("iPAQUtil.dll")]
		public static extern int iPAQSetBlueToothRadio(ref int on);

		/// <summary>Sets the Microsoft Bluetooth stack's radio mode.</summary>
		[DllImport("BthUtil.dll")]
		public static extern int BthSetMode(Bluetooth.RadioMode mode);

		/// <summary>Frees a hardware key from the shell so that RegisterHotKey can take it.</summary>
		[DllImport("coredll.dll")]
		public static extern bool UnregisterFunc1(uint modifiers, int id);

		/// <summary>Sends a hardware key to a window as WM_HOTKEY.</summary>
		[DllImport("coredll.dll")]
		public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint modifiers, uint virtualKey);

		/// <summary>Takes a hardware key that RegisterHotKey gave a window back from it.</summary>
		[DllImport("coredll.dll")]
		public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

		/// <summary>A key's state; bit 0x8000 is set while it is down.</summary>
		[DllImport("coredll.dll")]
		public static extern short GetAsyncKeyState(int virtualKey);
	}
}
