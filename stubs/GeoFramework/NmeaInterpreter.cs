// Part of the stand-in for the GeoFramework GPS library: the NMEA-0183 interpreter.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using GeoFramework.IO;

namespace GeoFramework.Gps.Nmea
{
	/// <summary>
	/// Reads NMEA sentences ($GPRMC, $GPGGA, $GPGSA) from the detected device on a background thread
	/// and raises an event for each piece of data. Parse feeds it one sentence from elsewhere.
	/// </summary>
	public class NmeaInterpreter : IDisposable
	{
		private readonly object syncRoot = new object();
		/// <summary>Identifies the current reading session; a thread whose session ended raises nothing.</summary>
		private object session;
		private Stream input;
		private Stream recording;
		private Timer watchdog;
		private DateTime lastRead;
		private bool timedOut;
		private bool hasFix;
		private DateTime utcDate = DateTime.MinValue;
		private Position lastPosition;

		/// <summary>An interpreter not yet reading.</summary>
		public NmeaInterpreter()
		{
			Altitude = Distance.Empty;
			UtcDateTime = DateTime.MinValue;
			ReadTimeout = TimeSpan.FromSeconds(10);
		}

		/// <summary>Raised when the receiver's UTC date and time change.</summary>
		public event EventHandler<DateTimeEventArgs> UtcDateTimeChanged;
		/// <summary>Raised for every position fix.</summary>
		public event PositionEventHandler PositionReceived;
		/// <summary>Raised when a position fix differs from the previous one.</summary>
		public event PositionEventHandler PositionChanged;
		/// <summary>Raised for every course over ground.</summary>
		public event EventHandler<AzimuthEventArgs> BearingReceived;
		/// <summary>Raised for every altitude (from $GPGGA).</summary>
		public event EventHandler<DistanceEventArgs> AltitudeReceived;
		/// <summary>Raised for every speed over ground.</summary>
		public event EventHandler<SpeedEventArgs> SpeedReceived;
		/// <summary>Raised when the receiver gains or loses its fix.</summary>
		public event EventHandler FixObtained;
		public event EventHandler FixLost;
		/// <summary>Raised when the device's stream ends or fails.</summary>
		public event EventHandler Disconnected;
		/// <summary>Raised when no data arrives for ReadTimeout.</summary>
		public event ExceptionEventHandler TimeoutOccurred;
		/// <summary>Raised for a sentence that cannot be used (e.g. a bad checksum); the sentence is skipped.</summary>
		public event EventHandler<NmeaSentenceExceptionEventArgs> SentenceExceptionOccurred;

		/// <summary>The last altitude above sea level; Distance.Empty until the first $GPGGA.</summary>
		public Distance Altitude { get; private set; }
		/// <summary>The last UTC date and time from the receiver.</summary>
		public DateTime UtcDateTime { get; private set; }
		/// <summary>How long without data before TimeoutOccurred.</summary>
		public TimeSpan ReadTimeout { get; set; }
		/// <summary>Dilutions of precision from $GPGGA and $GPGSA (0 until reported).</summary>
		public DilutionOfPrecision HorizontalDilutionOfPrecision { get; private set; }
		public DilutionOfPrecision VerticalDilutionOfPrecision { get; private set; }
		/// <summary>True once a $GPGSA sentence has reported a vertical dilution of precision.</summary>
		public bool IsVerticalDilutionOfPrecisionSupported { get; private set; }

		/// <summary>
		/// Opens the detected device and reads it on a background thread. Does nothing when already
		/// reading; throws when no device has been found.
		/// </summary>
		public void Start()
		{
			Device device = Devices.DetectedDevice;
			string path = device != null ? device.Path : Environment.GetEnvironmentVariable(Devices.PortVariable);
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				throw new InvalidOperationException("No GPS device was found. Set " + Devices.PortVariable + " to the path of a serial NMEA source.");
			object current = new object();
			lock (syncRoot)
			{
				if (session != null)
					return;
				session = current;
				lastRead = DateTime.UtcNow;
				timedOut = false;
				watchdog = new Timer(CheckTimeout, current, 1000, 1000);
			}
			Thread reader = new Thread(delegate() { Read(path, current); });
			reader.IsBackground = true;
			reader.Name = "NMEA reader";
			reader.Start();
		}

		/// <summary>Stops reading; safe to call twice and from any thread.</summary>
		public void Stop()
		{
			Stream s;
			lock (syncRoot)
			{
				session = null;
				s = input;
				input = null;
				if (watchdog != null)
					watchdog.Dispose();
				watchdog = null;
			}
			if (s != null)
				s.Dispose();
		}

