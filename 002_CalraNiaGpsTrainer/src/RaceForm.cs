/*
 * Runs the screen shown before a race or training run. It shows the course, the distance to the
 * start and a GPS heartbeat blink, lets the runner set a goal time or the matching effort
 * percentage, and starts the run by count-down or auto start. Show stores the race and the
 * previous form, then calls ReInitialize, which resets the controls and subscribes to four events
 * of Globals.CurrentRunState. The start-race handler and the closing handler both detach those
 * events again. Closing is cancelled and the form is only hidden, so one instance is reused across
 * races.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

using GeoFramework;

namespace CalraNia.GpsTrainer
{
	public class RaceForm : System.Windows.Forms.Form
	{
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private System.Windows.Forms.Label labelRace;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.Label labelPace;
		private System.Windows.Forms.Label labelPaceLabel;
		private System.Windows.Forms.Label labelRaceTimeLabel;
		private System.Windows.Forms.Label labelElapsedDistance;
		private System.Windows.Forms.Label labelElapsedDistanceLabel;
		private System.Windows.Forms.Label labelDistToStartOrFinish;
		private System.Windows.Forms.Label labelDistToStartLabel;
		private System.Windows.Forms.Label labelEffortLabel;
		/// <summary>
		/// Effort spinner, in percent: effort = target race's elapsed time × 100 / goal time. It
		/// and the goal-time editor keep each other in step through their ValueChanged handlers.
		/// </summary>
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private BlinkerControl blinkerControl1;
		private TimeSpanEditControl timeSpanEditGoalTime;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.Button CountDownButton;
/// <summary>
/// Editable only after the first Count Down click; its value becomes the delayed race start.
/// </summary>
TimeSpanEditControl timeSpanEditTimeToStart;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button AutoStartButton;
		private System.Windows.Forms.MenuItem menuItemAbort;
		private System.Windows.Forms.MenuItem menuItemAbortNow;
		private System.Windows.Forms.MainMenu mainMenu1;
		/// <summary>
		/// The effort spinner runs from 1 to 200, starts at 110 and is hidden. Both time editors
		/// accept 00:00:10 to 4.03:59:59. The Count Down button, the effort row and the
		/// time-to-start editor start hidden.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItemAbort = new System.Windows.Forms.MenuItem();
			this.menuItemAbortNow = new System.Windows.Forms.MenuItem();
			this.labelPace = new System.Windows.Forms.Label();
			this.labelPaceLabel = new System.Windows.Forms.Label();
			this.labelRaceTimeLabel = new System.Windows.Forms.Label();
			this.labelElapsedDistance = new System.Windows.Forms.Label();
			this.labelElapsedDistanceLabel = new System.Windows.Forms.Label();
			this.labelDistToStartOrFinish = new System.Windows.Forms.Label();
			this.labelDistToStartLabel = new System.Windows.Forms.Label();
			this.labelRace = new System.Windows.Forms.Label();
			this.labelEffortLabel = new System.Windows.Forms.Label();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.blinkerControl1 = new BlinkerControl();
			this.timeSpanEditGoalTime = new TimeSpanEditControl();
			this.CountDownButton = new System.Windows.Forms.Button();
			this.timeSpanEditTimeToStart = new TimeSpanEditControl();
			this.panel1 = new System.Windows.Forms.Panel();
			this.AutoStartButton = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem3);
			this.mainMenu1.MenuItems.Add(this.menuItemAbort);
			// 
			// menuItem1
			// 
			this.menuItem1.MenuItems.Add(this.menuItem2);
			this.menuItem1.Text = "View";
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "GPS Info";
			this.menuItem2.Click += new System.EventHandler(this.menuItemViewSatellite_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.MenuItems.Add(this.menuItem4);
			this.menuItem3.Text = "Tools";
			// 
			// menuItem4
			// 
			this.menuItem4.Text = "Options";
			this.menuItem4.Click += new System.EventHandler(this.menuItemToolsOptions_Click);
			// 
			// menuItemAbort
			// 
			this.menuItemAbort.MenuItems.Add(this.menuItemAbortNow);
			this.menuItemAbort.Text = "Abort";
			// 
			// menuItemAbortNow
			// 
			this.menuItemAbortNow.Text = "Now";
			this.menuItemAbortNow.Click += new System.EventHandler(this.menuItemAbort_Click);
			// 
			// labelPace
			// 
			this.labelPace.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
			this.labelPace.Location = new System.Drawing.Point(140, 106);
			this.labelPace.Name = "labelPace";
			this.labelPace.Size = new System.Drawing.Size(80, 19);
			this.labelPace.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelPaceLabel
			// 
			this.labelPaceLabel.Location = new System.Drawing.Point(18, 106);
			this.labelPaceLabel.Name = "labelPaceLabel";
			this.labelPaceLabel.Size = new System.Drawing.Size(94, 20);
			this.labelPaceLabel.Text = "Goal Pace";
			// 
			// labelRaceTimeLabel
			// 
			this.labelRaceTimeLabel.Location = new System.Drawing.Point(18, 81);
			this.labelRaceTimeLabel.Name = "labelRaceTimeLabel";
			this.labelRaceTimeLabel.Size = new System.Drawing.Size(94, 20);
			this.labelRaceTimeLabel.Text = "Goal Time";
			// 
			// labelElapsedDistance
			// 
			this.labelElapsedDistance.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
			this.labelElapsedDistance.Location = new System.Drawing.Point(140, 29);
			this.labelElapsedDistance.Name = "labelElapsedDistance";
			this.labelElapsedDistance.Size = new System.Drawing.Size(80, 20);
			this.labelElapsedDistance.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelElapsedDistanceLabel
			// 
			this.labelElapsedDistanceLabel.Location = new System.Drawing.Point(18, 29);
			this.labelElapsedDistanceLabel.Name = "labelElapsedDistanceLabel";
			this.labelElapsedDistanceLabel.Size = new System.Drawing.Size(94, 20);
			this.labelElapsedDistanceLabel.Text = "Course Len";
			// 
			// labelDistToStartOrFinish
			// 
			this.labelDistToStartOrFinish.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
			this.labelDistToStartOrFinish.Location = new System.Drawing.Point(140, 55);
			this.labelDistToStartOrFinish.Name = "labelDistToStartOrFinish";
			this.labelDistToStartOrFinish.Size = new System.Drawing.Size(80, 20);
			this.labelDistToStartOrFinish.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelDistToStartLabel
			// 
			this.labelDistToStartLabel.Location = new System.Drawing.Point(18, 55);
			this.labelDistToStartLabel.Name = "labelDistToStartLabel";
			this.labelDistToStartLabel.Size = new System.Drawing.Size(94, 20);
			this.labelDistToStartLabel.Text = "Dist To Start";
			// 
			// labelRace
			// 
			this.labelRace.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.labelRace.Location = new System.Drawing.Point(18, 4);
			this.labelRace.Name = "labelRace";
			this.labelRace.Size = new System.Drawing.Size(202, 20);
			// 
			// labelEffortLabel
			// 
			this.labelEffortLabel.Location = new System.Drawing.Point(18, 130);
			this.labelEffortLabel.Name = "labelEffortLabel";
			this.labelEffortLabel.Size = new System.Drawing.Size(94, 20);
			this.labelEffortLabel.Text = "Effort";
			this.labelEffortLabel.Visible = false;
			// 
			// numericUpDown1
			// 
			this.numericUpDown1.Location = new System.Drawing.Point(167, 130);
			this.numericUpDown1.Maximum = new System.Decimal(new int[] {
																		   200,
																		   0,
																		   0,
																		   0});
			this.numericUpDown1.Minimum = new System.Decimal(new int[] {
																		   1,
																		   0,
																		   0,
																		   0});
			this.numericUpDown1.Name = "numericUpDown1";
			this.numericUpDown1.Size = new System.Drawing.Size(53, 22);
			this.numericUpDown1.TabIndex = 1;
			this.numericUpDown1.Value = new System.Decimal(new int[] {
																		 110,
																		 0,
																		 0,
																		 0});
			this.numericUpDown1.Visible = false;
			this.numericUpDown1.ValueChanged += new System.EventHandler(this.numericUpDown1_ValueChanged);
			// 
			// blinkerControl1
			// 
			this.blinkerControl1.BackColor = System.Drawing.SystemColors.Window;
			this.blinkerControl1.BlinkerBackColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.blinkerControl1.BlinkerForeColor = System.Drawing.SystemColors.ControlText;
			this.blinkerControl1.Location = new System.Drawing.Point(222, 0);
			this.blinkerControl1.Name = "blinkerControl1";
			this.blinkerControl1.Size = new System.Drawing.Size(16, 16);
			this.blinkerControl1.TabIndex = 0;
			// 
			// timeSpanEditGoalTime
			// 
			this.timeSpanEditGoalTime.BackColor = System.Drawing.SystemColors.Window;
			this.timeSpanEditGoalTime.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.timeSpanEditGoalTime.HighLimit = System.TimeSpan.Parse("4.03:59:59");
			this.timeSpanEditGoalTime.Location = new System.Drawing.Point(130, 81);
			this.timeSpanEditGoalTime.LowLimit = System.TimeSpan.Parse("00:00:10");
			this.timeSpanEditGoalTime.Name = "timeSpanEditGoalTime";
			this.timeSpanEditGoalTime.Size = new System.Drawing.Size(90, 20);
			this.timeSpanEditGoalTime.TabIndex = 0;
			this.timeSpanEditGoalTime.Time = System.TimeSpan.Parse("00:00:10");
			this.timeSpanEditGoalTime.ValueChanged += new System.EventHandler<TimeSpanEventArgs>(this.timeSpanEditControl1_ValueChanged);
			this.timeSpanEditGoalTime.GotFocus += new System.EventHandler(this.timeSpanEditGoalTime_GotFocus);
			// 
			// CountDownButton
			// 
			this.CountDownButton.Location = new System.Drawing.Point(18, 159);
			this.CountDownButton.Name = "CountDownButton";
			this.CountDownButton.Size = new System.Drawing.Size(94, 20);
			this.CountDownButton.TabIndex = 2;
			this.CountDownButton.Text = "Count Down";
			this.CountDownButton.Visible = false;
			this.CountDownButton.Click += new System.EventHandler(this.CountDownButton_Click);
			// 
			// timeSpanEditTimeToStart
			// 
	this.timeSpanEditTimeToStart.BackColor = System.Drawing.SystemColors.Window;
			this.timeSpanEditTimeToStart.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.timeSpanEditTimeToStart.HighLimit = System.TimeSpan.Parse("4.03:59:59");
			this.timeSpanEditTimeToStart.Location = new System.Drawing.Point(130, 159);
			this.timeSpanEditTimeToStart.LowLimit = System.TimeSpan.Parse("00:00:10");
			this.timeSpanEditTimeToStart.Name = "timeSpanEditTimeToStart";
			this.timeSpanEditTimeToStart.Size = new System.Drawing.Size(90, 20);
			this.timeSpanEditTimeToStart.TabIndex = 0;
			this.timeSpanEditTimeToStart.Time = System.TimeSpan.Parse("00:00:10");
			this.timeSpanEditTimeToStart.Visible = false;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.labelDistToStartLabel);
			this.panel1.Controls.Add(this.labelDistToStartOrFinish);
			this.panel1.Controls.Add(this.labelElapsedDistanceLabel);
			this.panel1.Controls.Add(this.labelElapsedDistance);
			this.panel1.Controls.Add(this.labelRaceTimeLabel);
			this.panel1.Controls.Add(this.labelPaceLabel);
			this.panel1.Controls.Add(this.labelPace);
			this.panel1.Controls.Add(this.labelRace);
			this.panel1.Controls.Add(this.timeSpanEditGoalTime);
			this.panel1.Controls.Add(this.labelEffortLabel);
			this.panel1.Controls.Add(this.numericUpDown1);
			this.panel1.Controls.Add(this.blinkerControl1);
			this.panel1.Controls.Add(this.CountDownButton);
			this.panel1.Controls.Add(this.AutoStartButton);
	this.panel1.Controls.Add(this.timeSpanEditTimeToStart);
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(240, 268);
			// 
			// AutoStartButton
			// 
			this.AutoStartButton.Location = new System.Drawing.Point(126, 159);
			this.AutoStartButton.Name = "AutoStartButton";
			this.AutoStartButton.Size = new System.Drawing.Size(94, 20);
			this.AutoStartButton.TabIndex = 3;
			this.AutoStartButton.Text = "Auto Start";
			this.AutoStartButton.Click += new System.EventHandler(this.AutoStartButton_Click);
			// 
			// RaceForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 188);
			this.Controls.Add(this.panel1);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "RaceForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.RaceForm_Closing);
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.RaceForm_HelpRequested);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Racing unless TrainingMode is called; ReInitialize loads goal time, effort and pace only
		/// when racing.
		/// </summary>
		private RunningMode trainingMode = RunningMode.Racing;

		/// <summary>
		/// Form hidden by Show and shown again when this form closes; may be null.
		/// </summary>
		private Form prevForm = null;
		/// <summary>
		/// Soft input panel raised when the goal-time editor gets focus and no hardware keyboard is
		/// present.
		/// </summary>
		InputPanel inputPanel1;
		public RaceForm()
		{
			InitializeComponent();
			inputPanel1 = new InputPanel();
			
			this.Text = Globals.ProgramName;
		}

		/// <summary>
		/// Race being set up. Both goal editors write its GoalTime, and the pace label is read back
		/// from it.
		/// </summary>
		private Race learnRace;

		/// <summary>
		/// Call before Show, since Show runs ReInitialize, which checks this mode to skip the goal
		/// setup.
		/// </summary>
		public void TrainingMode()
		{
			trainingMode = RunningMode.Training;
			// hide goal time and effort number up down
			labelRaceTimeLabel.Hide();
			timeSpanEditGoalTime.Hide();
			labelEffortLabel.Hide();
			numericUpDown1.Hide();
			labelPace.Hide();
			labelPaceLabel.Hide();
		}

		/// <summary>
		/// Hides Form.Show. The race must not be null, because ReInitialize reads its course
		/// straight away.
		/// </summary>
		new public void Show(Form thePrevForm, Race theLearnRace)
		{
			prevForm = thePrevForm;
			learnRace = theLearnRace;
			base.Show();
			if (thePrevForm != null)
				thePrevForm.Hide();
			ReInitialize();
		}

		/// <summary>
		/// Once the run state reaches WaitingForStart, the Count Down button is enabled and the
		/// state is marked ready to race.
		/// </summary>
		private void runState_RunStateEvent(State s)
		{
			// In simulation, ReInitialize arms the race itself before it presses Auto Start.
			if (s == State.WaitingForStart && !Globals.IsSimulating)
			{
				CountDownButton.Enabled = true;
				Globals.CurrentRunState.SetReadyToRace();
			}
		}

		/// <summary>
		/// Puts the buttons back in their pre-start state, loads the course labels and defaults the
		/// count-down to one minute. It then subscribes to the run-state events before starting
		/// GPS.
		/// </summary>
		private void ReInitialize()
		{
			ControlBox = true;
			CountDownButton.Text = "Count Down";
			CountDownButton.Enabled = false;
			AutoStartButton.Visible = true;
			timeSpanEditTimeToStart.Visible = false;
  			AutoStartButton.Enabled = true;
			timeSpanEditGoalTime.Enabled = true;
			numericUpDown1.Enabled = true;

			menuItemAbort.Enabled = false;

			labelRace.Text = learnRace.Course.Name;
			labelElapsedDistance.Text = learnRace.Course.ElapsedDistanceString;
			timeSpanEditTimeToStart.Time = new TimeSpan(0,1,0);
			labelDistToStartOrFinish.Text = "";
			if (trainingMode == RunningMode.Racing)
			{
				// The spinner's handler is taken off, so resetting the effort keeps the race's goal time.
				numericUpDown1.ValueChanged -= new EventHandler(numericUpDown1_ValueChanged);
				numericUpDown1.Value = 100;
				numericUpDown1.ValueChanged += new EventHandler(numericUpDown1_ValueChanged);
				labelPace.Text = learnRace.GoalPaceString;
				timeSpanEditGoalTime.Time = Utilities.Round(learnRace.GoalTime);
			}

			// Only logged; setup carries on regardless.
			if (RunState.CurrentRunState.CurrentState == State.WaitingForStart)
			{
				Logging.LogErrors.Log("Already waiting for start in RaceForm.cs");
			}

			Globals.CurrentRunState.GpsHeartbeatEvent += new RunState.GpsHeartbeatEventHandler(runState_GpsHeartbeatEvent);
			Globals.CurrentRunState.DistToStartChangedEvent += new RunState.ElapsedDistanceEventHandler(runState_DistToStartChangedEvent);
			Globals.CurrentRunState.StartRaceEvent += new RunState.StartRaceEventHandler(runState_StartRaceEvent);
			Globals.CurrentRunState.RunStateEvent += new RunState.RunStateEventHandler(runState_RunStateEvent);
			// Started after the handlers are attached, so the first heartbeat and distance events
			// reach this form.
			Globals.StartGps(this);
			if (Globals.IsSimulating)
			{
				Globals.CurrentRunState.SetReadyToRace();
				// Null sender and args are fine, because the handler reads neither.
				AutoStartButton_Click(null, null);
			}
		}


		private void timeSpanEditGoalTime_GotFocus(object sender, System.EventArgs e)
		{
			// Turns the panel on when no hardware keyboard is present; once on, it is left on.
			inputPanel1.Enabled = (inputPanel1.Enabled || !Utilities.HardwareKeyboardPresent());
			
		}


		
		/// <summary>
		/// Detaches all four handlers so this form stops reacting once the run is live. It then
		/// opens the running form that matches trainingMode.
		/// </summary>
		private void runState_StartRaceEvent(Race r)
		{
			Globals.CurrentRunState.DistToStartChangedEvent -= new RunState.ElapsedDistanceEventHandler(runState_DistToStartChangedEvent);
			Globals.CurrentRunState.GpsHeartbeatEvent -= new RunState.GpsHeartbeatEventHandler(runState_GpsHeartbeatEvent);
			Globals.CurrentRunState.StartRaceEvent -= new RunState.StartRaceEventHandler(runState_StartRaceEvent);
			Globals.CurrentRunState.RunStateEvent -= new RunState.RunStateEventHandler(runState_RunStateEvent);

			if (trainingMode == RunningMode.Training)
				FormManager.Forms.TrainingRunningForm.Show(this);
			else
				FormManager.Forms.RaceRunningForm.Show(this);
		}
		
		private void runState_DistToStartChangedEvent(Distance d)
		{
			// Formatted with the "##0.0 u" pattern in the current culture.
			labelDistToStartOrFinish.Text = d.ToString("##0.0 u", System.Globalization.CultureInfo.CurrentCulture);
		}
		private void runState_GpsHeartbeatEvent()
		{
			blinkerControl1.Blink();		}
		private void menuItemViewSatellite_Click(object sender, System.EventArgs e)
		{
			FormManager.Forms.GPSInfoForm.Show(this);
		}

		private void menuItemToolsOptions_Click(object sender, System.EventArgs e)
		{
			FormManager.Forms.OptionsForm.Show(this, Globals.CurrentRunState.CourseCategory,
				Globals.CurrentRunState.CurrentSpeechProfile);
		}
	
		private void menuItemAbort_Click(object sender, System.EventArgs e)
		{
			Globals.CurrentRunState.AbortRace();
			// Close goes through RaceForm_Closing, which detaches the handlers, hides this form
			// and shows prevForm again.
			Close();
		}


		private void timeSpanEditControl1_ValueChanged(object sender, TimeSpanEventArgs e)
		{
			learnRace.GoalTime = e.TimeSpan;
			
			// update effort number up down now
			numericUpDown1.ValueChanged -= new EventHandler(numericUpDown1_ValueChanged);
			// Effort is the target time as a percentage of the goal, rounded and clamped to the
			// spinner's 1–200 range. For example, a target of 50:00 and a goal of 40:00 give 125.
			// The handler is detached so that setting the spinner does not recompute the goal.
			numericUpDown1.Value = Math.Min(Math.Max((decimal)Math.Round((double)learnRace.TargetRace.ElapsedTime.Ticks*100/learnRace.GoalTime.Ticks), 1m), 200m);
			numericUpDown1.ValueChanged += new EventHandler(numericUpDown1_ValueChanged);
			labelPace.Text = learnRace.GoalPaceString;
		}

		private void numericUpDown1_ValueChanged(object sender, System.EventArgs e)
		{
			// Inverse of the goal handler: goal = target × 100 / effort. For example, a target of
			// 50:00 at effort 125 gives a goal of 40:00.
			timeSpanEditGoalTime.Time = new TimeSpan((long)(learnRace.TargetRace.ElapsedTime.Ticks*100/(double)numericUpDown1.Value));
			learnRace.GoalTime = timeSpanEditGoalTime.Time;
			labelPace.Text = learnRace.GoalPaceString;
		}

		/// <summary>
		/// Detaches the handlers and aborts the run, then cancels the close and hides the form, so
		/// it can be shown again through Show.
		/// </summary>
		private void RaceForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Globals.CurrentRunState.DistToStartChangedEvent -= new RunState.ElapsedDistanceEventHandler(runState_DistToStartChangedEvent);
			Globals.CurrentRunState.GpsHeartbeatEvent -= new RunState.GpsHeartbeatEventHandler(runState_GpsHeartbeatEvent);
			Globals.CurrentRunState.StartRaceEvent -= new RunState.StartRaceEventHandler(runState_StartRaceEvent);
			Globals.CurrentRunState.RunStateEvent -= new RunState.RunStateEventHandler(runState_RunStateEvent);

			Globals.CurrentRunState.AbortRace();
			e.Cancel = true;
			if (prevForm != null)
				prevForm.Show();
			this.Hide();
		}

		/// <summary>
		/// Two-step button. The first click swaps Auto Start for the time-to-start editor and
		/// relabels itself Start. The second click locks the goal controls and hands the chosen
		/// delay to the run state. ReInitialize restores the "Count Down" label.
		/// </summary>
		private void CountDownButton_Click(object sender, System.EventArgs e)
		{
			if (CountDownButton.Text == "Count Down")
			{
				AutoStartButton.Visible = false;
				timeSpanEditTimeToStart.Enabled = true;
				timeSpanEditTimeToStart.Visible = true;
				CountDownButton.Text = "Start";
				return;
			}
			ControlBox = false;
			CountDownButton.Enabled = false;
			timeSpanEditTimeToStart.Enabled = false;
			timeSpanEditGoalTime.Enabled = false;
			numericUpDown1.Enabled = false;

			Globals.CurrentRunState.DelayedRaceStart = timeSpanEditTimeToStart.Time;
		}

		/// <summary>
		/// Locks the goal and start controls, enables Abort and has the run state regenerate its
		/// waypoints.
		/// </summary>
		private void AutoStartButton_Click(object sender, System.EventArgs e)
		{
			menuItemAbort.Enabled = true;

 			ControlBox = false;
  			CountDownButton.Enabled = false;
  			AutoStartButton.Enabled = false;
  			timeSpanEditGoalTime.Enabled = false;
  			numericUpDown1.Enabled = false;
			Globals.CurrentRunState.RegenerateWaypoints();
			
		}

		private void RaceForm_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
		{
			// Marked handled so the request is not processed further.
			hlpevent.Handled = true;
			Help.ShowHelp(this, "file:\\Windows\\GpsTrainer.htm#newRace");
		}
		
	}
}
