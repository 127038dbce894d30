// Part of the stand-in for the GeoFramework GPS library: detection of the GPS receiver.
using System;
using System.IO;
using System.Threading;

namespace GeoFramework.IO
{
	/// <summary>
	/// A GPS receiver: a serial NMEA source reached through a file path (a serial port,
	/// a pseudo-terminal or a named pipe).
	/// </summary>
	public class Device
	{
		internal Device(string path)
		{
			Path = path;
		}

		/// <summary>The path read for NMEA sentences.</summary>
		internal string Path { get; private set; }

		public override string ToString() { return Path; }
	}

	/// <summary>A device that was detected or failed.</summary>
	public class DeviceEventArgs : EventArgs
	{
		public DeviceEventArgs(Device device)
		{
			Device = device;
		}

		public Device Device { get; private set; }
	}

	/// <summary>
	/// Finds the GPS receiver. On this machine the receiver is the path named by the environment
	/// variable GPSTRAINER_GPS_PORT (e.g. a socat pseudo-terminal or a named pipe fed with a
	/// recorded .gps file).
	/// </summary>
	public static class Devices
	{
		/// <summary>The environment variable naming the receiver's path.</summary>
		internal const string PortVariable = "GPSTRAINER_GPS_PORT";

		private static readonly object syncRoot = new object();
		private static Device registered;
		private static Device detected;
		private static Thread detection;

		/// <summary>Raised when Detect begins.</summary>
		public static event EventHandler DeviceDetectionStarted;
		/// <summary>Raised on a background thread when the receiver is found.</summary>
		public static event EventHandler<DeviceEventArgs> DeviceDetected;
		/// <summary>Raised on a background thread when no receiver can be found.</summary>
		public static event EventHandler<DeviceEventArgs> DeviceFailure;

		/// <summary>Stop detecting after the first device found (there is only one here).</summary>
		public static bool IsOnlyFirstDeviceDetected { get; set; }

		/// <summary>The receiver found by the last detection, or null.</summary>
		internal static Device DetectedDevice
		{
			get { lock (syncRoot) return detected; }
		}

		/// <summary>Adds a known receiver; detection reports it when its path exists.</summary>
		public static void RegisterGpsDevice(Device device)
		{
			lock (syncRoot)
				registered = device;
		}

		/// <summary>Raises DeviceDetectionStarted, then looks for the receiver on a background thread.</summary>
		public static void Detect()
		{
			EventHandler started = DeviceDetectionStarted;
			if (started != null)
				started(null, EventArgs.Empty);
			Thread t = new Thread(DetectDevice);
			t.IsBackground = true;
			t.Name = "GPS device detection";
			lock (syncRoot)
				detection = t;
			t.Start();
		}

		/// <summary>Abandons a detection in progress; its result is not reported.</summary>
		public static void CancelDetection()
		{
			lock (syncRoot)
				detection = null;
		}

		private static void DetectDevice()
		{
			string path = Environment.GetEnvironmentVariable(PortVariable);
			Device device;
			lock (syncRoot)
				device = registered != null && File.Exists(registered.Path) ? registered : new Device(path ?? "");
			bool found = !string.IsNullOrEmpty(device.Path) && File.Exists(device.Path);
			EventHandler<DeviceEventArgs> handler;
			lock (syncRoot)
			{
				if (detection != Thread.CurrentThread)
					return;
				detection = null;
				if (found)
					detected = device;
				handler = found ? DeviceDetected : DeviceFailure;
			}
			if (handler != null)
				handler(null, new DeviceEventArgs(device));
		}
	}
}

namespace GeoFramework.IO.HewlettPackard
{
	/// <summary>HP iPAQ integrated GPS: not present on this machine.</summary>
	public static class Ipaq
	{
		/// <summary>Always false here.</summary>
		public static bool IsSupported { get { return false; } }

		/// <summary>The iPAQ's built-in receiver (its Windows CE port).</summary>
		public static Device IntegratedGpsDevice { get { return new Device("GPD1:"); } }
	}
}
