/*
 * Saves and loads a manifest as XML through XmlSerializer: a version, a folder, and lists of
 * files, file lengths and files to delete. Serialize writes the current instance to a file, and
 * the static Deserialize reads one back.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Collections.ObjectModel;

namespace CalraNia.GpsTrainer
{
	public class Manifest
	{
		public Manifest()
		{}

		public void Serialize( string filename )
		{
			XmlSerializer s = new XmlSerializer( typeof( Manifest ) );
			// StreamWriter replaces any existing file at this path instead of appending to it.
			using ( TextWriter w = new StreamWriter( filename ) )
			{
				s.Serialize( w, this );
			}
		}

		public static Manifest Deserialize(string filename)
		{
			XmlSerializer s = new XmlSerializer( typeof( Manifest ) );
			// FileMode.Open throws if the file does not exist.
			using ( FileStream myFileStream = new FileStream( filename, FileMode.Open ) )
			{
				return s.Deserialize( myFileStream ) as Manifest;
			}
		}

		private string version;
		private string folder;
		private Collection<string> files = new Collection<string>();
		private Collection<long> fileLengths = new Collection<long>();
		private Collection<string> filesToDelete = new Collection<string>();

		public string Version
		{
			get { return version; }
			set { version = value; }
		}

		public string Folder
		{
			get { return folder; }
			set { folder = value; }
		}

		/// <summary>
		/// These collections have no setter, so XmlSerializer fills them by adding items to the
		/// instances created in the field initializers.
		/// </summary>
		public Collection<string> Files
		{
			get { return files; }
		}

		public Collection<long> FileLengths
		{
			get { return fileLengths; }
		}

		public Collection<string> FilesToDelete
		{
			get { return filesToDelete; }
		}
	}
}