		/// <summary>Stops reading and recording.</summary>
		public void Dispose()
		{
			Stop();
			StopRecording();
		}

		/// <summary>Writes every sentence line read from the device to the stream; null stops recording.</summary>
		public void StartRecording(Stream stream)
		{
			lock (syncRoot)
				recording = stream;
		}

		/// <summary>Stops recording; the stream is left alone (it may already be closed).</summary>
		public void StopRecording()
		{
			lock (syncRoot)
				recording = null;
		}

		private bool IsCurrent(object current)
		{
			lock (syncRoot)
				return session == current;
		}

		private void Read(string path, object current)
		{
			try
			{
				Stream s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
				lock (syncRoot)
				{
					if (session != current)
					{
						s.Dispose();
						return;
					}
					input = s;
				}
				StreamReader reader = new StreamReader(s, Encoding.ASCII);
				string line;
				while ((line = reader.ReadLine()) != null && IsCurrent(current))
				{
					lock (syncRoot)
					{
						lastRead = DateTime.UtcNow;
						timedOut = false;
					}
					Record(line);
					try
					{
						Parse(line);
					}
					catch (Exception ex)
					{
						// An event handler failed; the reader goes on with the next sentence.
						OnSentenceException(line, ex);
					}
				}
			}
			catch (Exception)
			{
				// A failed read ends the stream like its end does.
			}
			if (IsCurrent(current))
			{
				Stop();
				EventHandler handler = Disconnected;
				if (handler != null)
					handler(this, EventArgs.Empty);
			}
		}

		private void Record(string line)
		{
			lock (syncRoot)
			{
				if (recording == null)
					return;
				try
				{
					byte[] bytes = Encoding.ASCII.GetBytes(line + "\r\n");
					recording.Write(bytes, 0, bytes.Length);
					recording.Flush();
				}
				catch (Exception)
				{
					// The stream was closed before StopRecording: stop writing to it.
					recording = null;
				}
			}
		}

		private void CheckTimeout(object current)
		{
			lock (syncRoot)
			{
				if (session != current || timedOut || DateTime.UtcNow - lastRead < ReadTimeout)
					return;
				timedOut = true;
			}
			ExceptionEventHandler handler = TimeoutOccurred;
			if (handler != null)
				handler(this, new ExceptionEventArgs(new TimeoutException("No GPS data for " + ReadTimeout + ".")));
		}

		private void OnSentenceException(string sentence, Exception ex)
		{
			EventHandler<NmeaSentenceExceptionEventArgs> handler = SentenceExceptionOccurred;
			if (handler != null)
				handler(this, new NmeaSentenceExceptionEventArgs(sentence, ex));
		}

		/// <summary>
		/// Interprets one NMEA sentence line and raises its events on the calling thread. A bad
		/// checksum or malformed field raises SentenceExceptionOccurred and the sentence is skipped;
		/// sentences other than $GPRMC, $GPGGA and $GPGSA are ignored.
		/// </summary>
		public void Parse(string sentence)
		{
			if (sentence == null)
				return;
			string line = sentence.Trim();
			if (line.Length == 0 || line[0] != '$')
				return;
			string[] f;
			try
			{
				f = Fields(line);
			}
			catch (FormatException ex)
			{
				OnSentenceException(sentence, ex);
				return;
			}
			if (f[0].EndsWith("RMC"))
				ParseRmc(sentence, f);
			else if (f[0].EndsWith("GGA"))
				ParseGga(sentence, f);
			else if (f[0].EndsWith("GSA"))
				ParseGsa(sentence, f);
		}

		/// <summary>Checks the checksum (when present) and splits the sentence into its fields.</summary>
		private static string[] Fields(string line)
		{
			int star = line.IndexOf('*');
			string body = star < 0 ? line.Substring(1) : line.Substring(1, star - 1);
			if (star >= 0)
			{
				int sum = 0;
				foreach (char c in body)
					sum ^= c;
				int expected;
				if (!int.TryParse(line.Substring(star + 1).Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out expected) || expected != sum)
					throw new FormatException("Bad NMEA checksum: " + line);
			}
			return body.Split(',');
		}

