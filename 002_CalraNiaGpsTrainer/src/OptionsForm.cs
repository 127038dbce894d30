/*
 * Tabbed options screen that copies stored settings into its controls and writes the edited values
 * back when the form closes. Show or ShowDialog call ReInitialize, which selects the course and
 * speech entries and then ApplySettings to load values into the controls. Changing a combo box
 * entry first saves the controls under the previous entry's key prefix, then loads the new entry.
 * The mode buttons cycle their own text, and that text is stored as the mode value. Closing runs
 * DoOK to save, persist and reload everything, then either lets a dialog close or hides the form
 * and shows again the form it replaced.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using GeoFramework;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// The constructor is private, so instances can only be created by code inside this class. One
	/// instance can be shown many times, because a non-dialog close hides it rather than closing
	/// it.
	/// </summary>
	public class OptionsForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Index of the course entry whose values the Course tab controls currently hold. The value
		/// -1 means no entry yet, so the first selection change saves nothing.
		/// </summary>
		int lastCourseCategoryIndex = -1;
		/// <summary>
		/// Index of the speech profile whose values the Speech tab controls currently hold. It uses
		/// the same -1 rule as lastCourseCategoryIndex.
		/// </summary>
		int lastVoiceProfileIndex = -1;
		/// <summary>
		/// Set by DoOK when the cal constant text fails to parse. OptionsForm_Closing reads it to
		/// cancel the close, then clears it.
		/// </summary>
		bool exception=false;
        /// <summary>
        /// Form hidden by Show. OptionsForm_Closing shows it again when a non-dialog session ends.
        /// </summary>
        Form prevForm=null;
        /// <summary>
        /// True from ShowDialog until the next successful close. OptionsForm_Closing uses it to
        /// choose between a real close and hiding the form.
        /// </summary>
        bool showingDialog = false;

        /// <summary>
        /// The flag must be set before base.ShowDialog, because that call blocks until the Closing
        /// handler has run and read the flag.
        /// </summary>
        public void ShowDialog(CourseCategory cc, string sp)
        {
            showingDialog = true;
            ReInitialize(cc, sp);
            base.ShowDialog();
        }

        /// <summary>
        /// This form is shown first and the previous form is hidden after it. OptionsForm_Closing
        /// later reverses this by showing prevForm and hiding this form.
        /// </summary>
        public void Show(Form thePrevForm, CourseCategory cc, string sp)
        {
            prevForm = thePrevForm;
            ReInitialize(cc, sp);
            base.Show();
            if (thePrevForm != null)
                thePrevForm.Hide();
        }

        /// <summary>
        /// Debug-only controls stay hidden unless Globals.Debug is true, but their values are still
        /// loaded and saved. Each call adds one EnabledChanged subscription; the matching removal
        /// in OptionsForm_Closing runs only when a close is not cancelled.
        /// </summary>
        private void ReInitialize(CourseCategory cc, string sp)
        {
            SetDropDowns(cc, sp);
            checkBoxSimulate.Visible = Globals.Debug;
            labelCalConstant.Visible = Globals.Debug;
            textBoxCalConstant.Visible = Globals.Debug;
            checkBoxLogging.Visible = Globals.Debug;
            checkBoxMute.Visible = Globals.Debug;
            ApplySettings();
            // Removing with a new delegate works because delegates compare equal by target and
            // method.
            inputPanel1.EnabledChanged += new EventHandler(inputPanel1_EnabledChanged);
        }

        /// <summary>
        /// Builds the designer controls, adds the six speech distance editors in code, and fills
        /// both combo boxes. It runs under a wait cursor because loading the categories and
        /// building the controls can take time.
        /// </summary>
        private OptionsForm()
        {
            Cursor.Current = Cursors.WaitCursor;
            InitializeComponent();
            // Split distances are limited to at least 50 m. The waypoint editors below allow as
            // little as 10 m.
            distanceEditControlSplits.MinimumDistance = Distance.FromMeters(50);
            Text = Globals.ProgramName;
            this.SuspendLayout();
            // The x and y values match the time editors of the Speech tab rows (Alt Gain at y 35
            // through Time at y 165). Each row's distance editor therefore sits where its time
            // editor is, and Set or ToggleState shows only one of them.
            distEditAltGain     = AddDistanceEditControl(130, 35);
            distEditAvgPace     = AddDistanceEditControl(130, 61);
            distEditCheckpoint  = AddDistanceEditControl(130, 87);
            distEditDistance    = AddDistanceEditControl(130, 113);
            distEditPace        = AddDistanceEditControl(130, 139);
            distEditTime        = AddDistanceEditControl(130, 165);
            distanceEditControlFeedZone.MinimumDistance = Distance.FromMeters(10);
            distanceEditControlFeedZoneFor.MinimumDistance = Distance.FromMeters(10);
            distanceEditControlFinish.MinimumDistance = Distance.FromMeters(10);
            distanceEditControlFinishFor.MinimumDistance = Distance.FromMeters(10);
            distanceEditControlInterval.MinimumDistance = Distance.FromMeters(10);
            distanceEditControlIntervalFor.MinimumDistance = Distance.FromMeters(10);
            distanceEditControlStart.MinimumDistance = Distance.FromMeters(10);
            distanceEditControlStartFor.MinimumDistance = Distance.FromMeters(10);
            distanceEditControlSummit.MinimumDistance = Distance.FromMeters(10);
            distanceEditControlSummitFor.MinimumDistance = Distance.FromMeters(10);
            distanceEditControlTurnAround.MinimumDistance = Distance.FromMeters(10);
            distanceEditControlTurnAroundFor.MinimumDistance = Distance.FromMeters(10);
            distanceEditControlTurns.MinimumDistance = Distance.FromMeters(10);
            distanceEditControlTurnsFor.MinimumDistance = Distance.FromMeters(10);
            this.ResumeLayout();
            AddSpeechCategories();
            AddCourseCategories();
            // InitializeComponent does not create the input panel. ReInitialize subscribes to its
            // EnabledChanged event, so the panel must exist before Show or ShowDialog is called.
            inputPanel1 = new InputPanel();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Items are the CourseCategory objects themselves, and the combo box shows their Name
        /// through DisplayMember. SetCourseGlobals and ApplyCourseSettings cast the items back to
        /// CourseCategory.
        /// </summary>
        private void AddCourseCategories()
        {
            foreach (CourseCategory cc in RootClass.Root.CourseCategories.SortedByValues())
            {
                comboBoxCourseCategories.Items.Add(cc);
            }
        }

        /// <summary>
        /// Adds every category name once as a plain profile and then again with the "Race " prefix.
        /// With 3 categories, indices 0 to 2 are plain and 3 to 5 are race profiles.
        /// ApplyVoiceSettings relies on this order to spot race profiles.
        /// </summary>
        private void AddSpeechCategories()
        {
            foreach (CourseCategory cc in RootClass.Root.CourseCategories.SortedByValues())
            {
                comboBoxSpeechProfiles.Items.Add(cc.Name);
            }
            foreach (CourseCategory cc in RootClass.Root.CourseCategories.SortedByValues())
            {
                comboBoxSpeechProfiles.Items.Add("Race " + cc.Name);
            }
        }

        /// <summary>
        /// Assigning SelectedItem raises SelectedIndexChanged when the index changes, and that
        /// handler saves the controls under the old index before loading the new one. The new index
        /// is then recorded so the next change saves under this entry.
        /// </summary>
        public void SetDropDowns(CourseCategory courseCategory, string speechProfile)
        {
            if (courseCategory == null)
                comboBoxCourseCategories.SelectedItem = RootClass.Root.CourseCategories.Find(Globals.DefaultSport);
            else
                comboBoxCourseCategories.SelectedItem = courseCategory;
            lastCourseCategoryIndex = comboBoxCourseCategories.SelectedIndex;
            // With no profile given, the default sport text is used. That selects the plain
            // profile whose name equals it.
            if (speechProfile == null)
                comboBoxSpeechProfiles.SelectedItem = Globals.DefaultSport;
            else
                comboBoxSpeechProfiles.SelectedItem = speechProfile;
            lastVoiceProfileIndex = comboBoxSpeechProfiles.SelectedIndex;
        }

        /// <summary>
        /// Each editor starts hidden; Set later reveals it when its row's mode is "Dist". Gaining
        /// focus may raise the soft keyboard. Setting Parent places the editor on the Speech tab.
        /// </summary>
        private DistanceEditControl AddDistanceEditControl(int x, int y)
        {
            DistanceEditControl dec = new DistanceEditControl();
            dec.MinimumDistance = Distance.FromMeters(50);
            dec.GotFocus += new EventHandler(tb_GotFocus);
            dec.Visible = false;
            dec.Size = new Size(92, 21);
            dec.Location = new Point(x, y);
            dec.Parent = SpeechTab;
            return dec;
        }

        /// <summary>
        /// A missing distance setting defaults to 1 km in metric regions and 1 statute mile
        /// elsewhere.
        /// </summary>
        private static Distance DefaultDistance()
        {
            if (RegionInfo.CurrentRegion.IsMetric)
                return new Distance(1, DistanceUnit.Kilometers);
            else
                return new Distance(1, DistanceUnit.StatuteMiles);
        }

        /// <summary>
        /// Turns the soft keyboard on only when no hardware keyboard is found. It never turns it
        /// off, because a panel already enabled stays enabled.
        /// </summary>
        private void tb_GotFocus(object sender, EventArgs e)
        {
            inputPanel1.Enabled = inputPanel1.Enabled || !Utilities.HardwareKeyboardPresent();
        }

        /// <summary>
        /// Shrinks the form to the desktop height left visible by the input panel. It then scrolls
        /// the tab control so the focused editor is not covered.
        /// </summary>
        private void inputPanel1_EnabledChanged(object sender, EventArgs e)
        {
            Height = inputPanel1.VisibleDesktop.Height;
            Utilities.ScrollToFocused(tabControl1);
        }

        /// <summary>
        /// Saves all tabs and reloads them. The check box values reach Globals before the parse, so
        /// they take effect even when the parse fails. A parse failure returns before any Settings
        /// write or WriteSettings call.
        /// </summary>
        private void DoOK()
        {
            Cursor.Current = Cursors.WaitCursor;
            Globals.IsSimulating    = checkBoxSimulate.Checked;
            Globals.Verbose         = checkBoxVerbose.Checked;
            Globals.HighResolution  = checkBoxHiRes.Checked;
            Globals.Logging         = checkBoxLogging.Checked;
            Globals.Mute            = checkBoxMute.Checked;
            try { 
                // Parsed with the current culture, the same culture ApplySettings uses to display
                // it, so the shown text reads back the same. For example, "1,5" under a
                // comma-decimal culture gives 1.5.
                Globals.CalConstant = Double.Parse(textBoxCalConstant.Text, CultureInfo.CurrentCulture);
            }
            catch (System.Exception)
            {
                // Shows "??" in the box, resets the constant to 0 and focuses the box. The
                // exception flag then makes OptionsForm_Closing keep the form open.
                textBoxCalConstant.Text     = "??";
                Globals.CalConstant         = 0;
                MessageBox.Show("Illegal number entered");
                textBoxCalConstant.Focus();
                TextToSpeech.Beep();
                exception=true;
                Cursor.Current = Cursors.Default;
                return;
            }
            // The change handlers only save an entry when the user switches away from it. These
            // two calls save the entries still shown.
            SetCourseGlobals(comboBoxCourseCategories.SelectedIndex);
            SetSpeechValues(comboBoxSpeechProfiles.SelectedIndex);
            SetWaypointValues();
            // WriteSettings persists the values. ApplySettings then rereads them through
            // ReadSettings and refreshes the controls, and only after that are waypoints
            // regenerated from the new values.
            RunState.WriteSettings();
            ApplySettings();
            Globals.CurrentRunState.RegenerateWaypoints();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// The Turns row writes identical values to both the TurnRight and TurnLeft keys, and
        /// ApplyWaypointSettings reads back only the TurnRight ones. Distances are stored with the
        /// invariant culture. Modes are stored as the button text: "Off", "Every" or "For".
        /// </summary>
        private void SetWaypointValues()
        {
            Globals.Settings.SetValue("TurnRightEvery",   distanceEditControlTurns.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("TurnRightFor",     distanceEditControlTurnsFor.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("TurnLeftEvery",    distanceEditControlTurns.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("TurnLeftFor",      distanceEditControlTurnsFor.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("TurnRightMode",  buttonTurns.Text);
            Globals.Settings.SetValue("TurnLeftMode",   buttonTurns.Text);
            Globals.Settings.SetValue("TurnAroundEvery", distanceEditControlTurnAround.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("TurnAroundFor", distanceEditControlTurnAroundFor.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("TurnAroundMode", buttonTurnAround.Text);
            Globals.Settings.SetValue("StartEvery", distanceEditControlStart.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("StartFor", distanceEditControlStartFor.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("StartMode", buttonStart.Text);
            Globals.Settings.SetValue("SummitEvery", distanceEditControlSummit.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("SummitFor", distanceEditControlSummitFor.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("SummitMode", buttonSummit.Text);
            Globals.Settings.SetValue("FeedZoneEvery", distanceEditControlFeedZone.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("FeedZoneFor", distanceEditControlFeedZoneFor.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("FeedZoneMode", buttonFeedZone.Text);
            Globals.Settings.SetValue("FinishEvery", distanceEditControlFinish.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("FinishFor", distanceEditControlFinishFor.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("FinishMode", buttonFinish.Text);
            Globals.Settings.SetValue("StartIntervalEvery", distanceEditControlInterval.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("StartIntervalFor", distanceEditControlIntervalFor.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("StartIntervalMode", buttonInterval.Text);
            // The finish-interval distances are always stored as 0 m, while its mode copies the
            // Interval button.
            Globals.Settings.SetValue("FinishIntervalEvery", Distance.FromMeters(0).ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("FinishIntervalFor", Distance.FromMeters(0).ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue("FinishIntervalMode", buttonInterval.Text);
        }

        /// <summary>
        /// Keys are the category name plus a suffix; a category named "Run" gives "RunSpeed",
        /// "RunUnits", "RunSplits" and "RunLaps". An index of -1 means no selection, and nothing is
        /// written.
        /// </summary>
        private void SetCourseGlobals(int index)
        {
            if (index < 0) return;
            CourseCategory p = (CourseCategory)comboBoxCourseCategories.Items[index];
            Globals.Settings.SetValue(p.Name + "Speed",   radioButtonSpeed.Checked);
            // Only the English radio button decides the stored value. Anything not English is
            // saved as "Metric".
            Globals.Settings.SetValue(p.Name + "Units",   radioButtonEnglish.Checked ? "English" : "Metric");
            Globals.Settings.SetValue(p.Name + "Splits",  distanceEditControlSplits.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue(p.Name + "Laps",  radioButtonLaps.Checked);
        }

        /// <summary>
        /// Keys are the profile text plus a suffix, so "Race Run" and "PaceMode" give "Race
        /// RunPaceMode". Periods use TimeSpan.ToString's fixed format, for example 00:05:00. A
        /// hidden editor's value is still saved.
        /// </summary>
        private void SetSpeechValues(int index)
        {
            if (index < 0) return;
            String p = comboBoxSpeechProfiles.Items[index].ToString();
            Globals.Settings.SetValue(p + "AltGainMode",       buttonAltGain.Text);
            Globals.Settings.SetValue(p + "AltGainPeriod",     timeSpanEditAltGain.Time.ToString());
            Globals.Settings.SetValue(p + "AltGainDistance",   distEditAltGain.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue(p + "AvgPaceMode",       buttonAvgPace.Text);
            Globals.Settings.SetValue(p + "AvgPacePeriod",     timeSpanEditAvgPace.Time.ToString());
            Globals.Settings.SetValue(p + "AvgPaceDistance",   distEditAvgPace.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue(p + "CheckPointMode",    buttonCheckpoint.Text);
            Globals.Settings.SetValue(p + "CheckPointPeriod",  timeSpanEditCheckpoint.Time.ToString());
            Globals.Settings.SetValue(p + "CheckPointDistance",distEditCheckpoint.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue(p + "DistanceMode",      buttonDistance.Text);
            Globals.Settings.SetValue(p + "DistancePeriod",    timeSpanEditDistance.Time.ToString());
            Globals.Settings.SetValue(p + "DistanceDistance",  distEditDistance.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue(p + "PaceMode",          buttonPace.Text);
            Globals.Settings.SetValue(p + "PacePeriod",        timeSpanEditPace.Time.ToString());
            Globals.Settings.SetValue(p + "PaceDistance",      distEditPace.Value.ToString(null, CultureInfo.InvariantCulture));
            Globals.Settings.SetValue(p + "TimeMode",          buttonTime.Text);
            Globals.Settings.SetValue(p + "TimePeriod",        timeSpanEditTime.Time.ToString());
            Globals.Settings.SetValue(p + "TimeDistance",      distEditTime.Value.ToString(null, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// ReadSettings runs first so Globals hold the stored values before the controls are
        /// filled. Trackers are reset last, after the course, speech and waypoint controls are
        /// loaded.
        /// </summary>
        public void ApplySettings()
        {
            Globals.CurrentRunState.ReadSettings();
            // apply misc settings
            textBoxCalConstant.Text = Globals.CalConstant.ToString(CultureInfo.CurrentCulture);
            checkBoxVerbose.Checked         = Globals.Verbose;
            checkBoxHiRes.Checked           = Globals.HighResolution;
            checkBoxSimulate.Checked        = Globals.IsSimulating;
            checkBoxLogging.Checked         = Globals.Logging;
            checkBoxMute.Checked            = Globals.Mute;
            ApplyVoiceSettings();
            ApplyCourseSettings();
            ApplyWaypointSettings();
            Globals.CurrentRunState.ResetTrackers(DateTime.MinValue);
        }

        /// <summary>
        /// Each waypoint row has its own defaults. Start uses every 0.1 mile and for 2.0 miles;
        /// Turnaround and Finish use every 100 m and for 500 m. A missing or unknown mode ends up
        /// as "Off" through Set.
        /// </summary>
        private void ApplyWaypointSettings()
        {
            Distance dEvery = Globals.Settings.GetDistance("TurnRightEvery", Distance.FromMeters(50));
            Distance dFor = Globals.Settings.GetDistance("TurnRightFor", Distance.FromMeters(50));
            string mode =  Globals.Settings.GetString("TurnRightMode");
            Set(buttonTurns, distanceEditControlTurns, distanceEditControlTurnsFor, dEvery,
                dFor, mode);
            dEvery = Globals.Settings.GetDistance("TurnAroundEvery", Distance.FromMeters(100) );
            dFor = Globals.Settings.GetDistance("TurnAroundFor", Distance.FromMeters(500) );
            mode =  Globals.Settings.GetString("TurnAroundMode");
            Set(buttonTurnAround, distanceEditControlTurnAround, distanceEditControlTurnAroundFor, dEvery,
                dFor, mode);
            dEvery = Globals.Settings.GetDistance("StartEvery", Distance.FromStatuteMiles(.1));
            dFor = Globals.Settings.GetDistance("StartFor", Distance.FromStatuteMiles(2.0));
            mode =  Globals.Settings.GetString("StartMode");
            Set(buttonStart, distanceEditControlStart, distanceEditControlStartFor, dEvery,
                dFor, mode);
            dEvery = Globals.Settings.GetDistance("SummitEvery", Distance.FromStatuteMiles(.1));
            dFor = Globals.Settings.GetDistance("SummitFor", Distance.FromStatuteMiles(0.5));
            mode =  Globals.Settings.GetString("SummitMode");
            Set(buttonSummit, distanceEditControlSummit, distanceEditControlSummitFor, dEvery,
                dFor, mode);
            dEvery = Globals.Settings.GetDistance("FeedZoneEvery", Distance.FromStatuteMiles(.1));
            dFor = Globals.Settings.GetDistance("FeedZoneFor", Distance.FromStatuteMiles(0.5));
            mode =  Globals.Settings.GetString("FeedZoneMode");
            Set(buttonFeedZone, distanceEditControlFeedZone, distanceEditControlFeedZoneFor, dEvery,
                dFor, mode);
            dEvery = Globals.Settings.GetDistance("FinishEvery", Distance.FromMeters(100) );
            dFor = Globals.Settings.GetDistance("FinishFor", Distance.FromMeters(500) );
            mode =  Globals.Settings.GetString("FinishMode");
            Set(buttonFinish, distanceEditControlFinish, distanceEditControlFinishFor, dEvery,
                dFor, mode);
            dEvery = Globals.Settings.GetDistance("StartIntervalEvery", Distance.FromMeters(100));
            dFor = Globals.Settings.GetDistance("StartIntervalFor", Distance.FromMeters(500));
            mode =  Globals.Settings.GetString("StartIntervalMode");
            Set(buttonInterval, distanceEditControlInterval, distanceEditControlIntervalFor, dEvery,
                dFor, mode);
        }

        /// <summary>
        /// With no course entry selected, the Course tab controls are left as they are.
        /// </summary>
        private void ApplyCourseSettings()
        {
            // apply course settings
            CourseCategory p = (CourseCategory)comboBoxCourseCategories.SelectedItem;
            if (p == null)
                return;
            bool speed = Globals.Settings.GetBool(p.Name + "Speed");
            bool laps = Globals.Settings.GetBool(p.Name + "Laps");
            // A missing units value follows the region, giving "Metric" where the region is
            // metric. Any stored text other than "English" checks Metric.
            string units = Globals.Settings.GetString(p.Name + "Units",
                RegionInfo.CurrentRegion.IsMetric ? "Metric" : "English");
            // Both buttons of each pair are set explicitly, so the result does not depend on the
            // radio buttons' own grouping.
            radioButtonEnglish.Checked = units == "English";
            radioButtonMetric.Checked = units != "English";
            radioButtonSpeed.Checked = speed;
            radioButtonPace.Checked = !speed;
            radioButtonLaps.Checked = laps;
            radioButtonSplits.Checked = !laps;
            distanceEditControlSplits.Value = Globals.Settings.GetDistance(p.Name + "Splits", DefaultDistance());
        }

        /// <summary>
        /// Alt gain defaults to a 5 minute period and the other rows to 1 minute. Distances default
        /// to DefaultDistance.
        /// </summary>
        private void ApplyVoiceSettings()
        {
            if (comboBoxSpeechProfiles.SelectedItem == null)
                return;
            String m = comboBoxSpeechProfiles.SelectedItem.ToString();
            string         mode    = Globals.Settings.GetString(m + "AltGainMode");
            TimeSpan       ts      = Globals.Settings.GetTimeSpan(m + "AltGainPeriod", new TimeSpan(0,5,0));
            Distance       dist    = Globals.Settings.GetDistance(m + "AltGainDistance", DefaultDistance());
            Set(buttonAltGain, distEditAltGain, timeSpanEditAltGain, mode, ts, dist);
            mode    = Globals.Settings.GetString(m + "AvgPaceMode");
            ts      = Globals.Settings.GetTimeSpan(m + "AvgPacePeriod", new TimeSpan(0,1,0));
            dist    = Globals.Settings.GetDistance(m + "AvgPaceDistance", DefaultDistance());
            Set(buttonAvgPace, distEditAvgPace, timeSpanEditAvgPace, mode, ts, dist);
            mode    = Globals.Settings.GetString(m + "CheckPointMode");
            ts      = Globals.Settings.GetTimeSpan(m + "CheckPointPeriod", new TimeSpan(0,1,0));
            dist    = Globals.Settings.GetDistance(m + "CheckPointDistance", DefaultDistance());
            // Race profiles sit at indices from the category count upward. With 4 categories,
            // index 5 is a race profile and 5 >= 4 enables the checkpoint row. Plain profiles
            // force the row to "Off" and disable it, so SetSpeechValues later stores "Off" for
            // them.
            if (comboBoxSpeechProfiles.SelectedIndex >= RootClass.Root.CourseCategories.Count)
            {
                Set(buttonCheckpoint, distEditCheckpoint, timeSpanEditCheckpoint, mode, ts, dist);
                buttonCheckpoint.Enabled = true;
                labelCheckpoint.Enabled = true;
                labelCheckpoint.Text = "Checkpoint";
            }
            else
            {
                Set(buttonCheckpoint, distEditCheckpoint, timeSpanEditCheckpoint, "Off", ts, dist);
                buttonCheckpoint.Enabled = false;
                labelCheckpoint.Enabled = false;
            }
            mode    = Globals.Settings.GetString(m + "DistanceMode");
            ts      = Globals.Settings.GetTimeSpan(m + "DistancePeriod", new TimeSpan(0,1,0));
            dist    = Globals.Settings.GetDistance(m + "DistanceDistance", DefaultDistance());
            Set(buttonDistance, distEditDistance, timeSpanEditDistance, mode, ts, dist);
            mode    = Globals.Settings.GetString(m + "PaceMode");
            ts      = Globals.Settings.GetTimeSpan(m + "PacePeriod", new TimeSpan(0,1,0));
            dist    = Globals.Settings.GetDistance(m + "PaceDistance", DefaultDistance());
            Set(buttonPace, distEditPace, timeSpanEditPace, mode, ts, dist);
            mode    = Globals.Settings.GetString(m + "TimeMode");
            ts      = Globals.Settings.GetTimeSpan(m + "TimePeriod", new TimeSpan(0,1,0));
            dist    = Globals.Settings.GetDistance(m + "TimeDistance", DefaultDistance());
            Set(buttonTime, distEditTime, timeSpanEditTime, mode, ts, dist);
        }

        /// <summary>
        /// Writes the three alt-gain keys, prefixed with the selected course entry's ToString text
        /// rather than a speech profile name.
        /// </summary>
        private void SetMiscValues()
        {
            if (comboBoxCourseCategories.SelectedItem == null)
                return;
            String m = comboBoxCourseCategories.SelectedItem.ToString();
            Globals.Settings.SetValue(m + "AltGainMode",        buttonAltGain.Text);
            Globals.Settings.SetValue(m + "AltGainPeriod",      timeSpanEditAltGain.Time.ToString());
            Globals.Settings.SetValue(m + "AltGainDistance",    distEditAltGain.Value.ToString(null, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Saves under the previous index before recording the new one and loading it. Reversing
        /// these steps would write the old entry's values under the new entry.
        /// </summary>
        private void comboBoxCourseCategories_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lastCourseCategoryIndex > -1)
                SetCourseGlobals(lastCourseCategoryIndex);
            lastCourseCategoryIndex = comboBoxCourseCategories.SelectedIndex;
            ApplyCourseSettings();
        }

        /// <summary>
        /// Follows the same save-then-load order as the course handler, for speech profiles.
        /// </summary>
        private void comboBoxSpeechProfiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lastVoiceProfileIndex > -1)
                SetSpeechValues(lastVoiceProfileIndex);
            lastVoiceProfileIndex = comboBoxSpeechProfiles.SelectedIndex;
            ApplyVoiceSettings();
        }

        /// <summary>
        /// Cycles Off, then Time (time editor shown), then Dist (distance editor shown, time
        /// hidden), then back to Off. Any text other than "Off" or "Time" moves to Off. Editor
        /// values are not touched, only visibility and the button text.
        /// </summary>
        static void ToggleState(Button b, DistanceEditControl dec, TimeSpanEditControl tsec)
        {
            if (b.Text == "Off")
            {
                tsec.Visible = true;
                b.Text = "Time";
            }
            else if (b.Text == "Time")
            {
                b.Text = "Dist";
                dec.Visible = true;
                tsec.Visible = false;
            }
            else
            {
                dec.Visible = false;
                b.Text = "Off";
            }
        }

        /// <summary>
        /// Cycles Off, then Every (Every editor shown), then For (For editor shown, Every hidden),
        /// then back to Off.
        /// </summary>
        static void ToggleState(Button b, DistanceEditControl decEvery, DistanceEditControl decFor)
        {
            if (b.Text == "Off")
            {
                decEvery.Visible = true;
                b.Text = "Every";
            }
            else if (b.Text == "Every")
            {
                b.Text = "For";
                decFor.Visible = true;
                decEvery.Visible = false;
            }
            else
            {
                decFor.Visible = false;
                b.Text = "Off";
            }
        }

        /// <summary>
        /// Each Speech tab mode button cycles its own row's editors through ToggleState.
        /// </summary>
        private void buttonAltGain_Click(object sender, EventArgs e)
        {
            ToggleState(buttonAltGain, distEditAltGain, timeSpanEditAltGain);
        }

        private void buttonAvgPace_Click(object sender, EventArgs e)
        {
            ToggleState(buttonAvgPace, distEditAvgPace, timeSpanEditAvgPace);
        }

        private void buttonCheckpoint_Click(object sender, EventArgs e)
        {
            ToggleState(buttonCheckpoint, distEditCheckpoint, timeSpanEditCheckpoint);
        }

        private void buttonDistance_Click(object sender, EventArgs e)
        {
            ToggleState(buttonDistance, distEditDistance, timeSpanEditDistance);
        }

        private void buttonPace_Click(object sender, EventArgs e)
        {
            ToggleState(buttonPace, distEditPace, timeSpanEditPace);
        }

        /// <summary>
        /// Both distances are always assigned, whatever the mode. Hidden editors therefore keep
        /// their stored values, and SetWaypointValues writes them back unchanged. Any mode other
        /// than "Every" or "For" behaves like "Off".
        /// </summary>
        static void Set(Button b, DistanceEditControl decEvery, DistanceEditControl decFor,
            Distance dEvery, Distance dFor, String mode)
        {
            if (mode == "Off")
            {
                decEvery.Visible = false;
                decFor.Visible = false;
                b.Text = "Off";
                decEvery.Value = dEvery;
                decFor.Value = dFor;
            }
            else if (mode == "Every")
            {
                decFor.Visible = false;
                decEvery.Visible = true;
                b.Text = "Every";
                decEvery.Value = dEvery;
                decFor.Value = dFor;
            }
            else if (mode == "For")
            {
                decFor.Visible = true;
                decEvery.Visible = false;
                b.Text = "For";
                decEvery.Value = dEvery;
                decFor.Value = dFor;
            }
            else
            {
                decFor.Visible = false;
                decEvery.Visible = false;
                b.Text = "Off";
                decEvery.Value = dEvery;
                decFor.Value = dFor;
            }
        }

        /// <summary>
        /// Both the distance and the period are always assigned so hidden editors keep their stored
        /// values. Any mode other than "Time" or "Dist" shows "Off" with both editors hidden.
        /// </summary>
        static void Set(Button b, DistanceEditControl dec, TimeSpanEditControl ec, String mode, TimeSpan ts, Distance d)
        {
            if (mode == "Off")
            {
                dec.Visible = false;
                ec.Visible = false;
                b.Text = "Off";
                dec.Value = d;
                ec.Time = ts;
            }
            else if (mode == "Time")
            {
                dec.Visible = false;
                ec.Visible = true;
                b.Text = "Time";
                dec.Value = d;
                ec.Time = ts;
           }
            else if (mode == "Dist")
            {
                dec.Visible = true;
                ec.Visible = false;
                b.Text = "Dist";
                dec.Value = d;
                ec.Time = ts;
            }
            else
            {
                dec.Visible = false;
                ec.Visible = false;
                b.Text = "Off";
                dec.Value = d;
                ec.Time = ts;
            }
        }

        private void buttonTime_Click(object sender, EventArgs e)
        {
            ToggleState(buttonTime, distEditTime, timeSpanEditTime);
        }

        /// <summary>
        /// The split distance is only disabled, not cleared. SetCourseGlobals still saves its
        /// value.
        /// </summary>
        private void radioButtonLaps_CheckedChanged(object sender, EventArgs e)
        {
            distanceEditControlSplits.Enabled = !radioButtonLaps.Checked;
        }

        /// <summary>
        /// Each Waypoints tab button cycles its row's Every and For editors through ToggleState.
        /// </summary>
        private void buttonTurns_Click(object sender, EventArgs e)
        {
            ToggleState(buttonTurns, distanceEditControlTurns, distanceEditControlTurnsFor);
        }

        private void buttonTurnAround_Click(object sender, EventArgs e)
        {
            ToggleState(buttonTurnAround, distanceEditControlTurnAround, distanceEditControlTurnAroundFor);
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            ToggleState(buttonStart, distanceEditControlStart, distanceEditControlStartFor);
        }

        private void buttonSummit_Click(object sender, EventArgs e)
        {
            ToggleState(buttonSummit, distanceEditControlSummit, distanceEditControlSummitFor);
        }

        private void buttonFeedZone_Click(object sender, EventArgs e)
        {
            ToggleState(buttonFeedZone, distanceEditControlFeedZone, distanceEditControlFeedZoneFor);
        }

        private void buttonFinish_Click(object sender, EventArgs e)
        {
            ToggleState(buttonFinish, distanceEditControlFinish, distanceEditControlFinishFor);
        }

        private void buttonInterval_Click(object sender, EventArgs e)
        {
            ToggleState(buttonInterval, distanceEditControlInterval, distanceEditControlIntervalFor);
        }

        /// <summary>
        /// DoOK runs on every close attempt, for both the dialog and non-dialog cases. A parse
        /// failure cancels the close and clears the flag so the next attempt tries again.
        /// </summary>
        private void OptionsForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DoOK();
            if (exception)
            {
                exception = false;
                e.Cancel = true;
            }
            else
            {
                // Undoes the subscription added by ReInitialize, so the next Show does not add a
                // second handler.
                inputPanel1.EnabledChanged -= new EventHandler(inputPanel1_EnabledChanged);
                if (showingDialog)
                {
                    showingDialog = false;
                }
                else
                {
                    // In non-dialog use the close is cancelled and the form is only hidden, so the
                    // same instance and its controls remain for the next Show.
                    if (prevForm != null)
                        prevForm.Show();
                    e.Cancel = true;
                    this.Hide();
                }
            }
        }

		#region Visual Designer Stuff

        /// <summary>
        /// Created in the constructor, not in InitializeComponent.
        /// </summary>
        private InputPanel inputPanel1;
        private MainMenu mainMenu1;
        /// <summary>
        /// These six editors are created by AddDistanceEditControl, not by the designer code.
        /// </summary>
        private DistanceEditControl distEditAltGain;
        private DistanceEditControl distEditAvgPace;
        private DistanceEditControl distEditCheckpoint;
        private DistanceEditControl distEditDistance;
        private DistanceEditControl distEditPace;
        private DistanceEditControl distEditTime;
        private Label labelCalConstant;
        private TextBox textBoxCalConstant;
        private CheckBox checkBoxLogging;
        private CheckBox checkBoxSimulate;
        private RadioButton radioButtonMetric;
        private RadioButton radioButtonEnglish;
        private RadioButton radioButtonSpeed;
        private RadioButton radioButtonPace;
        private Panel panel1;
        private Panel panel2;
        private TabControl tabControl1;
        private TabPage MiscTab;
        private TabPage CourseTab;
        private ComboBox comboBoxCourseCategories;
        private Label labelSplitDist;
        private TabPage SpeechTab;
        private ComboBox comboBoxSpeechProfiles;
        private Button buttonTime;
        private TimeSpanEditControl timeSpanEditTime;
        private Button buttonPace;
        private TimeSpanEditControl timeSpanEditPace;
        private Button buttonDistance;
        private TimeSpanEditControl timeSpanEditDistance;
        private Button buttonCheckpoint;
        private TimeSpanEditControl timeSpanEditCheckpoint;
        private Button buttonAvgPace;
        private TimeSpanEditControl timeSpanEditAvgPace;
        private Label labelTime;
        private Label labelPace;
        private Label labelDistance;
        private Label labelCheckpoint;
        private Label labelAvgPace;
        private Label labelAltGain;
        private Button buttonAltGain;
        private TimeSpanEditControl timeSpanEditAltGain;
        private CheckBox checkBoxVerbose;
        private CheckBox checkBoxHiRes;
        private Panel panel4;
        private RadioButton radioButtonSplits;
        private RadioButton radioButtonLaps;
        private DistanceEditControl distanceEditControlSplits;
        private TabPage WaypointTab;
        private DistanceEditControl distanceEditControlTurns;
        private Label labelTurns;
        private Button buttonTurns;
        private DistanceEditControl distanceEditControlStart;
        private Label labelStart;
        private Button buttonStart;
        private DistanceEditControl distanceEditControlTurnAround;
        private Label labelTurnaround;
        private Button buttonTurnAround;
        private DistanceEditControl distanceEditControlFinish;
        private Label labelFinish;
        private Button buttonFinish;
        private DistanceEditControl distanceEditControlFeedZone;
        private Label labelFeedZone;
        private Button buttonFeedZone;
        private DistanceEditControl distanceEditControlSummit;
        private Label labelSummit;
        private Button buttonSummit;
        private DistanceEditControl distanceEditControlFinishFor;
        private DistanceEditControl distanceEditControlFeedZoneFor;
        private DistanceEditControl distanceEditControlSummitFor;
        private DistanceEditControl distanceEditControlStartFor;
        private DistanceEditControl distanceEditControlTurnAroundFor;
        private DistanceEditControl distanceEditControlTurnsFor;
        private CheckBox checkBoxMute;
        private DistanceEditControl distanceEditControlIntervalFor;
        private Label labelInterval;
        private Button buttonInterval;
        private DistanceEditControl distanceEditControlInterval;

        /// <summary>
        /// Lays out four tabs: Speech, Waypoints, Course and Misc. Every time editor on the Speech
        /// tab allows 10 seconds up to 4.03:59:59, which is 99 hours 59 minutes 59 seconds. On the
        /// Waypoints tab each row's Every and For editors share one location, so visibility decides
        /// which one shows. The mode buttons' starting text is replaced by Set when settings are
        /// applied.
        /// </summary>
        private void InitializeComponent()
        {
            mainMenu1 = new MainMenu();
            labelCalConstant = new Label();
            textBoxCalConstant = new TextBox();
            checkBoxLogging = new CheckBox();
            checkBoxSimulate = new CheckBox();
            radioButtonMetric = new RadioButton();
            radioButtonEnglish = new RadioButton();
            radioButtonSpeed = new RadioButton();
            radioButtonPace = new RadioButton();
            panel1 = new Panel();
            panel2 = new Panel();
            tabControl1 = new TabControl();
            SpeechTab = new TabPage();
            comboBoxSpeechProfiles = new ComboBox();
            buttonTime = new Button();
            timeSpanEditTime = new TimeSpanEditControl();
            buttonPace = new Button();
            timeSpanEditPace = new TimeSpanEditControl();
            buttonDistance = new Button();
            timeSpanEditDistance = new TimeSpanEditControl();
            buttonCheckpoint = new Button();
            timeSpanEditCheckpoint = new TimeSpanEditControl();
            buttonAvgPace = new Button();
            timeSpanEditAvgPace = new TimeSpanEditControl();
            labelTime = new Label();
            labelPace = new Label();
            labelDistance = new Label();
            labelCheckpoint = new Label();
            labelAvgPace = new Label();
            labelAltGain = new Label();
            buttonAltGain = new Button();
            timeSpanEditAltGain = new TimeSpanEditControl();
            WaypointTab = new TabPage();
            distanceEditControlInterval = new DistanceEditControl();
            distanceEditControlIntervalFor = new DistanceEditControl();
            labelInterval = new Label();
            buttonInterval = new Button();
            distanceEditControlFinishFor = new DistanceEditControl();
            distanceEditControlFeedZoneFor = new DistanceEditControl();
            distanceEditControlSummitFor = new DistanceEditControl();
            distanceEditControlStartFor = new DistanceEditControl();
            distanceEditControlTurnAroundFor = new DistanceEditControl();
            distanceEditControlTurnsFor = new DistanceEditControl();
            distanceEditControlFinish = new DistanceEditControl();
            labelFinish = new Label();
            buttonFinish = new Button();
            distanceEditControlFeedZone = new DistanceEditControl();
            labelFeedZone = new Label();
            buttonFeedZone = new Button();
            distanceEditControlSummit = new DistanceEditControl();
            labelSummit = new Label();
            buttonSummit = new Button();
            distanceEditControlStart = new DistanceEditControl();
            labelStart = new Label();
            buttonStart = new Button();
            distanceEditControlTurnAround = new DistanceEditControl();
            labelTurnaround = new Label();
            buttonTurnAround = new Button();
            distanceEditControlTurns = new DistanceEditControl();
            labelTurns = new Label();
            buttonTurns = new Button();
            CourseTab = new TabPage();
            distanceEditControlSplits = new DistanceEditControl();
            panel4 = new Panel();
            radioButtonSplits = new RadioButton();
            radioButtonLaps = new RadioButton();
            labelSplitDist = new Label();
            comboBoxCourseCategories = new ComboBox();
            MiscTab = new TabPage();
            checkBoxMute = new CheckBox();
            checkBoxHiRes = new CheckBox();
            checkBoxVerbose = new CheckBox();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            tabControl1.SuspendLayout();
            SpeechTab.SuspendLayout();
            WaypointTab.SuspendLayout();
            CourseTab.SuspendLayout();
            panel4.SuspendLayout();
            MiscTab.SuspendLayout();
            SuspendLayout();
            // 
            // labelCalConstant
            // 
            labelCalConstant.Location = new Point(29, 138);
            labelCalConstant.Name = "labelCalConstant";
            labelCalConstant.Size = new Size(80, 20);
            labelCalConstant.Text = "Cal Constant";
            // 
            // textBoxCalConstant
            // 
            textBoxCalConstant.Location = new Point(133, 138);
            textBoxCalConstant.Name = "textBoxCalConstant";
            textBoxCalConstant.Size = new Size(82, 21);
            textBoxCalConstant.TabIndex = 25;
            // 
            // checkBoxLogging
            // 
            checkBoxLogging.Location = new Point(29, 177);
            checkBoxLogging.Name = "checkBoxLogging";
            checkBoxLogging.Size = new Size(120, 20);
            checkBoxLogging.TabIndex = 24;
            checkBoxLogging.Text = "Log GPS Data";
            // 
            // checkBoxSimulate
            // 
            checkBoxSimulate.Location = new Point(29, 99);
            checkBoxSimulate.Name = "checkBoxSimulate";
            checkBoxSimulate.Size = new Size(97, 20);
            checkBoxSimulate.TabIndex = 20;
            checkBoxSimulate.Text = "Simulate";
            // 
            // radioButtonMetric
            // 
            radioButtonMetric.Dock = DockStyle.Right;
            radioButtonMetric.Location = new Point(123, 0);
            radioButtonMetric.Name = "radioButtonMetric";
            radioButtonMetric.Size = new Size(90, 22);
            radioButtonMetric.TabIndex = 17;
            radioButtonMetric.Text = "Metric";
            // 
            // radioButtonEnglish
            // 
            radioButtonEnglish.Dock = DockStyle.Left;
            radioButtonEnglish.Location = new Point(0, 0);
            radioButtonEnglish.Name = "radioButtonEnglish";
            radioButtonEnglish.Size = new Size(90, 22);
            radioButtonEnglish.TabIndex = 16;
            radioButtonEnglish.Text = "English";
            // 
            // radioButtonSpeed
            // 
            radioButtonSpeed.Dock = DockStyle.Left;
            radioButtonSpeed.Location = new Point(0, 0);
            radioButtonSpeed.Name = "radioButtonSpeed";
            radioButtonSpeed.Size = new Size(90, 22);
            radioButtonSpeed.TabIndex = 18;
            radioButtonSpeed.Text = "Speed";
            // 
            // radioButtonPace
            // 
            radioButtonPace.Dock = DockStyle.Right;
            radioButtonPace.Location = new Point(123, 0);
            radioButtonPace.Name = "radioButtonPace";
            radioButtonPace.Size = new Size(90, 22);
            radioButtonPace.TabIndex = 19;
            radioButtonPace.Text = "Pace";
            // 
            // panel1
            // 
            panel1.Controls.Add(radioButtonEnglish);
            panel1.Controls.Add(radioButtonMetric);
            panel1.Location = new Point(12, 37);
            panel1.Name = "panel1";
            panel1.Size = new Size(213, 22);
            // 
            // panel2
            // 
            panel2.Controls.Add(radioButtonSpeed);
            panel2.Controls.Add(radioButtonPace);
            panel2.Location = new Point(12, 67);
            panel2.Name = "panel2";
            panel2.Size = new Size(213, 22);
            // 
            // tabControl1
            // 
            tabControl1.Controls.Add(SpeechTab);
            tabControl1.Controls.Add(WaypointTab);
            tabControl1.Controls.Add(CourseTab);
            tabControl1.Controls.Add(MiscTab);
            tabControl1.Location = new Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new Size(240, 265);
            tabControl1.TabIndex = 30;
            // 
            // SpeechTab
            // 
            SpeechTab.Controls.Add(comboBoxSpeechProfiles);
            SpeechTab.Controls.Add(buttonTime);
            SpeechTab.Controls.Add(timeSpanEditTime);
            SpeechTab.Controls.Add(buttonPace);
            SpeechTab.Controls.Add(timeSpanEditPace);
            SpeechTab.Controls.Add(buttonDistance);
            SpeechTab.Controls.Add(timeSpanEditDistance);
            SpeechTab.Controls.Add(buttonCheckpoint);
            SpeechTab.Controls.Add(timeSpanEditCheckpoint);
            SpeechTab.Controls.Add(buttonAvgPace);
            SpeechTab.Controls.Add(timeSpanEditAvgPace);
            SpeechTab.Controls.Add(labelTime);
            SpeechTab.Controls.Add(labelPace);
            SpeechTab.Controls.Add(labelDistance);
            SpeechTab.Controls.Add(labelCheckpoint);
            SpeechTab.Controls.Add(labelAvgPace);
            SpeechTab.Controls.Add(labelAltGain);
            SpeechTab.Controls.Add(buttonAltGain);
            SpeechTab.Controls.Add(timeSpanEditAltGain);
            SpeechTab.Location = new Point(0, 0);
            SpeechTab.Name = "SpeechTab";
            SpeechTab.Size = new Size(240, 242);
            SpeechTab.Text = "Speech";
            // 
            // comboBoxSpeechProfiles
            // 
            comboBoxSpeechProfiles.Location = new Point(10, 7);
            comboBoxSpeechProfiles.Name = "comboBoxSpeechProfiles";
            comboBoxSpeechProfiles.Size = new Size(210, 22);
            comboBoxSpeechProfiles.TabIndex = 0;
            comboBoxSpeechProfiles.SelectedIndexChanged += new EventHandler(comboBoxSpeechProfiles_SelectedIndexChanged);
            // 
            // buttonTime
            // 
            buttonTime.Location = new Point(85, 165);
            buttonTime.Name = "buttonTime";
            buttonTime.Size = new Size(38, 20);
            buttonTime.TabIndex = 11;
            buttonTime.Text = "Time";
            buttonTime.Click += new EventHandler(buttonTime_Click);
            // 
            // timeSpanEditTime
            // 
            timeSpanEditTime.BackColor = SystemColors.Window;
            timeSpanEditTime.BorderStyle = BorderStyle.FixedSingle;
            timeSpanEditTime.HighLimit = System.TimeSpan.Parse("4.03:59:59");
            timeSpanEditTime.Location = new Point(130, 165);
            timeSpanEditTime.LowLimit = System.TimeSpan.Parse("00:00:10");
            timeSpanEditTime.Name = "timeSpanEditTime";
            timeSpanEditTime.Size = new Size(90, 20);
            timeSpanEditTime.TabIndex = 12;
            timeSpanEditTime.Time = System.TimeSpan.Parse("00:01:00");
            // 
            // buttonPace
            // 
            buttonPace.Location = new Point(85, 139);
            buttonPace.Name = "buttonPace";
            buttonPace.Size = new Size(38, 20);
            buttonPace.TabIndex = 9;
            buttonPace.Text = "Time";
            buttonPace.Click += new EventHandler(buttonPace_Click);
            // 
            // timeSpanEditPace
            // 
            timeSpanEditPace.BackColor = SystemColors.Window;
            timeSpanEditPace.BorderStyle = BorderStyle.FixedSingle;
            timeSpanEditPace.HighLimit = System.TimeSpan.Parse("4.03:59:59");
            timeSpanEditPace.Location = new Point(130, 139);
            timeSpanEditPace.LowLimit = System.TimeSpan.Parse("00:00:10");
            timeSpanEditPace.Name = "timeSpanEditPace";
            timeSpanEditPace.Size = new Size(90, 20);
            timeSpanEditPace.TabIndex = 10;
            timeSpanEditPace.Time = System.TimeSpan.Parse("00:01:00");
            // 
            // buttonDistance
            // 
            buttonDistance.Location = new Point(85, 113);
            buttonDistance.Name = "buttonDistance";
            buttonDistance.Size = new Size(38, 20);
            buttonDistance.TabIndex = 7;
            buttonDistance.Text = "Dist";
            buttonDistance.Click += new EventHandler(buttonDistance_Click);
            // 
            // timeSpanEditDistance
            // 
            timeSpanEditDistance.BackColor = SystemColors.Window;
            timeSpanEditDistance.BorderStyle = BorderStyle.FixedSingle;
            timeSpanEditDistance.HighLimit = System.TimeSpan.Parse("4.03:59:59");
            timeSpanEditDistance.Location = new Point(130, 113);
            timeSpanEditDistance.LowLimit = System.TimeSpan.Parse("00:00:10");
            timeSpanEditDistance.Name = "timeSpanEditDistance";
            timeSpanEditDistance.Size = new Size(90, 20);
            timeSpanEditDistance.TabIndex = 8;
            timeSpanEditDistance.Time = System.TimeSpan.Parse("00:01:00");
            // 
            // buttonCheckpoint
            // 
            buttonCheckpoint.Location = new Point(85, 87);
            buttonCheckpoint.Name = "buttonCheckpoint";
            buttonCheckpoint.Size = new Size(38, 20);
            buttonCheckpoint.TabIndex = 5;
            buttonCheckpoint.Text = "Off";
            buttonCheckpoint.Click += new EventHandler(buttonCheckpoint_Click);
            // 
            // timeSpanEditCheckpoint
            // 
            timeSpanEditCheckpoint.BackColor = SystemColors.Window;
            timeSpanEditCheckpoint.BorderStyle = BorderStyle.FixedSingle;
            timeSpanEditCheckpoint.HighLimit = System.TimeSpan.Parse("4.03:59:59");
            timeSpanEditCheckpoint.Location = new Point(130, 86);
            timeSpanEditCheckpoint.LowLimit = System.TimeSpan.Parse("00:00:10");
            timeSpanEditCheckpoint.Name = "timeSpanEditCheckpoint";
            timeSpanEditCheckpoint.Size = new Size(90, 20);
            timeSpanEditCheckpoint.TabIndex = 6;
            timeSpanEditCheckpoint.Time = System.TimeSpan.Parse("00:00:30");
            // 
            // buttonAvgPace
            // 
            buttonAvgPace.Location = new Point(85, 61);
            buttonAvgPace.Name = "buttonAvgPace";
            buttonAvgPace.Size = new Size(38, 20);
            buttonAvgPace.TabIndex = 3;
            buttonAvgPace.Text = "Time";
            buttonAvgPace.Click += new EventHandler(buttonAvgPace_Click);
            // 
            // timeSpanEditAvgPace
            // 
            timeSpanEditAvgPace.BackColor = SystemColors.Window;
            timeSpanEditAvgPace.BorderStyle = BorderStyle.FixedSingle;
            timeSpanEditAvgPace.HighLimit = System.TimeSpan.Parse("4.03:59:59");
            timeSpanEditAvgPace.Location = new Point(130, 60);
            timeSpanEditAvgPace.LowLimit = System.TimeSpan.Parse("00:00:10");
            timeSpanEditAvgPace.Name = "timeSpanEditAvgPace";
            timeSpanEditAvgPace.Size = new Size(90, 20);
            timeSpanEditAvgPace.TabIndex = 4;
            timeSpanEditAvgPace.Time = System.TimeSpan.Parse("00:01:00");
            // 
            // labelTime
            // 
            labelTime.Location = new Point(10, 165);
            labelTime.Name = "labelTime";
            labelTime.Size = new Size(65, 20);
            labelTime.Text = "Time";
            // 
            // labelPace
            // 
            labelPace.Location = new Point(10, 139);
            labelPace.Name = "labelPace";
            labelPace.Size = new Size(65, 20);
            labelPace.Text = "Pace";
            // 
            // labelDistance
            // 
            labelDistance.Location = new Point(10, 113);
            labelDistance.Name = "labelDistance";
            labelDistance.Size = new Size(65, 20);
            labelDistance.Text = "Distance";
            // 
            // labelCheckpoint
            // 
            labelCheckpoint.Location = new Point(10, 87);
            labelCheckpoint.Name = "labelCheckpoint";
            labelCheckpoint.Size = new Size(65, 20);
            labelCheckpoint.Text = "Checkpoint";
            // 
            // labelAvgPace
            // 
            labelAvgPace.Location = new Point(10, 61);
            labelAvgPace.Name = "labelAvgPace";
            labelAvgPace.Size = new Size(65, 20);
            labelAvgPace.Text = "Avg Pace";
            // 
            // labelAltGain
            // 
            labelAltGain.Location = new Point(10, 35);
            labelAltGain.Name = "labelAltGain";
            labelAltGain.Size = new Size(65, 20);
            labelAltGain.Text = "Alt Gain";
            // 
            // buttonAltGain
            // 
            buttonAltGain.Location = new Point(85, 35);
            buttonAltGain.Name = "buttonAltGain";
            buttonAltGain.Size = new Size(38, 20);
            buttonAltGain.TabIndex = 1;
            buttonAltGain.Text = "Time";
            buttonAltGain.Click += new EventHandler(buttonAltGain_Click);
            // 
            // timeSpanEditAltGain
            // 
            timeSpanEditAltGain.BackColor = SystemColors.Window;
            timeSpanEditAltGain.BorderStyle = BorderStyle.FixedSingle;
            timeSpanEditAltGain.HighLimit = System.TimeSpan.Parse("4.03:59:59");
            timeSpanEditAltGain.Location = new Point(130, 35);
            timeSpanEditAltGain.LowLimit = System.TimeSpan.Parse("00:00:10");
            timeSpanEditAltGain.Name = "timeSpanEditAltGain";
            timeSpanEditAltGain.Size = new Size(90, 20);
            timeSpanEditAltGain.TabIndex = 2;
            timeSpanEditAltGain.Time = System.TimeSpan.Parse("00:05:00");
            // 
            // WaypointTab
            // 
            WaypointTab.Controls.Add(distanceEditControlInterval);
            WaypointTab.Controls.Add(distanceEditControlIntervalFor);
            WaypointTab.Controls.Add(labelInterval);
            WaypointTab.Controls.Add(buttonInterval);
            WaypointTab.Controls.Add(distanceEditControlFinishFor);
            WaypointTab.Controls.Add(distanceEditControlFeedZoneFor);
            WaypointTab.Controls.Add(distanceEditControlSummitFor);
            WaypointTab.Controls.Add(distanceEditControlStartFor);
            WaypointTab.Controls.Add(distanceEditControlTurnAroundFor);
            WaypointTab.Controls.Add(distanceEditControlTurnsFor);
            WaypointTab.Controls.Add(distanceEditControlFinish);
            WaypointTab.Controls.Add(labelFinish);
            WaypointTab.Controls.Add(buttonFinish);
            WaypointTab.Controls.Add(distanceEditControlFeedZone);
            WaypointTab.Controls.Add(labelFeedZone);
            WaypointTab.Controls.Add(buttonFeedZone);
            WaypointTab.Controls.Add(distanceEditControlSummit);
            WaypointTab.Controls.Add(labelSummit);
            WaypointTab.Controls.Add(buttonSummit);
            WaypointTab.Controls.Add(distanceEditControlStart);
            WaypointTab.Controls.Add(labelStart);
            WaypointTab.Controls.Add(buttonStart);
            WaypointTab.Controls.Add(distanceEditControlTurnAround);
            WaypointTab.Controls.Add(labelTurnaround);
            WaypointTab.Controls.Add(buttonTurnAround);
            WaypointTab.Controls.Add(distanceEditControlTurns);
            WaypointTab.Controls.Add(labelTurns);
            WaypointTab.Controls.Add(buttonTurns);
            WaypointTab.Location = new Point(0, 0);
            WaypointTab.Name = "WaypointTab";
            WaypointTab.Size = new Size(240, 242);
            WaypointTab.Text = "Waypoints";
            // 
            // distanceEditControlInterval
            // 
            distanceEditControlInterval.Location = new Point(129, 10);
            distanceEditControlInterval.Name = "distanceEditControlInterval";
            distanceEditControlInterval.Size = new Size(92, 21);
            distanceEditControlInterval.TabIndex = 63;
            // 
            // distanceEditControlIntervalFor
            // 
            distanceEditControlIntervalFor.Location = new Point(129, 10);
            distanceEditControlIntervalFor.Name = "distanceEditControlIntervalFor";
            distanceEditControlIntervalFor.Size = new Size(92, 21);
            distanceEditControlIntervalFor.TabIndex = 61;
            // 
            // labelInterval
            // 
            labelInterval.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            labelInterval.Location = new Point(11, 10);
            labelInterval.Name = "labelInterval";
            labelInterval.Size = new Size(65, 20);
            labelInterval.Text = "Interval";
            // 
            // buttonInterval
            // 
            buttonInterval.Location = new Point(77, 10);
            buttonInterval.Name = "buttonInterval";
            buttonInterval.Size = new Size(43, 20);
            buttonInterval.TabIndex = 60;
            buttonInterval.Text = "Every";
            buttonInterval.Click += new EventHandler(buttonInterval_Click);
            // 
            // distanceEditControlFinishFor
            // 
            distanceEditControlFinishFor.Location = new Point(129, 169);
            distanceEditControlFinishFor.Name = "distanceEditControlFinishFor";
            distanceEditControlFinishFor.Size = new Size(92, 21);
            distanceEditControlFinishFor.TabIndex = 58;
            // 
            // distanceEditControlFeedZoneFor
            // 
            distanceEditControlFeedZoneFor.Location = new Point(129, 143);
            distanceEditControlFeedZoneFor.Name = "distanceEditControlFeedZoneFor";
            distanceEditControlFeedZoneFor.Size = new Size(92, 21);
            distanceEditControlFeedZoneFor.TabIndex = 57;
            // 
            // distanceEditControlSummitFor
            // 
            distanceEditControlSummitFor.Location = new Point(129, 117);
            distanceEditControlSummitFor.Name = "distanceEditControlSummitFor";
            distanceEditControlSummitFor.Size = new Size(92, 21);
            distanceEditControlSummitFor.TabIndex = 56;
            // 
            // distanceEditControlStartFor
            // 
            distanceEditControlStartFor.Location = new Point(129, 91);
            distanceEditControlStartFor.Name = "distanceEditControlStartFor";
            distanceEditControlStartFor.Size = new Size(92, 21);
            distanceEditControlStartFor.TabIndex = 55;
            // 
            // distanceEditControlTurnAroundFor
            // 
            distanceEditControlTurnAroundFor.Location = new Point(129, 64);
            distanceEditControlTurnAroundFor.Name = "distanceEditControlTurnAroundFor";
            distanceEditControlTurnAroundFor.Size = new Size(92, 21);
            distanceEditControlTurnAroundFor.TabIndex = 54;
            // 
            // distanceEditControlTurnsFor
            // 
            distanceEditControlTurnsFor.Location = new Point(129, 37);
            distanceEditControlTurnsFor.Name = "distanceEditControlTurnsFor";
            distanceEditControlTurnsFor.Size = new Size(92, 21);
            distanceEditControlTurnsFor.TabIndex = 53;
            // 
            // distanceEditControlFinish
            // 
            distanceEditControlFinish.Location = new Point(129, 169);
            distanceEditControlFinish.Name = "distanceEditControlFinish";
            distanceEditControlFinish.Size = new Size(92, 21);
            distanceEditControlFinish.TabIndex = 46;
            // 
            // labelFinish
            // 
            labelFinish.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            labelFinish.Location = new Point(11, 169);
            labelFinish.Name = "labelFinish";
            labelFinish.Size = new Size(65, 20);
            labelFinish.Text = "Finish";
            // 
            // buttonFinish
            // 
            buttonFinish.Location = new Point(77, 169);
            buttonFinish.Name = "buttonFinish";
            buttonFinish.Size = new Size(43, 20);
            buttonFinish.TabIndex = 45;
            buttonFinish.Text = "Off";
            buttonFinish.Click += new EventHandler(buttonFinish_Click);
            // 
            // distanceEditControlFeedZone
            // 
            distanceEditControlFeedZone.Location = new Point(129, 143);
            distanceEditControlFeedZone.Name = "distanceEditControlFeedZone";
            distanceEditControlFeedZone.Size = new Size(92, 21);
            distanceEditControlFeedZone.TabIndex = 42;
            // 
            // labelFeedZone
            // 
            labelFeedZone.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            labelFeedZone.Location = new Point(11, 143);
            labelFeedZone.Name = "labelFeedZone";
            labelFeedZone.Size = new Size(65, 20);
            labelFeedZone.Text = "Feed Zone";
            // 
            // buttonFeedZone
            // 
            buttonFeedZone.Location = new Point(77, 143);
            buttonFeedZone.Name = "buttonFeedZone";
            buttonFeedZone.Size = new Size(43, 20);
            buttonFeedZone.TabIndex = 41;
            buttonFeedZone.Text = "Off";
            buttonFeedZone.Click += new EventHandler(buttonFeedZone_Click);
            // 
            // distanceEditControlSummit
            // 
            distanceEditControlSummit.Location = new Point(129, 117);
            distanceEditControlSummit.Name = "distanceEditControlSummit";
            distanceEditControlSummit.Size = new Size(92, 21);
            distanceEditControlSummit.TabIndex = 38;
            // 
            // labelSummit
            // 
            labelSummit.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            labelSummit.Location = new Point(11, 117);
            labelSummit.Name = "labelSummit";
            labelSummit.Size = new Size(65, 20);
            labelSummit.Text = "Summit";
            // 
            // buttonSummit
            // 
            buttonSummit.Location = new Point(77, 117);
            buttonSummit.Name = "buttonSummit";
            buttonSummit.Size = new Size(43, 20);
            buttonSummit.TabIndex = 37;
            buttonSummit.Text = "Off";
            buttonSummit.Click += new EventHandler(buttonSummit_Click);
            // 
            // distanceEditControlStart
            // 
            distanceEditControlStart.Location = new Point(129, 91);
            distanceEditControlStart.Name = "distanceEditControlStart";
            distanceEditControlStart.Size = new Size(92, 21);
            distanceEditControlStart.TabIndex = 34;
            // 
            // labelStart
            // 
            labelStart.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            labelStart.Location = new Point(11, 91);
            labelStart.Name = "labelStart";
            labelStart.Size = new Size(65, 20);
            labelStart.Text = "Start";
            // 
            // buttonStart
            // 
            buttonStart.Location = new Point(77, 91);
            buttonStart.Name = "buttonStart";
            buttonStart.Size = new Size(43, 20);
            buttonStart.TabIndex = 33;
            buttonStart.Text = "Off";
            buttonStart.Click += new EventHandler(buttonStart_Click);
            // 
            // distanceEditControlTurnAround
            // 
            distanceEditControlTurnAround.Location = new Point(129, 64);
            distanceEditControlTurnAround.Name = "distanceEditControlTurnAround";
            distanceEditControlTurnAround.Size = new Size(92, 21);
            distanceEditControlTurnAround.TabIndex = 30;
            // 
            // labelTurnaround
            // 
            labelTurnaround.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            labelTurnaround.Location = new Point(11, 64);
            labelTurnaround.Name = "labelTurnaround";
            labelTurnaround.Size = new Size(65, 20);
            labelTurnaround.Text = "Turnaround";
            // 
            // buttonTurnAround
            // 
            buttonTurnAround.Location = new Point(77, 64);
            buttonTurnAround.Name = "buttonTurnAround";
            buttonTurnAround.Size = new Size(43, 20);
            buttonTurnAround.TabIndex = 29;
            buttonTurnAround.Text = "For";
            buttonTurnAround.Click += new EventHandler(buttonTurnAround_Click);
            // 
            // distanceEditControlTurns
            // 
            distanceEditControlTurns.Location = new Point(129, 37);
            distanceEditControlTurns.Name = "distanceEditControlTurns";
            distanceEditControlTurns.Size = new Size(92, 21);
            distanceEditControlTurns.TabIndex = 27;
            // 
            // labelTurns
            // 
            labelTurns.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            labelTurns.Location = new Point(11, 37);
            labelTurns.Name = "labelTurns";
            labelTurns.Size = new Size(65, 20);
            labelTurns.Text = "R,L Turn";
            // 
            // buttonTurns
            // 
            buttonTurns.Location = new Point(77, 37);
            buttonTurns.Name = "buttonTurns";
            buttonTurns.Size = new Size(43, 20);
            buttonTurns.TabIndex = 3;
            buttonTurns.Text = "Every";
            buttonTurns.Click += new EventHandler(buttonTurns_Click);
            // 
            // CourseTab
            // 
            CourseTab.Controls.Add(distanceEditControlSplits);
            CourseTab.Controls.Add(panel4);
            CourseTab.Controls.Add(labelSplitDist);
            CourseTab.Controls.Add(comboBoxCourseCategories);
            CourseTab.Controls.Add(panel2);
            CourseTab.Controls.Add(panel1);
            CourseTab.Location = new Point(0, 0);
            CourseTab.Name = "CourseTab";
            CourseTab.Size = new Size(240, 242);
            CourseTab.Text = "Course";
            // 
            // distanceEditControlSplits
            // 
            distanceEditControlSplits.Location = new Point(130, 133);
            distanceEditControlSplits.Name = "distanceEditControlSplits";
            distanceEditControlSplits.Size = new Size(92, 21);
            distanceEditControlSplits.TabIndex = 26;
            // 
            // panel4
            // 
            panel4.Controls.Add(radioButtonSplits);
            panel4.Controls.Add(radioButtonLaps);
            panel4.Location = new Point(12, 99);
            panel4.Name = "panel4";
            panel4.Size = new Size(213, 22);
            // 
            // radioButtonSplits
            // 
            radioButtonSplits.Dock = DockStyle.Left;
            radioButtonSplits.Location = new Point(0, 0);
            radioButtonSplits.Name = "radioButtonSplits";
            radioButtonSplits.Size = new Size(90, 22);
            radioButtonSplits.TabIndex = 20;
            radioButtonSplits.Text = "Splits";
            // 
            // radioButtonLaps
            // 
            radioButtonLaps.Dock = DockStyle.Right;
            radioButtonLaps.Location = new Point(123, 0);
            radioButtonLaps.Name = "radioButtonLaps";
            radioButtonLaps.Size = new Size(90, 22);
            radioButtonLaps.TabIndex = 21;
            radioButtonLaps.Text = "Laps";
            radioButtonLaps.CheckedChanged += new EventHandler(radioButtonLaps_CheckedChanged);
            // 
            // labelSplitDist
            // 
            labelSplitDist.Location = new Point(33, 133);
            labelSplitDist.Name = "labelSplitDist";
            labelSplitDist.Size = new Size(61, 21);
            labelSplitDist.Text = "Split Dist";
            // 
            // comboBoxCourseCategories
            // 
            comboBoxCourseCategories.DisplayMember = "Name";
            comboBoxCourseCategories.Location = new Point(10, 8);
            comboBoxCourseCategories.Name = "comboBoxCourseCategories";
            comboBoxCourseCategories.Size = new Size(210, 22);
            comboBoxCourseCategories.TabIndex = 15;
            comboBoxCourseCategories.ValueMember = "Name";
            comboBoxCourseCategories.SelectedIndexChanged += new EventHandler(comboBoxCourseCategories_SelectedIndexChanged);
            // 
            // MiscTab
            // 
            MiscTab.Controls.Add(checkBoxMute);
            MiscTab.Controls.Add(checkBoxHiRes);
            MiscTab.Controls.Add(checkBoxVerbose);
            MiscTab.Controls.Add(checkBoxSimulate);
            MiscTab.Controls.Add(checkBoxLogging);
            MiscTab.Controls.Add(textBoxCalConstant);
            MiscTab.Controls.Add(labelCalConstant);
            MiscTab.Location = new Point(0, 0);
            MiscTab.Name = "MiscTab";
            MiscTab.Size = new Size(240, 242);
            MiscTab.Text = "Misc";
            // 
            // checkBoxMute
            // 
            checkBoxMute.Location = new Point(29, 216);
            checkBoxMute.Name = "checkBoxMute";
            checkBoxMute.Size = new Size(120, 20);
            checkBoxMute.TabIndex = 29;
            checkBoxMute.Text = "Mute";
            // 
            // checkBoxHiRes
            // 
            checkBoxHiRes.Location = new Point(29, 60);
            checkBoxHiRes.Name = "checkBoxHiRes";
            checkBoxHiRes.Size = new Size(100, 20);
            checkBoxHiRes.TabIndex = 27;
            checkBoxHiRes.Text = "Hi Resolution";
            // 
            // checkBoxVerbose
            // 
            checkBoxVerbose.Location = new Point(29, 21);
            checkBoxVerbose.Name = "checkBoxVerbose";
            checkBoxVerbose.Size = new Size(100, 20);
            checkBoxVerbose.TabIndex = 19;
            checkBoxVerbose.Text = "Verbose";
            // 
            // OptionsForm
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScroll = true;
            ClientSize = new Size(240, 268);
            Controls.Add(tabControl1);
            Menu = mainMenu1;
            MinimizeBox = false;
            Name = "OptionsForm";
            Closing += new System.ComponentModel.CancelEventHandler(OptionsForm_Closing);
            panel1.ResumeLayout(false);
            panel2.ResumeLayout(false);
            tabControl1.ResumeLayout(false);
            SpeechTab.ResumeLayout(false);
            WaypointTab.ResumeLayout(false);
            CourseTab.ResumeLayout(false);
            panel4.ResumeLayout(false);
            MiscTab.ResumeLayout(false);
            ResumeLayout(false);
        }

		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Forwards to Form.Dispose with the same flag; nothing else is released here.
			base.Dispose( disposing );
		}
	}
}
