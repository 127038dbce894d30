/*
 * Event data for an update. The server path and the new and old version strings are fixed when the
 * object is constructed and exposed read-only. CurrentFile can be set afterwards and stays null
 * until something assigns it.
 */
using System;

namespace CalraNia.GpsTrainer
{
    public class UpdaterEventArgs : EventArgs
    {
        private string serverPath;
        private string newVersion;
        private string oldVersion;
        private string currentFile;

        public UpdaterEventArgs(string aServerPath, string theNewVersion, string theOldVersion)
        {
            this.serverPath = aServerPath;
            this.newVersion = theNewVersion;
            this.oldVersion = theOldVersion;
        }

        public string ServerPath
        {
            get { return serverPath; }
        }   

        public string NewVersion
        {
            get { return newVersion; }
        }   

        public string OldVersion
        {
            get { return oldVersion; }
        }   

        /// <summary>
        /// The only mutable member; null until set.
        /// </summary>
        public string CurrentFile
        {
            get { return currentFile; }
            set { currentFile = value; }
        }   

        
    }
}
