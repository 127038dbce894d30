namespace CalraNia.GpsTrainer 
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Creates the local database for the current user and shows its progress.
    /// </summary>
    /// 
    public class DatabaseRestoreForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// count is compared with this value. With 1, the first completion reports "Synchronization
        /// Complete".
        /// </summary>
        private const int NUMBER_STEPS = 1;
        
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label labelStatus;

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.labelStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(4, 70);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(232, 20);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(5, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(232, 21);
            this.label1.Text = "Synchronizing Database With Server";
            // 
            // textBox1
            // 
            this.textBox1.AcceptsReturn = true;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Location = new System.Drawing.Point(5, 97);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(232, 117);
            this.textBox1.TabIndex = 3;
            this.textBox1.TabStop = false;
            this.textBox1.Visible = false;
            // 
            // labelStatus
            // 
            this.labelStatus.Location = new System.Drawing.Point(4, 42);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(232, 21);
            // 
            // DatabaseRestoreForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 214);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar1);
            this.MinimizeBox = false;
            this.Name = "DatabaseRestoreForm";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.DatabaseSyncForm_Closing);
            this.Load += new System.EventHandler(this.DatabaseSyncFormLoad);
            this.ResumeLayout(false);

        }
        #endregion

        ///<summary>
        /// Clean up any resources being used.
        ///</summary>
        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
        }

        private int count = 0;
        /// <summary>
        /// Closing is refused until this is true. It is set by the Start finally block, by
        /// answering No, or by a load exception.
        /// </summary>
        internal bool finished = false;
        
        public DatabaseRestoreForm()
        {          
            InitializeComponent();
            Text = Globals.ProgramName;
        }

        /// <summary>
        /// Handlers are attached before the background thread starts, so early events are not lost.
        /// They are detached only on a finished close.
        /// </summary>
        public virtual void DatabaseSyncFormLoad(object sender, EventArgs e)
        {
            /// Since the webservice must set the status from within the web
            /// session, it can't use a WinForms. 
            Globals.CurrentRunState.PercentCompleteChangedEvent += new RunState.PercentCompleteChangedEventHandler(RunStatePercentCompleteChangedEvent);
            Globals.CurrentRunState.StatusChangedEvent += new RunState.StatusChangedEventHandler(RunStateStatusChangedEvent);
            Globals.CurrentRunState.SyncCompletedEvent += new RunState.SyncCompletedEventHandler(RunStateSyncCompletedEvent);
            Globals.CurrentRunState.ExceptionEvent += new RunState.ExceptionEventHandler(RunStateExceptionEvent); 

            /// The sync is asychronous. This way it can simply show a dialog box and
            /// return, while the Event handler manages the progress. It is important
            /// that the pointer to this has been set before the sync is launched, since
            /// it is asychronous.
            /// By calling this indirectly, the form will let the parent form display while the sync proceeds. 

            /// Check if exists. Optionally deleted. 
            try
            {
                // The default button is No, so the existing database is kept unless Yes is chosen.
                // Yes deletes it before it is recreated.
                if (DataLayer.DatabaseExists())
                {
                    DialogResult result = MessageBox.Show("Database Exists - Overwrite?", "Overwrite", 
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (result == DialogResult.No)
                    {
                        // finished must be set before Close, or the Closing handler would cancel
                        // the close.
                        finished = true;                  
                        Close();
                        return;
                    }
                    else 
                        DataLayer.DeleteDatabase();
                }                
                // Creation runs off the UI thread, so Load returns and the form can show progress.
                BackgroundThread.Start(new System.Threading.ThreadStart(Start), "Create Database"); 
            }
            catch (Exception ex)
            {
                // Any failure in the check, delete or launch is shown and lets the form close.
                RunStateExceptionEvent(ex);
                finished = true;         
                return;
            }
        }

        protected void RunStateExceptionEvent(Exception e)
        {
            labelStatus.Text = "Error Occurred";
            textBox1.Visible = true;
            // A null exception shows an empty message.
            textBox1.Text = e == null ? "" : e.Message;
        }

        protected void RunStateStatusChangedEvent(string s)
        {
            labelStatus.Text = s;
        }

        protected void RunStatePercentCompleteChangedEvent(int percent)
        {
            // The value must lie within the bar's Minimum to Maximum range, 0 to 100 by default,
            // or setting it throws.
            progressBar1.Value = percent;
        }

        /// This is very confusing. 
        /// The percentComplte was wrapped up with the RunState in its final version, so this delegate
        /// is no longer needed. It also was never totally correct in that it requires
        /// knowing the number of records in history to set the progress bar correctly.
        protected void UpdateProgress(int percent)
        {
            /// Updates the forms progress with the current results of the synchronization 
            // Invoke runs SetProgress on the UI thread and blocks until it finishes.
            this.Invoke(new InvokeProgress(SetProgress), new object[] { percent });
        }

        private void SetProgress(int percent)
        {
            progressBar1.Value = percent;
        }

        private void SetStatus(string s)
        {
            labelStatus.Text = s;
        }

        private void SetMessage(string s)
        {
            textBox1.Text = s;
            textBox1.Visible = true; 
        }

        /// <summary>
        /// Write-only. Invoke lets a background thread set it.
        /// </summary>
        protected string Message
        {
            set
            {
                this.Invoke(new InvokeString(SetMessage), new object[] { value });
            }
        }

        protected string Status
        {
            set
            {
                this.Invoke(new InvokeString(SetStatus), new object[] { value });
            }
        }

        /// <summary>
        /// One call per completed step. With NUMBER_STEPS at 3, calls 1 and 2 show "Step n
        /// Complete" and call 3 shows "Synchronization Complete".
        /// </summary>
        protected void RunStateSyncCompletedEvent(IAsyncResult ar)
        {           
            count++; 
            if (count < NUMBER_STEPS)
                labelStatus.Text = "Step " + count + " Complete";
            else
                labelStatus.Text = "Synchronization Complete"; 
        }

        private void DatabaseSyncForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            /// Synchronizing is in progress; do not close or respond to the close.
            if (!finished)
            {
                e.Cancel = true;
                TextToSpeech.Beep(); 
                return;
            }
            else /// Finished
            {
                Globals.CurrentRunState.SyncCompletedEvent -= new RunState.SyncCompletedEventHandler(RunStateSyncCompletedEvent);
                Globals.CurrentRunState.PercentCompleteChangedEvent -= new RunState.PercentCompleteChangedEventHandler(RunStatePercentCompleteChangedEvent);
                Globals.CurrentRunState.StatusChangedEvent -= new RunState.StatusChangedEventHandler(RunStateStatusChangedEvent);
                Globals.CurrentRunState.ExceptionEvent -= new RunState.ExceptionEventHandler(RunStateExceptionEvent); 
            }
        }

        /// <summary>
        /// Runs on the background thread. Audio files are downloaded only after the database is
        /// created, and a failed creation deletes the database.
        /// </summary>
        public virtual void Start()
        {
            // Exceptions still propagate, but finished is set first so the form can close.
            try
            {
                if (DataLayer.CreateDatabase(RootClass.Root.CurrentUser.Login, RootClass.Root.CurrentUser.Password))
                    DataLayer.DownloadAudioFiles(RootClass.Root.CurrentUser.Login);
                else
                    DataLayer.DeleteDatabase(); 

            }
            finally
            {
                /// Allows the dialog box to close. 
                finished = true;
            }
        }

        private delegate void InvokeProgress(int percent);
        private delegate void InvokeString(string s);
    }
}
