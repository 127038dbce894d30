using System;
using System.Globalization;
using System.IO;
using System.Threading;
using GeoFramework.Gps.Nmea;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Replays a recorded .gps file (the raw NMEA lines that "Log GPS Data" writes) into the GPS
	/// interpreter on a background thread, at the pace the RMC times were recorded. It feeds the
	/// interpreter directly, so it works whether or not the interpreter is started.
	/// </summary>
	public class Simulate : IDisposable
	{
		private NmeaInterpreter gps;
		private RunState runState;
		private string file;
		private StreamReader reader;
		private ManualResetEvent abort = new ManualResetEvent(false);
		private volatile bool running = false;

		public Simulate(NmeaInterpreter gps, RunState runState, string file)
		{
			this.gps = gps;
			this.runState = runState;
			this.file = file;
		}

		/// <summary>
		/// Opens the file before the replay starts, so its errors reach the caller:
		/// FileNotFoundException, DirectoryNotFoundException, ArgumentException (empty name),
		/// PathTooLongException, IOException.
		/// </summary>
		public void Start()
		{
			reader = new StreamReader(file);
			running = true;
			BackgroundThread.Start(new ThreadStart(Replay), "Simulate");
		}

		/// <summary>
		/// True from Start until the file ends or the replay is aborted.
		/// </summary>
		public bool IsRunning
		{
			get { return running; }
		}

		/// <summary>
		/// Asks the replay to stop; it stops before the next line. Harmless when not running.
		/// </summary>
		public void BeginAbort()
		{
			abort.Set();
		}

		public void Dispose()
		{
			BeginAbort();
		}

		/// <summary>
		/// Waits before each RMC line for the time since the previous one, then hands every line
		/// to the interpreter. A file played to its end raises the run state's
		/// SimulationCompletedEvent once IsRunning is false.
		/// </summary>
		private void Replay()
		{
			bool completed = false;
			try
			{
				DateTime? prev = null;
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					DateTime? time = RmcTime(line);
					int wait = 0;
					if (time != null)
					{
						if (prev != null && time > prev)
							wait = (int)(time.Value - prev.Value).TotalMilliseconds;
						prev = time;
					}
					if (abort.WaitOne(wait, false))
						break;
					try
					{
						gps.Parse(line);
					}
					catch (Exception e)
					{
						// A failed event handler is logged and the replay goes on, as with a device.
						Logging.LogErrors.Log(e);
					}
				}
				completed = line == null;
			}
			catch (Exception e)
			{
				Logging.LogErrors.Log(e);
			}
			finally
			{
				reader.Close();
				running = false;
			}
			if (completed)
				runState.OnSimulationCompletedEvent();
		}

		/// <summary>
		/// The UTC date and time of an RMC sentence (fields 1 hhmmss.sss and 9 ddmmyy), or null
		/// for other lines.
		/// </summary>
		private static DateTime? RmcTime(string line)
		{
			string[] f = line.Split(',');
			double hms;
			DateTime date;
			if (f.Length < 10 || !f[0].StartsWith("$") || !f[0].EndsWith("RMC")
				|| !double.TryParse(f[1], NumberStyles.Float, CultureInfo.InvariantCulture, out hms))
				return null;
			if (!DateTime.TryParseExact(f[9], "ddMMyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				date = DateTime.MinValue;
			return date.AddHours((int)(hms / 10000)).AddMinutes((int)(hms / 100) % 100).AddSeconds(hms % 100);
		}
	}
}
