/*
 * Update form that runs on a background thread to check for a newer program version and, if the
 * user accepts, installs it. Before the install it syncs with the server. Loading the form
 * subscribes to run-state and updater events, then starts Start under the thread name "Sync
 * Database". Start compares the server manifest's version with the running one. Before the
 * download it uploads newer local settings and synchronizes the database, but only for an active
 * user. Every path through Start sets finished, and the updater's events feed the inherited Status
 * and progress display.
 */
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System;
using System.Threading;
using System.IO;
using System.Drawing;
using CalraNia.GpsTrainer.com.gpstrainer.www;
namespace CalraNia.GpsTrainer
{
    public class UpdateForm : DatabaseRestoreForm
    {
        Updater u = new Updater();
        private delegate void NoParmDelegate();

        public UpdateForm()
        {
        }
        public override void Start()
        {
            // A missing network connection or a missing manifest both give the connection message.
            if (Network.Connected && u.Manifest != null)
            {
                // Any version that differs from the running one is offered, whether it is newer or
                // older.
                if (u.Manifest.Version == Revision.Version)
                {
                    Status = "There are currently no updates available";
                    finished = true;
                }
                else
                {
                    DialogResult result = MessageBox.Show("Download the new version " + u.Manifest.Version + " of gpsTrainer? - Your current version is " + Revision.Version,
                        "Download Available", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button1);
                    if (result == DialogResult.No)
                    {
                        finished = true;

                        // Start runs on a background thread, so Close is marshalled to the form's
                        // UI thread through Invoke.
                        Invoke(new NoParmDelegate(Close));
                        return;
                    }
                    try
                    {
                        WebService w = new WebService();
                        UserStatus us = w.GetUserStatus(RootClass.Root.CurrentUser.Login);
                        if (us.IsActive)
                        {
                            // The settings are uploaded only when the local copy was modified
                            // after the configuration stored on the server.
                            if (Settings.GetLastModified > us.ProgramConfigurationTimestamp)
                            {
                                string configXml = Globals.Settings.ToString();
                                w.UpdateProgramConfiguration(RootClass.Root.CurrentUser.Login, configXml, Settings.GetLastModified);
                            }
                            DataLayer.Synchronize(RootClass.Root.CurrentUser.Login, RootClass.Root.CurrentUser.Password);
                        }
                        else
                        {

                            MessageBox.Show("Your license has expired. Please purchase a new license at www.license-portal.example");
                            finished = true;
                            // The return is inside the try, so the finally below also runs and the
                            // updater is not started.
                            return;

                        }
                        // The finally sets finished even when the service call, sync or update
                        // throws; the exception still leaves this thread.
                        u.Update();
                    }
                    finally { finished = true; }
                }
            }
            else
            {
                Message = "Unable to connect to server - Please check your internet connection";
                finished = true;
            }
        }
        public override void DatabaseSyncFormLoad(object sender, System.EventArgs e)
        {
            Globals.CurrentRunState.PercentCompleteChangedEvent += new RunState.PercentCompleteChangedEventHandler(RunStatePercentCompleteChangedEvent);
            Globals.CurrentRunState.StatusChangedEvent += new RunState.StatusChangedEventHandler(RunStateStatusChangedEvent);
            Globals.CurrentRunState.SyncCompletedEvent += new RunState.SyncCompletedEventHandler(RunStateSyncCompletedEvent);
            Globals.CurrentRunState.ExceptionEvent += new RunState.ExceptionEventHandler(RunStateExceptionEvent);
            u.Updating += new EventHandler<UpdaterEventArgs>(u_Updating);
            u.FileDownloaded += new EventHandler<UpdaterEventArgs>(u_FileDownloaded);
            u.DownloadProgress += new HttpDownloader.DownloadProgressEventHandler(u_DownloadProgress);
            // All handlers are attached before the thread starts, so events raised early in Start
            // are not missed.
            BackgroundThread.Start(new ThreadStart(Start), "Sync Database");
        }

        void u_DownloadProgress(int percentComplete)
        {
            UpdateProgress(percentComplete);
        }

        void u_FileDownloaded(object sender, UpdaterEventArgs e)
        {
            Status = "File " + e.CurrentFile + " downloaded sucessfully.";
        }

        void u_Updating(object sender, UpdaterEventArgs e)
        {
            Status = "Updating to Revision " + e.NewVersion;
        }
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Name = "UpdateForm";

            this.ResumeLayout(false);
        }

    }
}
