/*
 * Shows live run figures (elapsed time, distance, speed or pace, checkpoint time) and a GPS
 * heartbeat blink, all pushed by events from the shared Globals.CurrentRunState. Show calls
 * ReInitialize, which subscribes the handlers. Stop removes them, and both the finish handler and
 * the Closing handler call Stop. Closing is cancelled, so the form is hidden instead and the
 * previous form is shown again. "Finish now" flags the run state and starts a background watcher
 * that forces FinishCourse if no finish event arrives within about 30 seconds, while the Interval
 * menu items start and end interval definitions on RunState.CurrentRunState.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlServerCe;

using GeoFramework;

namespace CalraNia.GpsTrainer
{
	public class RunningForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label labelElapsedTime;
		private System.Windows.Forms.Label labelDistance;
		private System.Windows.Forms.Label labelSpeed;
		private System.Windows.Forms.Label labelCheckPoint;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label labelCheckPointLabel;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private BlinkerControl blinkerControl1;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItemInterval;
        private System.Windows.Forms.MenuItem menuItem6;
        private System.Windows.Forms.MenuItem menuItem7;
        private System.Windows.Forms.MenuItem menuItem8;
        private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem menuItem11;
        private System.Windows.Forms.MenuItem menuItem12;
        private System.Windows.Forms.MenuItem menuItemFinish;
        private System.Windows.Forms.MenuItem menuItemFinishNow;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem menuItem13;

		/// <summary>
		/// Set once in the constructor; it decides which labels are hidden, which top menus are
		/// removed, whether "Finish now" starts disabled, which summary form is shown and which
		/// abort call is made.
		/// </summary>
		private RunningMode courseMode;
        /// <summary>
        /// Set true by the finish event and reset by ReInitialize; MonitorClosing polls it from a
        /// background thread.
        /// </summary>
        private bool finished;

        #region InitializeComponent
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItemFinish = new System.Windows.Forms.MenuItem();
            this.menuItemFinishNow = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItemInterval = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.menuItem12 = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItem13 = new System.Windows.Forms.MenuItem();
            this.labelElapsedTime = new System.Windows.Forms.Label();
            this.labelDistance = new System.Windows.Forms.Label();
            this.labelSpeed = new System.Windows.Forms.Label();
            this.labelCheckPoint = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.labelCheckPointLabel = new System.Windows.Forms.Label();
            this.blinkerControl1 = new BlinkerControl();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemFinish);
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem3);
            this.mainMenu1.MenuItems.Add(this.menuItemInterval);
            this.mainMenu1.MenuItems.Add(this.menuItem5);
            // 
            // menuItemFinish
            // 
            this.menuItemFinish.MenuItems.Add(this.menuItemFinishNow);
            this.menuItemFinish.Text = "Finish";
            // 
            // menuItemFinishNow
            // 
            this.menuItemFinishNow.Text = "Now";
            // 
            // menuItem1
            // 
            this.menuItem1.MenuItems.Add(this.menuItem2);
            this.menuItem1.Text = "View";
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "GPS Info";
            this.menuItem2.Click += new System.EventHandler(this.menuItemGPSInfo_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.MenuItems.Add(this.menuItem4);
            this.menuItem3.Text = "Tools";
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "Options...";
            this.menuItem4.Click += new System.EventHandler(this.menuItemOptions_Click);
            // 
            // menuItemInterval
            // 
            this.menuItemInterval.MenuItems.Add(this.menuItem6);
            this.menuItemInterval.MenuItems.Add(this.menuItem7);
            this.menuItemInterval.MenuItems.Add(this.menuItem8);
            this.menuItemInterval.MenuItems.Add(this.menuItem9);
            this.menuItemInterval.MenuItems.Add(this.menuItem10);
            this.menuItemInterval.MenuItems.Add(this.menuItem11);
            this.menuItemInterval.MenuItems.Add(this.menuItem12);
            this.menuItemInterval.Text = "Interval";
            // 
            // menuItem6
            // 
            this.menuItem6.Text = "200m";
            this.menuItem6.Click += new System.EventHandler(this.menuItemInterval_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Text = "400m";
            this.menuItem7.Click += new System.EventHandler(this.menuItemInterval_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Text = "500m";
            this.menuItem8.Click += new System.EventHandler(this.menuItemInterval_Click);
            // 
            // menuItem9
            // 
            this.menuItem9.Text = "1000m";
            this.menuItem9.Click += new System.EventHandler(this.menuItemInterval_Click);
            // 
            // menuItem10
            // 
            this.menuItem10.Text = "1mi";
            this.menuItem10.Click += new System.EventHandler(this.menuItemInterval_Click);
            // 
            // menuItem11
            // 
            this.menuItem11.Text = "Start";
            this.menuItem11.Click += new System.EventHandler(this.menuItem11_Click);
            // 
            // menuItem12
            // 
            this.menuItem12.Enabled = false;
            this.menuItem12.Text = "Finish";
            this.menuItem12.Click += new System.EventHandler(this.menuItem12_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.MenuItems.Add(this.menuItem13);
            this.menuItem5.Text = "Abort";
            // 
            // menuItem13
            // 
            this.menuItem13.Text = "Now";
            this.menuItem13.Click += new System.EventHandler(this.menuItem13_Click);
            // 
            // labelElapsedTime
            // 
            this.labelElapsedTime.Font = new System.Drawing.Font("Tahoma", 24F, System.Drawing.FontStyle.Regular);
            this.labelElapsedTime.Location = new System.Drawing.Point(43, 2);
            this.labelElapsedTime.Name = "labelElapsedTime";
            this.labelElapsedTime.Size = new System.Drawing.Size(181, 44);
            this.labelElapsedTime.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelDistance
            // 
            this.labelDistance.Font = new System.Drawing.Font("Tahoma", 24F, System.Drawing.FontStyle.Regular);
            this.labelDistance.Location = new System.Drawing.Point(21, 46);
            this.labelDistance.Name = "labelDistance";
            this.labelDistance.Size = new System.Drawing.Size(203, 44);
            this.labelDistance.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelSpeed
            // 
            this.labelSpeed.Font = new System.Drawing.Font("Tahoma", 24F, System.Drawing.FontStyle.Regular);
            this.labelSpeed.Location = new System.Drawing.Point(34, 90);
            this.labelSpeed.Name = "labelSpeed";
            this.labelSpeed.Size = new System.Drawing.Size(190, 44);
            this.labelSpeed.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelCheckPoint
            // 
            this.labelCheckPoint.Font = new System.Drawing.Font("Tahoma", 24F, System.Drawing.FontStyle.Regular);
            this.labelCheckPoint.Location = new System.Drawing.Point(43, 134);
            this.labelCheckPoint.Name = "labelCheckPoint";
            this.labelCheckPoint.Size = new System.Drawing.Size(181, 36);
            this.labelCheckPoint.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label7
            // 
            this.label7.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.label7.Location = new System.Drawing.Point(0, 60);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(37, 16);
            this.label7.Text = "dst";
            // 
            // label8
            // 
            this.label8.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.label8.Location = new System.Drawing.Point(2, 104);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(44, 16);
            this.label8.Text = "pace";
            // 
            // label9
            // 
            this.label9.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.label9.Location = new System.Drawing.Point(0, 16);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(37, 16);
            this.label9.Text = "tm";
            // 
            // labelCheckPointLabel
            // 
            this.labelCheckPointLabel.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.labelCheckPointLabel.Location = new System.Drawing.Point(0, 144);
            this.labelCheckPointLabel.Name = "labelCheckPointLabel";
            this.labelCheckPointLabel.Size = new System.Drawing.Size(37, 16);
            this.labelCheckPointLabel.Text = "chk";
            // 
            // blinkerControl1
            // 
            this.blinkerControl1.BackColor = System.Drawing.SystemColors.Window;
            this.blinkerControl1.BlinkerBackColor = System.Drawing.Color.FromArgb(((byte)(0)), ((byte)(0)), ((byte)(0)));
            this.blinkerControl1.BlinkerForeColor = System.Drawing.SystemColors.ControlText;
            this.blinkerControl1.Location = new System.Drawing.Point(223, 1);
            this.blinkerControl1.Name = "blinkerControl1";
            this.blinkerControl1.Size = new System.Drawing.Size(16, 16);
            this.blinkerControl1.TabIndex = 22;
            // 
            // RunningForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 188);
            this.ControlBox = false;
            this.Controls.Add(this.blinkerControl1);
            this.Controls.Add(this.labelCheckPoint);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.labelCheckPointLabel);
            this.Controls.Add(this.labelSpeed);
            this.Controls.Add(this.labelDistance);
            this.Controls.Add(this.labelElapsedTime);
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.Name = "RunningForm";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.RunningForm_Closing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.RunningForm_KeyDown);
            this.ResumeLayout(false);

        }
        #endregion

        #region Dispose
        protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		#endregion

        /// <summary>
        /// The form shown again when this one is closed.
        /// </summary>
        private Form prevForm = null;

		private RunningForm()
		{
		}

		public RunningForm(RunningMode courseMode) : base()
		{
			this.courseMode = courseMode;
			
			// InitializeComponent creates the labels and menu items, so it must run before the
			// lines below touch them.
			InitializeComponent();
            this.Text = Globals.ProgramName;
            
            // If this is a course or training run, don't need the checkpoint UOM
			if ((courseMode == RunningMode.Course) || (courseMode == RunningMode.Training))
			{
				// Only Course and Training runs hide the checkpoint readout; every other mode
				// keeps it.
				labelCheckPoint.Visible = false;
				labelCheckPointLabel.Visible = false;
			}

			// Set up the finish menu and hook up the finish now menu item.
			AddFinishMenu();
		}

		/// <summary>
		/// Show returns at once, so prevForm already holds the main form by the time Closing can
		/// run. The form passed in is hidden here, but closing brings back the main form.
		/// </summary>
		public void Show(Form thePrevForm)
		{
			prevForm = thePrevForm;
			// Each call subscribes the run-state handlers again, so Stop must run between two
			// Shows or every event would reach each handler twice.
			ReInitialize();
			Show();
			if (thePrevForm != null)
				thePrevForm.Hide();
			// Reset so the main form gets shown as the previous form next time
			prevForm = FormManager.Forms.MainForm;
		}

		private void ReInitialize()
		{
            finished = false;

			labelElapsedTime.Text = "";
			labelDistance.Text		= "";
			labelSpeed.Text   = "";
			labelCheckPoint.Text     = "";

			// Each handler added here has a matching removal in Stop; a new event needs both
			// lines.
			Globals.CurrentRunState.GpsHeartbeatEvent += new RunState.GpsHeartbeatEventHandler(runState_GpsHeartbeatEvent);
			Globals.CurrentRunState.CheckpointChangedEvent += new RunState.ElapsedTimeEventHandler(runState_CheckpointChangedEvent);
			Globals.CurrentRunState.ElapsedTimeEvent += new RunState.ElapsedTimeEventHandler(runState_ElapsedTimeEvent);
			Globals.CurrentRunState.MinCourseFoundEvent += new System.EventHandler(CurrentRunStateMinCourseFoundEvent);
			Globals.CurrentRunState.ElapsedDistanceEvent += new RunState.ElapsedDistanceEventHandler(runState_ElapsedDistanceEvent);
			Globals.CurrentRunState.SpeedChangedEvent += new RunState.SpeedChangedEventHandler(runState_SpeedChangedEvent);
			Globals.CurrentRunState.PaceChangedEvent += new RunState.PaceChangedEventHandler(runState_PaceChangedEvent);
			Globals.CurrentRunState.FinishRaceEvent += new RunState.FinishRaceEventHandler(runState_FinishRaceEvent);

			// In Course mode "Finish now" stays disabled until MinCourseFoundEvent enables it;
			// other modes enable it at once.
			if (menuItemFinishNow != null)
			{
				if (courseMode == RunningMode.Course)
					menuItemFinishNow.Enabled = false;
				else
					menuItemFinishNow.Enabled = true;
			}
			
		}

		private void CurrentRunStateMinCourseFoundEvent(object sender, System.EventArgs e)
		{
			if (menuItemFinishNow != null)
				menuItemFinishNow.Enabled = true;
		}

		/// <summary>
		/// In modes other than Course, the Interval and Finish top menus are removed. The Click
		/// handler is still hooked up, and a second call would hook it twice.
		/// </summary>
		public void AddFinishMenu()
		{
			if (courseMode == RunningMode.Course)
			{
				menuItemFinish.Text = "Finish";
			}
			else
			{
				mainMenu1.MenuItems.Remove(menuItemInterval);
				mainMenu1.MenuItems.Remove(menuItemFinish);
			}

			menuItemFinishNow.Click += new System.EventHandler(menuItemFinishNow_Click);
		}
		
		/// <summary>
		/// Disabling the item blocks a repeat click. The flag asks the run state to finish, and
		/// MonitorClosing forces it if that does not happen in time.
		/// </summary>
		private void menuItemFinishNow_Click(object sender, System.EventArgs e)
		{
			menuItemFinishNow.Enabled = false;
			Globals.CurrentRunState.FinishCourseNow = true;

			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			BackgroundThread.Start(new System.Threading.ThreadStart(MonitorClosing), "MonitorFinishCourse");
		}

		/// <summary>
		/// Write-only; null clears the label.
		/// </summary>
		public string ElapsedTime
		{
			set
			{
				if (value == null)
					labelElapsedTime.Text = "";
				else
					labelElapsedTime.Text = value.ToString();
			}
		}

		/// <summary>
		/// Setting finished first lets a running MonitorClosing exit. An aborted run only closes,
		/// which goes through RunningForm_Closing. A finished run shows its summary over the main
		/// form, unsubscribes and hides.
		/// </summary>
		private void runState_FinishRaceEvent(Race r)
		{
			finished = true;
			if (Globals.CurrentRunState.CurrentState == State.Aborted)
			{
				Close();
				return;
			}

			// Show the summary for this race
			if (courseMode == RunningMode.Course)
				FormManager.Forms.CourseSummaryForm.Show(FormManager.Forms.MainForm, r.Course);
			else
				FormManager.Forms.RaceSummaryForm.Show(FormManager.Forms.MainForm, r);
			
			Stop();
			this.Hide();
		}
		
		private void runState_GpsHeartbeatEvent()
		{
			blinkerControl1.Blink();
		}

		private void runState_CheckpointChangedEvent(TimeSpan ts)
		{
			labelCheckPoint.Text = Utilities.TimeSpanString(ts);
		}

		private void runState_ElapsedTimeEvent(TimeSpan ts)
		{
			labelElapsedTime.Text = Utilities.TimeSpanString(ts);
		}

		private void runState_ElapsedDistanceEvent(GeoFramework.Distance d)
		{
			labelDistance.Text = d.ToString();
		}

		private void runState_SpeedChangedEvent(GeoFramework.Speed s)
		{
			// Speed and pace write the same label, so whichever event came last is shown. "#0.0"
			// keeps one decimal, so 7.25 is shown as 7.3.
			labelSpeed.Text = s.ToString("#0.0 u", System.Globalization.CultureInfo.CurrentCulture);
		}

		private void runState_PaceChangedEvent(Pace p)
		{
			labelSpeed.Text = p.ToString(System.Globalization.CultureInfo.CurrentCulture);
		}

		private void menuItemGPSInfo_Click(object sender, System.EventArgs e)
		{
			FormManager.Forms.GPSInfoForm.Show(this);
		}

		private void menuItemOptions_Click(object sender, System.EventArgs e)
		{
			FormManager.Forms.OptionsForm.Show(this, Globals.CurrentRunState.CourseCategory, 
				Globals.CurrentRunState.CurrentSpeechProfile);
		}

		private void RunningForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Up)
			{}
			if (e.KeyCode == Keys.Down)
			{}
			if (e.KeyCode == Keys.Left)
			{}
			if (e.KeyCode == Keys.Right)
			{}
			if (e.KeyCode == Keys.Enter)
			{}
		}

		/// <summary>
		/// Cancelling keeps the form alive, so every Close() in this class ends here: it
		/// unsubscribes, shows prevForm and hides.
		/// </summary>
		private void RunningForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// We want it to remain running in the background, so don't close the form
			e.Cancel = true;
			
			// Clear the variables
			Stop();
			
			// Switch back to the previous form
			if (prevForm != null)
				prevForm.Show();
			
			// Hide this one instead of closing it
			this.Hide();
		}

		/// <summary>
		/// Each removal uses a new delegate for the same method on this instance; delegate equality
		/// lets it match the one added in ReInitialize.
		/// </summary>
		public void Stop()
		{
			Globals.CurrentRunState.GpsHeartbeatEvent -= new RunState.GpsHeartbeatEventHandler(runState_GpsHeartbeatEvent);
			Globals.CurrentRunState.CheckpointChangedEvent -= new RunState.ElapsedTimeEventHandler(runState_CheckpointChangedEvent);
			Globals.CurrentRunState.ElapsedTimeEvent -= new RunState.ElapsedTimeEventHandler(runState_ElapsedTimeEvent);
			Globals.CurrentRunState.MinCourseFoundEvent -= new System.EventHandler(CurrentRunStateMinCourseFoundEvent);
			Globals.CurrentRunState.ElapsedDistanceEvent -= new RunState.ElapsedDistanceEventHandler(runState_ElapsedDistanceEvent);
			Globals.CurrentRunState.SpeedChangedEvent -= new RunState.SpeedChangedEventHandler(runState_SpeedChangedEvent);
			Globals.CurrentRunState.PaceChangedEvent -= new RunState.PaceChangedEventHandler(runState_PaceChangedEvent);
			Globals.CurrentRunState.FinishRaceEvent -= new RunState.FinishRaceEventHandler(runState_FinishRaceEvent);
		}

		/// <summary>
		/// 300 polls of 100 ms give about 30 seconds. It returns early once finished is set, and
		/// otherwise calls FinishCourse itself.
		/// </summary>
		private void MonitorClosing()
		{
			for (int i = 0; i < 300; i++)
			{
                if (finished)
                    return;
                System.Threading.Thread.Sleep(100);
			}
			Globals.CurrentRunState.FinishCourse();
		}

		/// <summary>
		/// The sender's text, such as "400m" or "1mi", is parsed as a Distance in the current
		/// culture. All interval items and "Finish now" stay disabled until the completion event.
		/// Each click adds one subscription, and the handler removes one.
		/// </summary>
		private void menuItemInterval_Click(object sender, System.EventArgs e)
		{
			menuItem6.Enabled = false;
			menuItem7.Enabled = false;
			menuItem8.Enabled = false;
			menuItem9.Enabled = false;
			menuItem10.Enabled = false;
			menuItem11.Enabled = false;
			menuItem12.Enabled = false;
			menuItemFinishNow.Enabled = false;

			RunState.CurrentRunState.StartIntervalDefinition(new Distance(((System.Windows.Forms.MenuItem)sender).Text, System.Globalization.CultureInfo.CurrentCulture));
			RunState.CurrentRunState.IntervalDefinitionCompleteEvent += new RunState.IntervalDefinitionCompleteEventHandler(CurrentRunState_IntervalDefinitionCompleteEvent);
		}

		/// <summary>
		/// The handler unsubscribes before finishing the definition, then restores the menu. Finish
		/// stays disabled because this path never enabled it.
		/// </summary>
		private void CurrentRunState_IntervalDefinitionCompleteEvent()
		{
			// Unhook the event
			RunState.CurrentRunState.IntervalDefinitionCompleteEvent -= new RunState.IntervalDefinitionCompleteEventHandler(CurrentRunState_IntervalDefinitionCompleteEvent);
			RunState.CurrentRunState.FinishIntervalDefinition();
            
			menuItem6.Enabled = true;
			menuItem7.Enabled = true;
			menuItem8.Enabled = true;
			menuItem9.Enabled = true;
			menuItem10.Enabled = true;
			menuItem11.Enabled = true;
			menuItem12.Enabled = false;
			menuItemFinishNow.Enabled = true;
		}

		/// <summary>
		/// Starts a manual interval definition; only Finish (menuItem12) is enabled, and clicking
		/// it ends the definition.
		/// </summary>
		private void menuItem11_Click(object sender, System.EventArgs e)
		{
			menuItem6.Enabled = false;
			menuItem7.Enabled = false;
			menuItem8.Enabled = false;
			menuItem9.Enabled = false;
			menuItem10.Enabled = false;
			menuItem11.Enabled = false;
			menuItem12.Enabled = true;
			menuItemFinishNow.Enabled = false;

			RunState.CurrentRunState.StartIntervalDefinition();
		}

		/// <summary>
		/// Ends the manual definition begun by menuItem11 and restores the menu to its idle state.
		/// </summary>
		private void menuItem12_Click(object sender, System.EventArgs e)
		{
			menuItem6.Enabled = true;
			menuItem7.Enabled = true;
			menuItem8.Enabled = true;
			menuItem9.Enabled = true;
			menuItem10.Enabled = true;
			menuItem11.Enabled = true;
			menuItem12.Enabled = false;
			menuItemFinishNow.Enabled = true;

			RunState.CurrentRunState.FinishIntervalDefinition();
		}

		/// <summary>
		/// A course abort calls AbortCourse, and any other mode calls AbortRace. Both then call
		/// Close, which only hides the form through RunningForm_Closing.
		/// </summary>
		private void menuItem13_Click(object sender, System.EventArgs e)
		{
			if (courseMode == RunningMode.Course)
			{
				// This is an abort for a course, we can remove the course
				Globals.CurrentRunState.AbortCourse();
				Close();
			}
			else
			{
				// This is an abort for a race, we need to calculate the race stats to the point of abort,
				// then remove the course
				Globals.CurrentRunState.AbortRace();
				Close();
			}

		}

	}
}
