/*
 * An hours:minutes:seconds editor made of three two-digit text boxes and two arrow buttons,
 * keeping its value between a low and a high limit. Typing is filtered in KeyDown and KeyPress.
 * The arrow keys and arrow buttons go through ChangeTime, which reads Time by parsing the boxes,
 * adds a step chosen by the focused box and writes the result back through the Time setter, which
 * clamps and reformats it. Holding a button or key repeats the step every 200 ms until a MouseUp
 * or KeyUp clears mouseDown. Each change raises ValueChanged through BeginInvoke with a
 * TimeSpanEventArgs.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Summary description for TimeSpanEditControl.
	/// </summary>
	public class TimeSpanEditControl : UserControl
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TextBox textBoxSS;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxMM;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBoxHH;
		private DownArrow downArrow;
		private DownArrow upArrow;
		/// <summary>
		/// Set by the arrow-press loops and cleared by either arrow's MouseUp or any box's KeyUp.
		/// It also makes a second press return at once while a loop is already running.
		/// </summary>
		private bool mouseDown;
		/// <summary>
		/// Stops textBoxChanged from re-entering itself while a LostFocus update is running.
		/// </summary>
		private bool changingTextBoxes;
		/// <summary>
		/// Carries the KeyDown verdict to the KeyPress that follows, where the character is
		/// dropped.
		/// </summary>
		private bool nonNumberEntered;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.textBoxSS = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxMM = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxHH = new System.Windows.Forms.TextBox();
            this.downArrow = new CalraNia.GpsTrainer.DownArrow();
            this.upArrow = new CalraNia.GpsTrainer.DownArrow();
            this.SuspendLayout();
            // 
            // textBoxSS
            // 
            this.textBoxSS.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxSS.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.textBoxSS.Location = new System.Drawing.Point(42, 0);
            this.textBoxSS.MaxLength = 2;
            this.textBoxSS.Name = "textBoxSS";
            this.textBoxSS.Size = new System.Drawing.Size(16, 23);
            this.textBoxSS.TabIndex = 3;
            this.textBoxSS.Text = "59";
            this.textBoxSS.LostFocus += new System.EventHandler(this.textBoxChanged);
            this.textBoxSS.GotFocus += new System.EventHandler(this.textBoxSS_GotFocus);
            this.textBoxSS.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxSS_KeyUp);
            this.textBoxSS.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxSS_KeyPress);
            this.textBoxSS.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxSS_KeyDown);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(15, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(4, 21);
            this.label1.Text = ":";
            // 
            // textBoxMM
            // 
            this.textBoxMM.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxMM.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.textBoxMM.Location = new System.Drawing.Point(22, 0);
            this.textBoxMM.MaxLength = 2;
            this.textBoxMM.Name = "textBoxMM";
            this.textBoxMM.Size = new System.Drawing.Size(16, 23);
            this.textBoxMM.TabIndex = 2;
            this.textBoxMM.Text = "59";
            this.textBoxMM.LostFocus += new System.EventHandler(this.textBoxChanged);
            this.textBoxMM.GotFocus += new System.EventHandler(this.textBoxMM_GotFocus);
            this.textBoxMM.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxMM_KeyUp);
            this.textBoxMM.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxMM_KeyPress);
            this.textBoxMM.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxMM_KeyDown);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(35, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(4, 21);
            this.label2.Text = ":";
            // 
            // textBoxHH
            // 
            this.textBoxHH.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxHH.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.textBoxHH.Location = new System.Drawing.Point(0, 0);
            this.textBoxHH.MaxLength = 2;
            this.textBoxHH.Name = "textBoxHH";
            this.textBoxHH.Size = new System.Drawing.Size(16, 23);
            this.textBoxHH.TabIndex = 1;
            this.textBoxHH.Text = "99";
            this.textBoxHH.LostFocus += new System.EventHandler(this.textBoxChanged);
            this.textBoxHH.GotFocus += new System.EventHandler(this.textBoxHH_GotFocus);
            this.textBoxHH.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxHH_KeyUp);
            this.textBoxHH.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxHH_KeyPress);
            this.textBoxHH.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxHH_KeyDown);
            // 
            // downArrow
            // 
            this.downArrow.ArrowColor = System.Drawing.SystemColors.ControlText;
            this.downArrow.ArrowHeight = 4;
            this.downArrow.ArrowTip = new System.Drawing.Point(8, 12);
            this.downArrow.ArrowWidth = 4;
            this.downArrow.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.downArrow.Location = new System.Drawing.Point(74, 0);
            this.downArrow.Name = "downArrow";
            this.downArrow.Size = new System.Drawing.Size(16, 21);
            this.downArrow.TabIndex = 0;
            this.downArrow.Up = false;
            this.downArrow.MouseDown += new System.Windows.Forms.MouseEventHandler(this.downArrowMouseDown);
            this.downArrow.MouseUp += new System.Windows.Forms.MouseEventHandler(this.downArrow_MouseUp);
            // 
            // upArrow
            // 
            this.upArrow.ArrowColor = System.Drawing.SystemColors.ControlText;
            this.upArrow.ArrowHeight = 5;
            this.upArrow.ArrowTip = new System.Drawing.Point(8, 8);
            this.upArrow.ArrowWidth = 5;
            this.upArrow.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.upArrow.Location = new System.Drawing.Point(58, 0);
            this.upArrow.Name = "upArrow";
            this.upArrow.Size = new System.Drawing.Size(16, 21);
            this.upArrow.TabIndex = 1;
            this.upArrow.Up = true;
            this.upArrow.MouseDown += new System.Windows.Forms.MouseEventHandler(this.upArrowMouseDown);
            this.upArrow.MouseUp += new System.Windows.Forms.MouseEventHandler(this.upArrow_MouseUp);
            // 
            // TimeSpanEditControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.downArrow);
            this.Controls.Add(this.upArrow);
            this.Controls.Add(this.textBoxHH);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxMM);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxSS);
            this.Name = "TimeSpanEditControl";
            this.Size = new System.Drawing.Size(90, 21);
            this.ResumeLayout(false);

		}
		#endregion

        #region Event Handling

        /// <summary>
        /// Shared KeyDown logic. left and right are the neighbouring boxes used for arrow
        /// navigation, and they are null at the ends. Up and Down call the arrow-press handlers
        /// with null event args, so a held key runs the same repeat loop, which the box's KeyUp
        /// ends. Every key is marked handled.
        /// </summary>
        private void AKeyDown(KeyEventArgs e, Control left, Control right)
        {
            nonNumberEntered = false;
            // Anything other than a top-row digit, a keypad digit or Backspace is flagged, so
            // AKeyPress will swallow its character.
            if (
                (e.KeyCode < Keys.D0 || e.KeyCode > Keys.D9) &&
                (e.KeyCode < Keys.NumPad0 || e.KeyCode > Keys.NumPad9) &&
                (e.KeyCode != Keys.Back)
               )
            {
                nonNumberEntered = true;
            }
            if (e.KeyCode == Keys.Up)
            {
                upArrowMouseDown(this,null);
            }
            else if (e.KeyCode == Keys.Down)
            {
                downArrowMouseDown(this,null);
            }
            else if (e.KeyCode == Keys.Left)
            {
                if (left != null)
                {
                    left.Focus();
                }
            }
            else if (e.KeyCode == Keys.Right)
            {
                if (right != null)
                {
                    right.Focus();
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Drops the typed character when the preceding KeyDown flagged it as a non-number.
        /// </summary>
        private void AKeyPress(object sender, KeyPressEventArgs e)
        {
            if (nonNumberEntered)
            {
                e.Handled = true;
            }
        }

        #region ValueChanged event 

        public event EventHandler<TimeSpanEventArgs> ValueChanged;

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// The defaults are 10 seconds and 99:59:59; the high limit fits the two-digit hours box.
        /// </summary>
        private TimeSpan lowLimit = new TimeSpan(0, 0, 10);
        private TimeSpan highLimit = new TimeSpan(99, 59, 59);

        public TimeSpanEditControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

        /// <summary>
        /// The setters only store the new limit and do not re-clamp the shown value, so a new limit
        /// takes effect on the next Time assignment.
        /// </summary>
        public TimeSpan LowLimit
        {
            set
            {
                lowLimit = value;
            }
            get
            {
                return lowLimit;
            }
        }
        public TimeSpan HighLimit
        {
            set
            {
                highLimit = value;
            }
            get
            {
                return highLimit;
            }
        }

        /// <summary>
        /// The getter reparses the boxes on every call, so this field follows what the user has
        /// typed.
        /// </summary>
        TimeSpan time;
        public TimeSpan Time
        {
            get
            {
                // The TimeSpan constructor normalizes overflowing parts, so boxes "00", "99", "00"
                // give 1:39:00. A box that fails to parse, such as an empty one, makes the setter
                // write the high limit into all the boxes.
                try
                {
                    time = new TimeSpan(Int32.Parse(textBoxHH.Text, CultureInfo.InvariantCulture),
                                       Int32.Parse(textBoxMM.Text, CultureInfo.InvariantCulture),
                                       Int32.Parse(textBoxSS.Text, CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                    Time = highLimit;
                }
                // Values at or above the high limit go back through the setter, which rewrites the
                // boxes. The getter never applies the low limit; only the setter does.
                if (time.CompareTo(highLimit) >= 0)
                {
                    Time = highLimit;
                }
                return time;
            }
            set
            {
                // Show a limited amount of data
                if (value.CompareTo(lowLimit) < 0)
                {
                    value = lowLimit;
                }
                // Clamp. With the default limits, one second added to 99:59:59 gives 100:00:00,
                // which becomes 99:59:59 again.
                if (value.CompareTo(highLimit) >= 0)
                {
                    value = highLimit;
                }
                time = value;
                textBoxSS.Text = time.Seconds.ToString("00", CultureInfo.InvariantCulture);
                textBoxMM.Text = time.Minutes.ToString("00", CultureInfo.InvariantCulture);
                // Uses TotalHours rather than Hours, so 26:00:00 shows as "26" and not "2". Floor
                // drops the minutes and seconds part of the hour.
                textBoxHH.Text = Math.Floor(time.TotalHours).ToString("00", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// BeginInvoke queues the subscribers on the UI thread to run after the current handler
        /// returns. The value is read now, when the args are built.
        /// </summary>
        private void OnValueChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null)
            {
                this.BeginInvoke(ValueChanged, new object[] { this, new TimeSpanEventArgs(Time) });
            }
        }

        #endregion
        #region Event Handling

        /// <summary>
        /// The step depends on focus: 60 seconds for the minutes box, 3600 for the hours box, and
        /// one second otherwise. An increment of 0 just reparses, clamps and redraws. For example,
        /// with minutes focused at 0:00:30, -1 gives -0:00:30, which the setter raises to the low
        /// limit of 0:00:10.
        /// </summary>
        private void ChangeTime(int increment)
        {
            long unit = TimeSpan.TicksPerSecond;
            if (textBoxMM.Focused)
            {
                Time = Time.Add(new TimeSpan(increment * 60 * unit));
                // Reselects the box so the next digits typed replace its contents.
                textBoxMM.SelectAll();
            }
            else if (textBoxHH.Focused)
            {
                Time = Time.Add(new TimeSpan(increment * 60 * 60 * unit));
                textBoxHH.SelectAll();
            }
            else
            {
                Time = Time.Add(new TimeSpan(increment * unit));
                textBoxSS.SelectAll();
            }
        }

        /// <summary>
        /// Waits 200 ms on the UI thread, then loops. DoEvents lets a MouseUp or KeyUp clear the
        /// flag, but the step after it still runs, so even a quick click changes the value once.
        /// Every pass raises ValueChanged.
        /// </summary>
        private void upArrowMouseDown(object sender, MouseEventArgs e)
        {
            if (mouseDown)
            {
                return;
            }
            Thread.Sleep(200);
            mouseDown = true;
            while (mouseDown)
            {
                Application.DoEvents();
                ChangeTime(1);
                OnValueChanged(sender, e);
                if (mouseDown)
                {
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// The same loop as upArrowMouseDown, stepping by -1.
        /// </summary>
        private void downArrowMouseDown(object sender, MouseEventArgs e)
        {
            if (mouseDown)
            {
                return;
            }
            Thread.Sleep(200);
            mouseDown = true;
            while (mouseDown)
            {
                Application.DoEvents();
                ChangeTime(-1);
                OnValueChanged(sender, e);
                if (mouseDown)
                {
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// Clearing the flag ends the loop running in the matching MouseDown handler.
        /// </summary>
        private void upArrow_MouseUp(object sender, MouseEventArgs e)
        {
            mouseDown = false;
        }
        private void downArrow_MouseUp(object sender, MouseEventArgs e)
        {
            mouseDown = false;
        }
        private void textBoxHH_KeyDown(object sender, KeyEventArgs e)
        {
            AKeyDown(e, null, textBoxMM);
        }
        private void textBoxHH_KeyPress(object sender, KeyPressEventArgs e)
        {
            AKeyPress(sender, e);
        }
        private void textBoxMM_KeyDown(object sender, KeyEventArgs e)
        {
            AKeyDown(e, textBoxHH, textBoxSS);
        }
        private void textBoxMM_KeyPress(object sender, KeyPressEventArgs e)
        {
            AKeyPress(sender, e);
        }
        private void textBoxSS_KeyDown(object sender, KeyEventArgs e)
        {
            AKeyDown(e, textBoxMM, null);
        }
        private void textBoxSS_KeyPress(object sender, KeyPressEventArgs e)
        {
            AKeyPress(sender, e);
        }
        /// <summary>
        /// Greys both arrows while disabled. Refresh repaints them with the new colour straight
        /// away.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            if (this.Enabled)
            {
                upArrow.ArrowColor = SystemColors.ControlText;
                downArrow.ArrowColor = SystemColors.ControlText;
            }
            else
            {
                upArrow.ArrowColor = SystemColors.GrayText;
                downArrow.ArrowColor = SystemColors.GrayText;
            }
            upArrow.Refresh();
            downArrow.Refresh();
            base.OnEnabledChanged(e);
        }
        /// <summary>
        /// Runs on LostFocus of any box. It normalizes and clamps what was typed, rewrites the
        /// boxes and then raises ValueChanged.
        /// </summary>
        private void textBoxChanged(object sender, EventArgs e)
        {
            if (changingTextBoxes)
            {
                return;
            }
            changingTextBoxes = true;
            ChangeTime(0);
            OnValueChanged(sender, e);
            changingTextBoxes = false;
        }

        delegate void NoArgs();

        /// <summary>
        /// Runs on a thread-pool thread. After a 100 ms delay it marshals SelectAll to the UI
        /// thread with Invoke, so the selection happens once focus handling is done. Any exception
        /// from Invoke is ignored.
        /// </summary>
        private void SelectIt(object state)
        {
            Thread.Sleep(100);
            TextBox textBox = state as TextBox;
            try
            {
                textBox.Invoke(new NoArgs(textBox.SelectAll));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raises this control's own GotFocus, so focus on any box shows as focus on the control,
        /// then queues the delayed selection.
        /// </summary>
        private void textBoxHH_GotFocus(object sender, EventArgs e)
        {
            OnGotFocus(e);
            ThreadPool.QueueUserWorkItem(SelectIt, textBoxHH);
        }

        private void textBoxMM_GotFocus(object sender, EventArgs e)
        {
            OnGotFocus(e);
            ThreadPool.QueueUserWorkItem(SelectIt, textBoxMM);
        }

        private void textBoxSS_GotFocus(object sender, EventArgs e)
        {
            OnGotFocus(e);
            ThreadPool.QueueUserWorkItem(SelectIt, textBoxSS);
        }

        /// <summary>
        /// Ends a repeat loop started by a held Up or Down arrow key.
        /// </summary>
        private void textBoxHH_KeyUp(object sender, KeyEventArgs e)
        {
            mouseDown = false;
        }

        private void textBoxMM_KeyUp(object sender, KeyEventArgs e)
        {
            mouseDown = false;
        }

        private void textBoxSS_KeyUp(object sender, KeyEventArgs e)
        {
            mouseDown = false;
        }

      #endregion
    }

    /// <summary>
    /// Summary description for TimeSpanEventArgs.
    /// </summary>
    public class TimeSpanEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the value as it was when the event was raised and exposes it read-only.
        /// </summary>
        private TimeSpan timeSpan;
        public TimeSpanEventArgs(TimeSpan ts)
        {
            timeSpan = ts;
        }

        public TimeSpan TimeSpan
        {
            get
            {
                return timeSpan;
            }
        }
    }
}
