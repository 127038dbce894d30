/*
 * Collects the settings of a new course and hands them to the shared run state for recording. Show
 * resets the form, subscribes to the run state's heartbeat, state and start events, and then
 * starts the GPS. Start and Count Down are enabled only while the inputs are editable and the
 * state is WaitingForStart. Begin checks the name, locks the form and calls StartCourse with
 * either no delay or the countdown delay. When the run state raises its start event, the handlers
 * are removed and the running form takes over. Closing aborts the pending course and hides the
 * form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Pre-course screen: name, sport, laps and comment of the course to record, started at once or
	/// after a count down. Closing it only hides it, so the instance is reused by each Show call.
	/// </summary>
	public class CourseForm : System.Windows.Forms.Form
	{
		#region Windows Form Designer generated code
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItemView;
		private System.Windows.Forms.MenuItem menuItemGpsInfo;
		private System.Windows.Forms.MenuItem menuItemTools;
		private System.Windows.Forms.MenuItem menuItemOptions;
		private System.Windows.Forms.MenuItem menuItemAbort;
		private System.Windows.Forms.MenuItem menuItemAbortNow;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Label labelSport;
		private System.Windows.Forms.ComboBox comboBoxSport;
		private System.Windows.Forms.Label labelLaps;
		private System.Windows.Forms.NumericUpDown numericUpDownLaps;
		private System.Windows.Forms.Label labelComment;
		private System.Windows.Forms.TextBox textBoxComment;
		private System.Windows.Forms.Button StartButton;
		private System.Windows.Forms.Button CountDownButton;
		/// <summary>
		/// Countdown editor, hidden at first. The first Count Down click puts it in Start's place,
		/// and its entries stay between its LowLimit and HighLimit.
		/// </summary>
		private TimeSpanEditControl timeSpanEditTimeToStart;
		private System.Windows.Forms.Label labelStatus;
		/// <summary>
		/// Blinks once for each GPS heartbeat event from the run state.
		/// </summary>
		private BlinkerControl blinkerControl1;

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemView = new System.Windows.Forms.MenuItem();
			this.menuItemGpsInfo = new System.Windows.Forms.MenuItem();
			this.menuItemTools = new System.Windows.Forms.MenuItem();
			this.menuItemOptions = new System.Windows.Forms.MenuItem();
			this.menuItemAbort = new System.Windows.Forms.MenuItem();
			this.menuItemAbortNow = new System.Windows.Forms.MenuItem();
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.labelSport = new System.Windows.Forms.Label();
			this.comboBoxSport = new System.Windows.Forms.ComboBox();
			this.labelLaps = new System.Windows.Forms.Label();
			this.numericUpDownLaps = new System.Windows.Forms.NumericUpDown();
			this.labelComment = new System.Windows.Forms.Label();
			this.textBoxComment = new System.Windows.Forms.TextBox();
			this.StartButton = new System.Windows.Forms.Button();
			this.CountDownButton = new System.Windows.Forms.Button();
			this.timeSpanEditTimeToStart = new TimeSpanEditControl();
			this.labelStatus = new System.Windows.Forms.Label();
			this.blinkerControl1 = new BlinkerControl();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItemView);
			this.mainMenu1.MenuItems.Add(this.menuItemTools);
			this.mainMenu1.MenuItems.Add(this.menuItemAbort);
			// 
			// menuItemView
			// 
			this.menuItemView.MenuItems.Add(this.menuItemGpsInfo);
			this.menuItemView.Text = "View";
			// 
			// menuItemGpsInfo
			// 
			this.menuItemGpsInfo.Text = "GPS Info";
			this.menuItemGpsInfo.Click += new System.EventHandler(this.menuItemGpsInfo_Click);
			// 
			// menuItemTools
			// 
			this.menuItemTools.MenuItems.Add(this.menuItemOptions);
			this.menuItemTools.Text = "Tools";
			// 
			// menuItemOptions
			// 
			this.menuItemOptions.Text = "Options";
			this.menuItemOptions.Click += new System.EventHandler(this.menuItemOptions_Click);
			// 
			// menuItemAbort
			// 
			this.menuItemAbort.MenuItems.Add(this.menuItemAbortNow);
			this.menuItemAbort.Text = "Abort";
			// 
			// menuItemAbortNow
			// 
			this.menuItemAbortNow.Text = "Now";
			this.menuItemAbortNow.Click += new System.EventHandler(this.menuItemAbortNow_Click);
			// 
			// labelName
			// 
			this.labelName.Location = new System.Drawing.Point(8, 8);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(60, 20);
			this.labelName.Text = "Name";
			// 
			// textBoxName
			// 
			this.textBoxName.Location = new System.Drawing.Point(72, 6);
			this.textBoxName.MaxLength = 128;
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(144, 21);
			this.textBoxName.TabIndex = 0;
			this.textBoxName.GotFocus += new System.EventHandler(this.textBox_GotFocus);
			this.textBoxName.LostFocus += new System.EventHandler(this.textBox_LostFocus);
			// 
			// labelSport
			// 
			this.labelSport.Location = new System.Drawing.Point(8, 34);
			this.labelSport.Name = "labelSport";
			this.labelSport.Size = new System.Drawing.Size(60, 20);
			this.labelSport.Text = "Sport";
			// 
			// comboBoxSport
			// 
			this.comboBoxSport.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxSport.Location = new System.Drawing.Point(72, 32);
			this.comboBoxSport.Name = "comboBoxSport";
			this.comboBoxSport.Size = new System.Drawing.Size(144, 22);
			this.comboBoxSport.TabIndex = 1;
			// 
			// labelLaps
			// 
			this.labelLaps.Location = new System.Drawing.Point(8, 60);
			this.labelLaps.Name = "labelLaps";
			this.labelLaps.Size = new System.Drawing.Size(60, 20);
			this.labelLaps.Text = "Laps";
			// 
			// numericUpDownLaps
			// 
			this.numericUpDownLaps.Location = new System.Drawing.Point(72, 58);
			this.numericUpDownLaps.Maximum = new decimal(new int[] { 99, 0, 0, 0 });
			this.numericUpDownLaps.Name = "numericUpDownLaps";
			this.numericUpDownLaps.Size = new System.Drawing.Size(53, 22);
			this.numericUpDownLaps.TabIndex = 2;
			// 
			// labelComment
			// 
			this.labelComment.Location = new System.Drawing.Point(8, 86);
			this.labelComment.Name = "labelComment";
			this.labelComment.Size = new System.Drawing.Size(208, 20);
			this.labelComment.Text = "Comment:";
			// 
			// textBoxComment
			// 
			this.textBoxComment.Location = new System.Drawing.Point(8, 106);
			this.textBoxComment.MaxLength = 256;
			this.textBoxComment.Multiline = true;
			this.textBoxComment.Name = "textBoxComment";
			this.textBoxComment.Size = new System.Drawing.Size(208, 40);
			this.textBoxComment.TabIndex = 3;
			this.textBoxComment.GotFocus += new System.EventHandler(this.textBox_GotFocus);
			this.textBoxComment.LostFocus += new System.EventHandler(this.textBox_LostFocus);
			// 
			// StartButton
			// 
			this.StartButton.Location = new System.Drawing.Point(122, 154);
			this.StartButton.Name = "StartButton";
			this.StartButton.Size = new System.Drawing.Size(94, 20);
			this.StartButton.TabIndex = 5;
			this.StartButton.Text = "Start";
			this.StartButton.Click += new System.EventHandler(this.StartButton_Click);
			// 
			// CountDownButton
			// 
			this.CountDownButton.Location = new System.Drawing.Point(8, 154);
			this.CountDownButton.Name = "CountDownButton";
			this.CountDownButton.Size = new System.Drawing.Size(94, 20);
			this.CountDownButton.TabIndex = 4;
			this.CountDownButton.Text = "Count Down";
			this.CountDownButton.Click += new System.EventHandler(this.CountDownButton_Click);
			// 
			// timeSpanEditTimeToStart
			// 
			this.timeSpanEditTimeToStart.BackColor = System.Drawing.SystemColors.Window;
			this.timeSpanEditTimeToStart.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.timeSpanEditTimeToStart.HighLimit = System.TimeSpan.Parse("4.03:59:59");
			this.timeSpanEditTimeToStart.Location = new System.Drawing.Point(126, 154);
			this.timeSpanEditTimeToStart.LowLimit = System.TimeSpan.Parse("00:00:10");
			this.timeSpanEditTimeToStart.Name = "timeSpanEditTimeToStart";
			this.timeSpanEditTimeToStart.Size = new System.Drawing.Size(90, 20);
			this.timeSpanEditTimeToStart.TabIndex = 6;
			this.timeSpanEditTimeToStart.Visible = false;
			this.timeSpanEditTimeToStart.GotFocus += new System.EventHandler(this.textBox_GotFocus);
			// 
			// labelStatus
			// 
			this.labelStatus.Location = new System.Drawing.Point(8, 180);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(208, 20);
			// 
			// blinkerControl1
			// 
			this.blinkerControl1.BackColor = System.Drawing.SystemColors.Window;
			this.blinkerControl1.BlinkerBackColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.blinkerControl1.BlinkerForeColor = System.Drawing.SystemColors.ControlText;
			this.blinkerControl1.Location = new System.Drawing.Point(222, 0);
			this.blinkerControl1.Name = "blinkerControl1";
			this.blinkerControl1.Size = new System.Drawing.Size(16, 16);
			// 
			// CourseForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.labelSport);
			this.Controls.Add(this.comboBoxSport);
			this.Controls.Add(this.labelLaps);
			this.Controls.Add(this.numericUpDownLaps);
			this.Controls.Add(this.labelComment);
			this.Controls.Add(this.textBoxComment);
			this.Controls.Add(this.CountDownButton);
			this.Controls.Add(this.StartButton);
			this.Controls.Add(this.timeSpanEditTimeToStart);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.blinkerControl1);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "CourseForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.CourseForm_Closing);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The form that Show hid, shown again when this form closes. When it is null, there is
		/// nothing to restore.
		/// </summary>
		private Form prevForm = null;
		/// <summary>
		/// Soft keyboard. The focus handlers raise it, and it is lowered on LostFocus, when a
		/// course begins and on close.
		/// </summary>
		private InputPanel inputPanel1;

		private CourseForm()
		{
			InitializeComponent();
			inputPanel1 = new InputPanel();
			this.Text = Globals.ProgramName;
		}

		/// <summary>
		/// Resets the run state and the inputs, starts the GPS and hides the previous form. Start
		/// and Count Down are enabled once the run state waits for the start.
		/// </summary>
		public void Show(Form thePrevForm)
		{
			prevForm = thePrevForm;
			base.Show();
			if (thePrevForm != null)
				thePrevForm.Hide();
			// ReInitialize subscribes to the run state on every Show. Unhook runs when the course
			// starts or the form closes, and that stops the handlers from being added twice on the
			// next Show.
			ReInitialize();
		}

		private void ReInitialize()
		{
			ControlBox = true;
			menuItemAbort.Enabled = false;
			textBoxComment.Text = "";
			// Laps restart at 0, inside the control's range of 0 to 99.
			numericUpDownLaps.Value = 0;
			SetInputsEnabled(true);
			// Both start buttons stay disabled until a state event reports WaitingForStart.
			StartButton.Enabled = false;
			CountDownButton.Enabled = false;
			CountDownButton.Text = "Count Down";
			StartButton.Visible = true;
			timeSpanEditTimeToStart.Visible = false;
			// Hiding and resetting the editor undoes the first step of an earlier Count Down.
			timeSpanEditTimeToStart.Time = Globals.DefaultTimeToStart;
			labelStatus.Text = "";

			comboBoxSport.Items.Clear();
			foreach (CourseCategory cc in RootClass.Root.CourseCategories.SortedByValues())
				comboBoxSport.Items.Add(cc.Name);
			// If the default sport is not in the list, SelectedIndex stays -1 and the first sport
			// is chosen. With no categories at all, SelectedItem stays null and GenName receives
			// null.
			comboBoxSport.SelectedItem = Globals.DefaultSport;
			if (comboBoxSport.SelectedIndex < 0 && comboBoxSport.Items.Count > 0)
				comboBoxSport.SelectedIndex = 0;
			// A free name is offered: the sport and the date, numbered when the day already has one.
			textBoxName.Text = DataLayer.GenName((string)comboBoxSport.SelectedItem);

			// A new course must not inherit the state of an earlier run.
			Globals.CurrentRunState.Reset();
			// The handlers are subscribed before StartGps, so events caused by starting the GPS
			// reach this form.
			Globals.CurrentRunState.GpsHeartbeatEvent += new RunState.GpsHeartbeatEventHandler(runState_GpsHeartbeatEvent);
			Globals.CurrentRunState.RunStateEvent += new RunState.RunStateEventHandler(runState_RunStateEvent);
			Globals.CurrentRunState.StartCourseEvent += new RunState.StartCourseEventHandler(runState_StartCourseEvent);
			Globals.StartGps(this);
		}

		/// <summary>
		/// Removing works with new delegates because delegates for the same method and target
		/// compare equal. This runs when the course starts and when the form closes.
		/// </summary>
		private void Unhook()
		{
			Globals.CurrentRunState.GpsHeartbeatEvent -= new RunState.GpsHeartbeatEventHandler(runState_GpsHeartbeatEvent);
			Globals.CurrentRunState.RunStateEvent -= new RunState.RunStateEventHandler(runState_RunStateEvent);
			Globals.CurrentRunState.StartCourseEvent -= new RunState.StartCourseEventHandler(runState_StartCourseEvent);
		}

		/// <summary>
		/// Covers only the four course fields. The callers handle the buttons and the countdown
		/// editor.
		/// </summary>
		private void SetInputsEnabled(bool enabled)
		{
			textBoxName.Enabled = enabled;
			comboBoxSport.Enabled = enabled;
			numericUpDownLaps.Enabled = enabled;
			textBoxComment.Enabled = enabled;
		}

		private void runState_RunStateEvent(State s)
		{
			// textBoxName.Enabled doubles as the flag that no course has begun. After Begin
			// disables the inputs, later state events only update the status text.
			labelStatus.Text = s.ToString();
			// RunState.Start needs WaitingForStart, so the course can only be started from there.
			if (textBoxName.Enabled)
				StartButton.Enabled = CountDownButton.Enabled = s == State.WaitingForStart;
		}

		private void runState_StartCourseEvent(Course c)
		{
			// The handlers are removed before the handover, so later run-state events no longer
			// touch this form. The running form receives this form as its previous form.
			Unhook();
			FormManager.Forms.CourseRunningForm.Show(this);
		}

		private void runState_GpsHeartbeatEvent()
		{
			blinkerControl1.Blink();
		}

		/// <summary>
		/// An empty name or one already used is refused before anything starts.
		/// </summary>
		private bool Begin(TimeSpan delay)
		{
			// The name is trimmed before the empty and duplicate checks, so " Run " is tested, and
			// later stored, as "Run".
			string name = textBoxName.Text.Trim();
			if (name.Length == 0 || DataLayer.FindCourseDefinition(name) != null)
			{
				MessageBox.Show(name.Length == 0 ? "Please enter a course name" : "A course with this name already exists",
					"Course", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				TextToSpeech.Beep();
				return false;
			}
			// From here the form is locked. With the control box gone, Abort Now is the way out,
			// and the inputs, both buttons and the countdown editor are disabled.
			ControlBox = false;
			menuItemAbort.Enabled = true;
			SetInputsEnabled(false);
			StartButton.Enabled = false;
			CountDownButton.Enabled = false;
			timeSpanEditTimeToStart.Enabled = false;
			inputPanel1.Enabled = false;
			// The delay is TimeSpan.Zero from Start or the edited countdown from the second Count
			// Down click. Laps are cast from the control's decimal to an int between 0 and 99.
			Globals.CurrentRunState.StartCourse(name, textBoxComment.Text,
				RootClass.Root.CourseCategories.Find((string)comboBoxSport.SelectedItem), (int)numericUpDownLaps.Value, delay);
			return true;
		}

		private void StartButton_Click(object sender, System.EventArgs e)
		{
			Begin(TimeSpan.Zero);
		}

		/// <summary>
		/// Two-step button: the first click swaps Start for the countdown editor, the second starts
		/// the course when the countdown ends.
		/// </summary>
		private void CountDownButton_Click(object sender, System.EventArgs e)
		{
			// The caption holds the step: "Count Down" means the editor is not shown yet.
			// ReInitialize restores that caption.
			if (CountDownButton.Text == "Count Down")
			{
				StartButton.Visible = false;
				timeSpanEditTimeToStart.Enabled = true;
				timeSpanEditTimeToStart.Visible = true;
				CountDownButton.Text = "Start";
				return;
			}
			// If Begin refuses the name, the caption stays "Start" and the editor stays enabled,
			// so the user can correct the name and press again.
			Begin(timeSpanEditTimeToStart.Time);
		}

		private void textBox_GotFocus(object sender, System.EventArgs e)
		{
			// Shared by both text boxes and the countdown editor. A raised panel stays raised;
			// otherwise it is raised only when no hardware keyboard is detected.
			inputPanel1.Enabled = inputPanel1.Enabled || !Utilities.HardwareKeyboardPresent();
		}

		private void textBox_LostFocus(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = false;
		}

		private void menuItemGpsInfo_Click(object sender, System.EventArgs e)
		{
			FormManager.Forms.GPSInfoForm.Show(this);
		}

		private void menuItemOptions_Click(object sender, System.EventArgs e)
		{
			CourseCategory cc = RootClass.Root.CourseCategories.Find((string)comboBoxSport.SelectedItem);
			// The category of the selected sport is passed with its name. Both are null when the
			// selection matches no category.
			FormManager.Forms.OptionsForm.Show(this, cc, cc == null ? null : cc.Name);
		}

		private void menuItemAbortNow_Click(object sender, System.EventArgs e)
		{
			// Close runs CourseForm_Closing, which does the abort and restores the previous form.
			Close();
		}

		/// <summary>
		/// The close is cancelled and the form hidden for reuse; the pending course is aborted,
		/// which also stops the GPS.
		/// </summary>
		private void CourseForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Unhook();
			// The abort comes after Unhook, so any state event it raises no longer reaches this
			// form.
			Globals.CurrentRunState.AbortCourse();
			inputPanel1.Enabled = false;
			e.Cancel = true;
			if (prevForm != null)
				prevForm.Show();
			this.Hide();
		}
	}
}
