/*
 * Checks a server manifest for a newer build and installs it. The constructor derives the
 * platform-specific manifest name and path and forwards download progress. Reading Manifest
 * downloads and caches it, and Update works only after that read. Update downloads each listed
 * file, deletes obsolete files, launches every downloaded .cab and exits the application.
 */
namespace CalraNia.GpsTrainer
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Xml.Serialization;

	public class Updater
	{
		public Updater()
		{
			curPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName); 
			downloadLocation = "http://downloads.example/Download";

			string platform = "";
			
			if ( Environment.OSVersion.Platform == PlatformID.WinCE )
			{
				// WinCE major version 4 selects "manifest.ppc.wce4.arm4.xml"; any other WinCE
				// version selects "manifest.ppc.wce5.arm4i.xml".
				if ( Environment.OSVersion.Version.Major == 4 )
					platform = "ppc.wce4.arm4";
				else 
					platform = "ppc.wce5.arm4i";
			}
			else
				platform = "ppc.wce4.arm4";

			manifestFile = "manifest." + platform + ".xml";

			manifestPath = Path.Combine(curPath, manifestFile);

			// loader is created by its field initializer, which runs before this constructor body.
			loader.DownloadProgress += new CalraNia.GpsTrainer.HttpDownloader.DownloadProgressEventHandler(loader_DownloadProgress);
		}

		private void loader_DownloadProgress(int percentComplete)
		{
			// Raise event notifying updater user
			HttpDownloader.DownloadProgressEventHandler handler = DownloadProgress;
			if ( handler != null )
				handler(percentComplete);
		}

		public event EventHandler<UpdaterEventArgs> Updating;
		public event EventHandler<UpdaterEventArgs> FileDownloaded;

		public event HttpDownloader.DownloadProgressEventHandler DownloadProgress;
		
		public Manifest Manifest
		{
			get
			{
				try
				{
					// Returns the cached manifest; otherwise downloads it to manifestPath and
					// deserializes it.
					if ( manifest != null )
						return manifest;

					loader.GetServerFile(manifestPath, Path.Combine(downloadLocation, manifestFile), 0);
					manifest = Manifest.Deserialize(manifestPath);

					return manifest;
				}
				catch ( Exception ex )
				{
					Logging.LogErrors.Log(ex);
					// Any failure is logged and gives null, and the manifest field stays null, so
					// Update does nothing.
					return null;
				}
			}
		}

		public void Update()
		{
			if ( manifest != null )
			{
				if ( manifest.Version != Revision.Version )
				{
					try
					{
						UpdaterEventArgs args = new UpdaterEventArgs(downloadLocation, manifest.Version, Revision.Version);

						// Raise Updating event notifying updater user
						EventHandler<UpdaterEventArgs> handler = Updating;
						if ( handler != null )
							handler(this, args);

						int counter = 0;

						foreach ( string s in manifest.Files )
						{
							string destFile = GetLocalPath(s);

							// counter indexes FileLengths in step with Files, so the two lists
							// pair by position.
							loader.GetServerFile(destFile, downloadLocation + "/" + s, manifest.FileLengths[counter]);

							args.CurrentFile = s;

							// Raise FileDownloaded event notifying updater user
							handler = FileDownloaded;
							if ( handler != null )
								handler(this, args);

							counter++;
						}
					}
					catch ( Exception e )
					{
						Logging.LogErrors.Log(e);
						// Erase incorrect update manifest
						try
						{
							if ( File.Exists(manifestPath) )
								File.Delete(manifestPath);
						}
						catch ( UnauthorizedAccessException ex )
						{
							Logging.LogErrors.Log(ex);
						}
						// After logging and deleting the cached manifest, the error is rethrown
						// wrapped, so the caller must handle it.
						throw new ApplicationException("Could not update application", e);
					}

					foreach ( string s in manifest.FilesToDelete )
					{
						try
						{
							// A failure to delete one obsolete file is ignored and the loop
							// continues.
							File.Delete(GetLocalPath(s));
						}
						catch ( Exception )
						{}
					}

					// Launch all .cabs for install
					foreach ( string s in manifest.Files )
					{
						// The check ignores case, so "setup.cab" also matches.
						if ( s.ToUpper(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".CAB") )
							Process.Start(GetLocalPath(s), "");
					}
					// The application exits right after starting the installers.
					Application.Exit();
				}
			}
		}

		private string GetLocalPath(string name)
		{
			// Rejects empty or rooted names and any ".." segment split on either separator; for
			// example "bin/../x.dll" throws.
			if ( string.IsNullOrEmpty(name) || Path.IsPathRooted(name) )
				throw new ArgumentException("Invalid manifest file name: " + name);

			foreach ( string part in name.Split('\\', '/') )
			{
				if ( part.Trim() == ".." )
					throw new ArgumentException("Invalid manifest file name: " + name);
			}

			return Path.Combine(curPath, name);
		}

		private string curPath;
		private string downloadLocation;
		private string manifestPath;
		private string manifestFile;
		private Manifest manifest;

		private HttpDownloader loader = new HttpDownloader();
	}
}