		private static double Number(string field)
		{
			return double.Parse(field, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		/// <summary>Reads ddmm.mmmm (or dddmm.mmmm) with its hemisphere letter as decimal degrees.</summary>
		private static double Degrees(string value, string hemisphere)
		{
			double v = Number(value);
			double degrees = Math.Floor(v / 100);
			degrees += (v - degrees * 100) / 60;
			return hemisphere == "S" || hemisphere == "W" ? -degrees : degrees;
		}

		/// <summary>Reads hhmmss(.sss) as a time of day.</summary>
		private static TimeSpan TimeOfDay(string field)
		{
			double v = Number(field);
			int hms = (int)Math.Floor(v);
			return new TimeSpan(0, hms / 10000, (hms / 100) % 100, hms % 100, (int)Math.Round((v - hms) * 1000));
		}

		/// <summary>$GPRMC: UTC date and time, fix status, position, speed and course.</summary>
		private void ParseRmc(string sentence, string[] f)
		{
			DateTime time = DateTime.MinValue;
			bool valid;
			Position position = null;
			double knots = -1, course = -1;
			try
			{
				if (f[1].Length > 0 && f[9].Length == 6)
				{
					int date = int.Parse(f[9], CultureInfo.InvariantCulture);
					int year = date % 100;
					utcDate = new DateTime(year < 80 ? 2000 + year : 1900 + year, (date / 100) % 100, date / 10000, 0, 0, 0, DateTimeKind.Utc);
					time = utcDate + TimeOfDay(f[1]);
				}
				valid = f[2] == "A";
				if (valid && f[3].Length > 0 && f[5].Length > 0)
					position = new Position(new Latitude(Degrees(f[3], f[4])), new Longitude(Degrees(f[5], f[6])));
				if (valid && f[7].Length > 0)
					knots = Number(f[7]);
				if (valid && f[8].Length > 0)
					course = Number(f[8]);
			}
			catch (Exception ex)
			{
				OnSentenceException(sentence, new FormatException("Malformed NMEA sentence: " + sentence, ex));
				return;
			}
			SetTime(time);
			SetFix(valid);
			if (course >= 0)
				Raise(BearingReceived, new AzimuthEventArgs(new Azimuth(course)));
			if (knots >= 0)
				Raise(SpeedReceived, new SpeedEventArgs(new Speed(knots, SpeedUnit.Knots)));
			if (position != null)
			{
				PositionEventArgs e = new PositionEventArgs(position, UtcDateTime);
				PositionEventHandler received = PositionReceived;
				if (received != null)
					received(this, e);
				if (position != lastPosition)
				{
					lastPosition = position;
					PositionEventHandler changed = PositionChanged;
					if (changed != null)
						changed(this, e);
				}
			}
		}

		/// <summary>$GPGGA: UTC time, fix quality, horizontal dilution of precision and altitude.</summary>
		private void ParseGga(string sentence, string[] f)
		{
			DateTime time = DateTime.MinValue;
			bool valid;
			double altitude = double.NaN;
			try
			{
				if (f[1].Length > 0 && utcDate != DateTime.MinValue)
					time = utcDate + TimeOfDay(f[1]);
				valid = f[6].Length > 0 && f[6] != "0";
				if (valid && f[8].Length > 0)
					HorizontalDilutionOfPrecision = new DilutionOfPrecision((float)Number(f[8]));
				if (valid && f[9].Length > 0)
					altitude = Number(f[9]);
			}
			catch (Exception ex)
			{
				OnSentenceException(sentence, new FormatException("Malformed NMEA sentence: " + sentence, ex));
				return;
			}
			SetTime(time);
			SetFix(valid);
			if (!double.IsNaN(altitude))
			{
				Altitude = Distance.FromMeters(altitude);
				Raise(AltitudeReceived, new DistanceEventArgs(Altitude));
			}
		}

		/// <summary>$GPGSA: fix mode and dilutions of precision.</summary>
		private void ParseGsa(string sentence, string[] f)
		{
			try
			{
				if (f[16].Length > 0)
					HorizontalDilutionOfPrecision = new DilutionOfPrecision((float)Number(f[16]));
				if (f[17].Length > 0)
				{
					VerticalDilutionOfPrecision = new DilutionOfPrecision((float)Number(f[17]));
					IsVerticalDilutionOfPrecisionSupported = true;
				}
			}
			catch (Exception ex)
			{
				OnSentenceException(sentence, new FormatException("Malformed NMEA sentence: " + sentence, ex));
			}
		}

		private void SetTime(DateTime time)
		{
			if (time == DateTime.MinValue || time == UtcDateTime)
				return;
			UtcDateTime = time;
			Raise(UtcDateTimeChanged, new DateTimeEventArgs(time));
		}

		private void SetFix(bool valid)
		{
			if (valid == hasFix)
				return;
			hasFix = valid;
			EventHandler handler = valid ? FixObtained : FixLost;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		private void Raise<T>(EventHandler<T> handler, T e) where T : EventArgs
		{
			if (handler != null)
				handler(this, e);
		}
	}
}
