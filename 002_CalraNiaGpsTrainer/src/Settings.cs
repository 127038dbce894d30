using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using GeoFramework;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// The program's key/value settings, kept in Settings.xml beside the program so that they can
	/// be read before sign-in. Not synchronized: callers lock the instance.
	/// </summary>
	public class Settings
	{
		private static readonly string FilePath = Utilities.GetPath + "Settings.xml";
		private string[,] defaults;
		private Dictionary<string, string> values = new Dictionary<string, string>();

		/// <summary>
		/// The defaults apply at once, before Read.
		/// </summary>
		public Settings(string[,] defaults)
		{
			this.defaults = defaults;
			SetDefaults();
		}

		private void SetDefaults()
		{
			values.Clear();
			for (int i = 0; i < defaults.GetLength(0); i++)
				values[defaults[i, 0]] = defaults[i, 1];
		}

		/// <summary>
		/// The time the settings file was last written; a missing file gives the file system's
		/// earliest time, so any server copy is newer.
		/// </summary>
		public static DateTime GetLastModified
		{
			get { return File.GetLastWriteTime(FilePath); }
		}

		/// <summary>
		/// Starts again from the defaults and lays the file's values over them. With no file (the
		/// first run) only the defaults remain.
		/// </summary>
		public void Read()
		{
			SetDefaults();
			if (!File.Exists(FilePath))
				return;
			XmlDocument doc = new XmlDocument();
			doc.Load(FilePath);
			foreach (XmlElement e in doc.SelectNodes("/configuration/appSettings/add"))
				values[e.GetAttribute("key")] = e.GetAttribute("value");
		}

		public void Write()
		{
			File.WriteAllText(FilePath, ToString());
		}

		/// <summary>
		/// Missing keys read as an empty string.
		/// </summary>
		public string GetString(string key)
		{
			return GetString(key, "");
		}

		public string GetString(string key, string def)
		{
			string value;
			return values.TryGetValue(key, out value) ? value : def;
		}

		/// <summary>
		/// True only for a stored "True" (any case); missing or other values read as false.
		/// </summary>
		public bool GetBool(string key)
		{
			bool value;
			bool.TryParse(GetString(key), out value);
			return value;
		}

		/// <summary>
		/// Parses the stored text in the invariant culture; a missing or unreadable value gives def.
		/// </summary>
		public Distance GetDistance(string key, Distance def)
		{
			string value = GetString(key);
			if (value.Length == 0)
				return def;
			try
			{
				return new Distance(value, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return def;
			}
		}

		public TimeSpan GetTimeSpan(string key, TimeSpan def)
		{
			TimeSpan value;
			return TimeSpan.TryParse(GetString(key), out value) ? value : def;
		}

		public void SetValue(string key, string value)
		{
			values[key] = value;
		}

		/// <summary>
		/// Stored as "True" or "False".
		/// </summary>
		public void SetValue(string key, bool value)
		{
			values[key] = value.ToString();
		}

		/// <summary>
		/// The configuration XML: &lt;configuration&gt;&lt;appSettings&gt; with one
		/// &lt;add key="..." value="..."/&gt; per setting. Written to the file and sent to the server.
		/// </summary>
		public override string ToString()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement appSettings = doc.CreateElement("appSettings");
			doc.AppendChild(doc.CreateElement("configuration")).AppendChild(appSettings);
			foreach (KeyValuePair<string, string> pair in values)
			{
				XmlElement add = doc.CreateElement("add");
				add.SetAttribute("key", pair.Key);
				add.SetAttribute("value", pair.Value);
				appSettings.AppendChild(add);
			}
			StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
			XmlTextWriter xw = new XmlTextWriter(sw);
			xw.Formatting = Formatting.Indented;
			xw.IndentChar = '\t';
			xw.Indentation = 1;
			doc.WriteContentTo(xw);
			xw.Flush();
			return sw.ToString();
		}
	}
}
