/*
 * Shows a stored race's results in a reusable form: labels for time, goal, distance, pace and
 * altitude gain, an editable comments box, and a combo box listing either lap times or split times
 * depending on the course category. Show fills the form from a Race and hides the previous form.
 * The lap or split list is computed only when the combo box first gets focus, on a background
 * thread that hands results back to the UI thread through Invoke. The finished flag is shared by
 * that thread and the UI: Closing waits on it, saves changed comments, then cancels the close and
 * only hides the form so it can be shown again for another race.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using GeoFramework.Gps;
using GeoFramework;
using System.Threading;
using Microsoft.WindowsCE.Forms;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Summary description for RaceSummaryForm.
	/// </summary>
    public class RaceSummaryForm : Form
    {
        /// <summary>
        /// Placeholder text for the combo box; while it is the only item, the list for the current
        /// race has not been computed yet.
        /// </summary>
        private const string SPLIT = "Splits";

        private MainMenu mainMenu1;
        private Race r;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.Label labelElapsedTimeLabel;
        private System.Windows.Forms.Label labelTime;
        private System.Windows.Forms.Label labelDist;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label labelGoal;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label labelPace;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox textBoxComments;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelAltGain;
        private System.Windows.Forms.Label labelCommentsLabel;
        private System.Windows.Forms.Panel panel1;
        private InputPanel inputPanel1;
        private TextBox textBox1;
        private MenuItem menuItem1;
        private MenuItem menuItem2;
        private MenuItem menuItem3;
        private MenuItem menuItem4;
        /// <summary>
        /// False while Start is computing; it starts true so a form whose list was never loaded can
        /// close without waiting.
        /// </summary>
        private bool finished = true;
        /// <summary>
        /// Matches Control.Focus, which takes no arguments and returns bool, so Focus can be passed
        /// to Invoke.
        /// </summary>
        private delegate bool Noargs();
        private delegate void UpdateLapHandler(List<Lap> laps);
        private delegate void UpdateSplitHandler(Collection<Split> splits);
        /// <summary>
        /// Form shown again when this one closes; when null, no form is shown.
        /// </summary>
        private Form prevForm = null;

        #region ctor
        private object syncLock = new object();
        /// <summary>
        /// Private, so the form cannot be created with new from outside this class.
        /// </summary>
        private RaceSummaryForm()
        {
            Cursor.Current = Cursors.WaitCursor;
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            inputPanel1 = new InputPanel();
            textBoxComments.GotFocus += new EventHandler(textBoxComments_GotFocus);
            textBoxComments.LostFocus += new EventHandler(textBoxComments_LostFocus);

            this.Text = Globals.ProgramName;
            Cursor.Current = Cursors.Default;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.labelName = new System.Windows.Forms.Label();
            this.labelElapsedTimeLabel = new System.Windows.Forms.Label();
            this.labelTime = new System.Windows.Forms.Label();
            this.labelDist = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelGoal = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.labelPace = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.textBoxComments = new System.Windows.Forms.TextBox();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.labelAltGain = new System.Windows.Forms.Label();
            this.labelCommentsLabel = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Race";
            this.menuItem1.Click += new System.EventHandler(this.menuItemRace_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.MenuItems.Add(this.menuItem3);
            this.menuItem2.MenuItems.Add(this.menuItem4);
            this.menuItem2.Text = "Edit";
            // 
            // menuItem3
            // 
            this.menuItem3.Text = "Delete";
            this.menuItem3.Click += new System.EventHandler(this.menuItemDelete_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "Move To Server";
            this.menuItem4.Click += new System.EventHandler(this.menuItemMoveToServer_Click);
            // 
            // labelName
            // 
            this.labelName.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.labelName.Location = new System.Drawing.Point(12, 5);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(211, 20);
            this.labelName.Text = "CourseName";
            // 
            // labelElapsedTimeLabel
            // 
            this.labelElapsedTimeLabel.Location = new System.Drawing.Point(12, 107);
            this.labelElapsedTimeLabel.Name = "labelElapsedTimeLabel";
            this.labelElapsedTimeLabel.Size = new System.Drawing.Size(33, 20);
            this.labelElapsedTimeLabel.Text = "Time";
            // 
            // labelTime
            // 
            this.labelTime.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.labelTime.Location = new System.Drawing.Point(50, 107);
            this.labelTime.Name = "labelTime";
            this.labelTime.Size = new System.Drawing.Size(62, 20);
            this.labelTime.Text = "10:10:10";
            // 
            // labelDist
            // 
            this.labelDist.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.labelDist.Location = new System.Drawing.Point(50, 134);
            this.labelDist.Name = "labelDist";
            this.labelDist.Size = new System.Drawing.Size(62, 20);
            this.labelDist.Text = "124.3 mi";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(12, 134);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(33, 20);
            this.label3.Text = "Dst";
            // 
            // labelGoal
            // 
            this.labelGoal.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.labelGoal.Location = new System.Drawing.Point(144, 107);
            this.labelGoal.Name = "labelGoal";
            this.labelGoal.Size = new System.Drawing.Size(79, 20);
            this.labelGoal.Text = "00:00:00";
            this.labelGoal.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(119, 107);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(33, 20);
            this.label5.Text = "Goal";
            // 
            // labelPace
            // 
            this.labelPace.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.labelPace.Location = new System.Drawing.Point(144, 134);
            this.labelPace.Name = "labelPace";
            this.labelPace.Size = new System.Drawing.Size(79, 20);
            this.labelPace.Text = "17.95 MPH";
            this.labelPace.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(119, 134);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(33, 20);
            this.label7.Text = "Pace";
            // 
            // textBoxComments
            // 
            this.textBoxComments.Location = new System.Drawing.Point(12, 55);
            this.textBoxComments.Multiline = true;
            this.textBoxComments.Name = "textBoxComments";
            this.textBoxComments.Size = new System.Drawing.Size(211, 47);
            this.textBoxComments.TabIndex = 0;
            // 
            // comboBox1
            // 
            this.comboBox1.Items.Add(SPLIT);
            this.comboBox1.Location = new System.Drawing.Point(12, 163);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(100, 22);
            this.comboBox1.TabIndex = 1;
            this.comboBox1.GotFocus += new System.EventHandler(this.comboBox1_GotFocus);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(119, 163);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(28, 20);
            this.label1.Text = "Alt";
            // 
            // labelAltGain
            // 
            this.labelAltGain.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.labelAltGain.Location = new System.Drawing.Point(153, 162);
            this.labelAltGain.Name = "labelAltGain";
            this.labelAltGain.Size = new System.Drawing.Size(70, 20);
            this.labelAltGain.Text = "8812.4 ft";
            this.labelAltGain.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelCommentsLabel
            // 
            this.labelCommentsLabel.Location = new System.Drawing.Point(12, 30);
            this.labelCommentsLabel.Name = "labelCommentsLabel";
            this.labelCommentsLabel.Size = new System.Drawing.Size(211, 20);
            this.labelCommentsLabel.Text = "Comments:";
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.textBox1);
            this.panel1.Controls.Add(this.labelName);
            this.panel1.Controls.Add(this.labelElapsedTimeLabel);
            this.panel1.Controls.Add(this.labelTime);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.labelDist);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.labelGoal);
            this.panel1.Controls.Add(this.label7);
            this.panel1.Controls.Add(this.labelPace);
            this.panel1.Controls.Add(this.textBoxComments);
            this.panel1.Controls.Add(this.comboBox1);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.labelAltGain);
            this.panel1.Controls.Add(this.labelCommentsLabel);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(240, 268);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(213, 32);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(10, 21);
            this.textBox1.TabIndex = 13;
            this.textBox1.TabStop = false;
            this.textBox1.Text = "textBox1";
            this.textBox1.Visible = false;
            // 
            // RaceSummaryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.panel1);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "RaceSummaryForm";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.RaceSummaryForm_Closing);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        private void Start()
        {
            // The lock keeps two Start calls on this form from computing at the same time.
            lock (syncLock)
            {
                finished = false;
                Cursor.Current = Cursors.WaitCursor;
                try
                {

                    // The course category decides whether laps or splits are listed.
                    if (Globals.Laps(r.Course.CourseCategory))
                    {
                        List<Lap> laps = DataLayer.FindLapTimes(r);
                        // Update changes combo box items, so it runs on the UI thread through
                        // Invoke on the start form, and this worker blocks until it returns.
                        Globals.StartForm.Invoke(new UpdateLapHandler(Update), new object[] { laps });
                    }
                    else
                    {
                        // Splits are rebuilt only when none are stored or they were made with a
                        // different split distance than the category now uses; otherwise the
                        // race's stored Splits are shown as they are.
                        if (r.Splits.Count == 0 || r.SplitDistance != Globals.SplitDistance(r.Course.CourseCategoryName)) DataLayer.FindSplitTimes(r, Globals.SplitDistance(r.Course.CourseCategoryName));
                        Globals.StartForm.Invoke(new UpdateSplitHandler(Update), new object[] { r.Splits });
                    }
                    // Refocusing the combo box re-enters comboBox1_GotFocus, but the list no longer
                    // holds only the placeholder, so no second thread starts. A failed calculation
                    // skips this and keeps the placeholder until the user picks the box again.
                    this.Invoke(new Noargs(comboBox1.Focus), null);
                }
                catch (Exception ex) { Logging.LogErrors.Log(ex); }
                // Reached after success or after a logged error, so Closing never waits forever on
                // a failed calculation.
                Cursor.Current = Cursors.Default;
                finished = true;
            }
        }

        #region Update
        private void Update(List<Lap> laps)
        {
            comboBox1.Items.Clear();
            foreach (Lap l in laps)
            {
                comboBox1.Items.Add(
                    "Lap " + l.LapNumber.ToString(CultureInfo.CurrentCulture) +
                    ": " + Utilities.TimeSpanString(l.Time));
            }
            // Selecting the first entry shows it in the closed box; an empty list leaves nothing
            // selected.
            if (comboBox1.Items.Count >= 1) comboBox1.SelectedIndex = 0;
        }

        private void Update(Collection<Split> splits)
        {
            comboBox1.Items.Clear();
            foreach (Split s in splits)
            {
                // Miles are shown as whole numbers, other units with one decimal place.
                string fmt = s.Distance.Units == DistanceUnit.StatuteMiles ? "#0 u" : "#0.0 u";
                comboBox1.Items.Add(s.Distance.ToString(fmt, CultureInfo.InvariantCulture)
                    + " " + Utilities.TimeSpanString(s.TimeSpan, false));
            }
            if (comboBox1.Items.Count >= 1) comboBox1.SelectedIndex = 0;
        }
        #endregion

        #region Event Handlers
        private void inputPanel1_EnabledChanged(object sender, EventArgs e)
        {
            if(inputPanel1.Enabled)
                textBoxComments.Focus();
            // Setting the auto-scrolling panel to the height of the desktop area left visible by
            // the input panel lets the user scroll to controls it would otherwise cover.
            panel1.Height = inputPanel1.VisibleDesktop.Height;
        }

        private void textBoxComments_GotFocus(object sender, EventArgs e)
        {
            // The soft keyboard is raised only when no hardware keyboard is found, and one already
            // showing stays up.
            inputPanel1.Enabled = inputPanel1.Enabled || !Utilities.HardwareKeyboardPresent();
        }
        private void textBoxComments_LostFocus(object sender, EventArgs e)
        {
            inputPanel1.Enabled = false;
        }

        private void RaceSummaryForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // ReInitialize adds this handler on every Show, so removing it here keeps the
            // subscription from being added twice.
            inputPanel1.EnabledChanged -= new EventHandler(inputPanel1_EnabledChanged);
            if (textBoxComments.Text != r.Comments)
            {
                r.Comments = textBoxComments.Text;
                DataLayer.UpdateRace(r);
            }
            Cursor.Current = Cursors.WaitCursor;
            // Pumping messages while waiting lets the worker's Invoke calls run on the UI thread;
            // sleeping alone would leave the worker blocked and finished never set.
            while (!finished)
            {
                Thread.Sleep(100);
                Application.DoEvents();
            }
            Cursor.Current = Cursors.Default;
            // Cancelling keeps the form alive so the next Show can reuse it.
            e.Cancel = true;
            if (prevForm != null) prevForm.Show();
            this.Hide();
        }
        #endregion

        public void Show(Form thePrevForm, Race race)
        {
            prevForm = thePrevForm;
            ReInitialize(race);
            // The previous form is hidden only after this one is showing.
            base.Show();
            if (thePrevForm != null)
                thePrevForm.Hide();
        }

        private void ReInitialize(Race race)
        {
            inputPanel1.EnabledChanged += new EventHandler(inputPanel1_EnabledChanged);
            r = race;
            labelAltGain.Text = race.AltitudeGainString;
            labelPace.Text = race.PaceString;
            labelGoal.Text = race.GoalTimeString;
            labelTime.Text = race.ElapsedTimeString;
            labelName.Text = race.Course.Name;
            labelDist.Text = race.DistanceString;
            textBoxComments.Text = race.Comments;
            textBox1.Focus();
            // Resetting to the single placeholder makes the next focus on the combo box compute
            // laps or splits for the new race.
            comboBox1.Items.Clear();
            comboBox1.Items.Add(SPLIT);
            comboBox1.SelectedIndex = 0;
        }

        #region Menu Items
        private void menuItemRace_Click(object sender, EventArgs e)
        {
            FormManager.Forms.MainForm.StartRace(r);
            // The summary is left only if the race form actually opened; prevForm is not shown on
            // this path.
            if (FormManager.Forms.RaceForm.Visible)
            {
                inputPanel1.EnabledChanged -= new EventHandler(inputPanel1_EnabledChanged);
                // The form is hidden without Closing, so the comments are saved here.
                if (textBoxComments.Text != r.Comments)
                {
                    r.Comments = textBoxComments.Text;
                    DataLayer.UpdateRace(r);
                }
                this.Hide();
            }
        }

        private void menuItemDelete_Click(object sender, EventArgs e)
        {
            FormManager.Forms.MainForm.DeleteRace(r);
            // Close goes through RaceSummaryForm_Closing, which saves changed comments, waits for
            // any calculation, hides this form and shows the previous one.
            Close();
        }

        private void menuItemMoveToServer_Click(object sender, EventArgs e)
        {
            FormManager.Forms.MainForm.MoveRaceToServer(r);
            Close();
        }
        #endregion

        private void comboBox1_GotFocus(object sender, EventArgs e)
        {
            // Only the placeholder item means splits or laps have not been loaded for this race
            // yet.
            // A calculation still running keeps the placeholder, so none starts until it finishes.
            if (finished && comboBox1.Items.Count == 1 && comboBox1.Items[0].ToString() == SPLIT)
            {
                // Focus moves away first so the combo box cannot open on the placeholder while the
                // thread works; finished is cleared before it starts, so Closing waits for it.
                textBox1.Focus();
                finished = false;
                BackgroundThread.Start(new ThreadStart(Start), "Race Summary", ThreadPriority.BelowNormal);
            }
        }

    }
}
