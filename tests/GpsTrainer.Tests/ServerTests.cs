using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CalraNia.GpsTrainer;
using Xunit;

namespace CalraNia.GpsTrainer.Tests
{
	/// <summary>
	/// The jobs that reach the server (stubs/Server, started here on a free port with its own copy of
	/// www, reached as the http_proxy): the course clips after restore or sync, and Check For Updates.
	/// </summary>
	public class ServerTests : IDisposable
	{
		const string ClipFolder = "00000000-0000-0000-0000-000000000001";
		static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
		readonly string www = Path.Combine(Path.GetTempPath(), "gpstrainer-www-" + Guid.NewGuid().ToString("N"));
		// The program's own folder (the shadow copy the runner loads it from) and its sound folder.
		readonly string program = Utilities.GetPath.Replace('\\', '/');
		readonly string sound = Path.GetFullPath(Utilities.GetSoundPath.Replace('\\', '/'));
		readonly List<string> requests = new List<string>();
		readonly IWebProxy oldProxy = WebRequest.DefaultWebProxy;
		readonly string oldHttpProxy = Environment.GetEnvironmentVariable("http_proxy");
		Process server;

		public ServerTests()
		{
			foreach (string file in Directory.GetFiles(Path.Combine(Bin, "../../../../../stubs/Server/www"), "*", SearchOption.AllDirectories))
			{
				string copy = www + file.Substring(file.IndexOf("/www/") + 4);
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			File.Delete(program + "GpsTrainer.cab");
			RootClass.Root.CurrentUser = new User("demo", "demo", "", "", "", "", "", "", DateTime.Now, true, -1);
		}

		/// <summary>
		/// Starts the server on a free port and points http_proxy at it, the way the README starts the
		/// program. Mono reads http_proxy once, into WebRequest.DefaultWebProxy, so that is built again
		/// from it the way Mono does (GetSystemWebProxy).
		/// </summary>
		void StartServer()
		{
			int port = FreePort();
			ProcessStartInfo start = new ProcessStartInfo("mono", "GpsTrainerServer.exe " + port + " \"" + www + "\"");
			start.WorkingDirectory = Bin;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			server = Process.Start(start);
			server.OutputDataReceived += (s, e) => { lock (requests) { requests.Add(e.Data); Monitor.Pulse(requests); } };
			server.BeginOutputReadLine();
			lock (requests)
				Assert.True(requests.Count > 0 || Monitor.Wait(requests, 10000), "server did not start");
			Assert.StartsWith("Listening", requests[0]);
			UseProxy(port);
		}

		static void UseProxy(int port)
		{
			Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
			WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
		}

		static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public void Dispose()
		{
			if (server != null)
			{
				server.Kill();
				server.WaitForExit();
			}
			Environment.SetEnvironmentVariable("http_proxy", oldHttpProxy);
			WebRequest.DefaultWebProxy = oldProxy;
			Directory.Delete(www, true);
		}

		/// <summary>
		/// Shows the update form as MainForm's Check For Updates does; answers every message box with
		/// Yes and keeps its text; closes the form once its work has finished (or after 30 s).
		/// </summary>
		static List<string> CheckForUpdates(out UpdateForm form)
		{
			DateTime end = DateTime.Now.AddSeconds(30);
			UpdateForm f = form = new UpdateForm();
			List<string> boxes = Shared.Dialogs(() => f.ShowDialog(), delegate
			{
				if (DateTime.Now > end)
					typeof(DatabaseRestoreForm).GetField("finished", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(f, true);
				if ((bool)Shared.Field(f, "finished"))
					f.Close();
			});
			f.Dispose();
			return boxes;
		}

		static string ControlText(Form f, string name)
		{
			return ((Control)Shared.Field(f, name)).Text;
		}

		string SoundFile(string name)
		{
			return Path.Combine(Path.Combine(sound, ClipFolder), name);
		}

		/// <summary>
		/// Jobs 2 and 11: after the database is created or synchronized the clips the server lists
		/// arrive in the sound folder, and a clip it no longer lists is removed.
		/// </summary>
		[Fact]
		public void DownloadAudioFiles_FetchesListedClipsAndPrunesTheRest()
		{
			StartServer();
			if (Directory.Exists(Path.Combine(sound, ClipFolder)))
				Directory.Delete(Path.Combine(sound, ClipFolder), true);
			Directory.CreateDirectory(Path.Combine(sound, ClipFolder));
			File.WriteAllText(SoundFile("stale.wav"), "old");
			string served = Path.Combine(www, "CourseProfiles/" + ClipFolder + "/20080101120000.wav");
			File.WriteAllText(served, "RIFF clip");

			DataLayer.DownloadAudioFiles("demo");

			Assert.Equal("RIFF clip", File.ReadAllText(SoundFile("20080101120000.wav")));
			Assert.True(File.Exists(SoundFile("20080101120500.wav")));
			Assert.False(File.Exists(SoundFile("stale.wav")));
		}

		/// <summary>
		/// Job 17: a manifest with the program's own version means no update.
		/// </summary>
		[Fact]
		public void CheckForUpdates_SameVersion_SaysNoUpdates()
		{
			StartServer();
			UpdateForm f;

			List<string> boxes = CheckForUpdates(out f);

			Assert.Empty(boxes);
			Assert.Equal("There are currently no updates available", ControlText(f, "labelStatus"));
		}

		/// <summary>
		/// Job 17: another version is offered; on Yes the account check (never active) refuses and
		/// nothing is downloaded or installed.
		/// </summary>
		[Fact]
		public void CheckForUpdates_OtherVersion_RefusedByAccountCheck()
		{
			StartServer();
			File.WriteAllText(Path.Combine(www, "Download/manifest.ppc.wce4.arm4.xml"),
				"<Manifest><Version>2.0.0.0</Version><Files><string>GpsTrainer.cab</string></Files><FileLengths><long>4</long></FileLengths><FilesToDelete /></Manifest>");
			File.WriteAllText(Path.Combine(www, "Download/GpsTrainer.cab"), "cab!");
			UpdateForm f;

			List<string> boxes = CheckForUpdates(out f);

			Assert.Equal(2, boxes.Count);
			Assert.StartsWith("Download the new version 2.0.0.0 of gpsTrainer?", boxes[0]);
			Assert.StartsWith("Your license has expired.", boxes[1]);
			Assert.False(File.Exists(program + "GpsTrainer.cab"));
			lock (requests)
				Assert.DoesNotContain(requests, r => r != null && r.Contains("GpsTrainer.cab"));
		}

		/// <summary>
		/// With no server: Check For Updates says it cannot connect, and the clips on the device are
		/// kept (nothing is pruned without the server's list).
		/// </summary>
		[Fact]
		public void NoServer_UnableToConnect_ClipsKept()
		{
			UseProxy(FreePort());
			Directory.CreateDirectory(Path.Combine(sound, ClipFolder));
			File.WriteAllText(SoundFile("kept.wav"), "kept");
			UpdateForm f;

			List<string> boxes = CheckForUpdates(out f);
			DataLayer.DownloadAudioFiles("demo");

			Assert.Empty(boxes);
			Assert.StartsWith("Unable to connect to server", ControlText(f, "textBox1"));
			Assert.True(File.Exists(SoundFile("kept.wav")));
			File.Delete(SoundFile("kept.wav"));
		}
	}
}
