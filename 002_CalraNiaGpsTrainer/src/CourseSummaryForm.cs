/*
 * Shows the stored figures of one course and lets its comments be edited. Show loads the course
 * into the labels before the form appears, and it subscribes to the input panel's EnabledChanged
 * so the scrolling panel fits the space left by the soft keyboard. Comments are saved on close and
 * before training. Rename refreshes the name label, while Delete and Move To Server close the
 * form, which brings back the previous form. Unhook removes the panel handler and lowers the
 * keyboard, either on close or when training takes over.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Shows a course's figures and edits its comments; Train, Rename, Delete and Move To Server go
	/// through the main form. Closing it only hides it, so the instance is reused by each Show call.
	/// </summary>
	public class CourseSummaryForm : Form
	{
		private MainMenu mainMenu1;
		private MenuItem menuItemTrain;
		private MenuItem menuItemEdit;
		private MenuItem menuItemRename;
		private MenuItem menuItemDelete;
		private MenuItem menuItemMoveToServer;
		private Label labelName;
		private Label labelSportLabel;
		private Label labelSport;
		private Label labelDistLabel;
		private Label labelDist;
		private Label labelAltGainLabel;
		private Label labelAltGain;
		private Label labelAltLossLabel;
		private Label labelAltLoss;
		private Label labelLapsLabel;
		private Label labelLaps;
		private Label labelDateLabel;
		private Label labelDate;
		private Label labelBestLabel;
		private Label labelBest;
		private Label labelCommentsLabel;
		private TextBox textBoxComments;
		/// <summary>
		/// Scrolling container for all the labels and the comments box. Its height follows the
		/// visible desktop whenever the input panel changes.
		/// </summary>
		private Panel panel1;

		/// <summary>
		/// The course shown. Each Show sets it, and every menu action and SaveComments use it.
		/// </summary>
		private Course c;
		/// <summary>
		/// The form that Show hid and Closing shows again. When it is null, nothing is restored.
		/// </summary>
		private Form prevForm = null;
		private InputPanel inputPanel1;

		private CourseSummaryForm()
		{
			InitializeComponent();
			inputPanel1 = new InputPanel();
			this.Text = Globals.ProgramName;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemTrain = new System.Windows.Forms.MenuItem();
			this.menuItemEdit = new System.Windows.Forms.MenuItem();
			this.menuItemRename = new System.Windows.Forms.MenuItem();
			this.menuItemDelete = new System.Windows.Forms.MenuItem();
			this.menuItemMoveToServer = new System.Windows.Forms.MenuItem();
			this.labelName = new System.Windows.Forms.Label();
			this.labelSportLabel = new System.Windows.Forms.Label();
			this.labelSport = new System.Windows.Forms.Label();
			this.labelDistLabel = new System.Windows.Forms.Label();
			this.labelDist = new System.Windows.Forms.Label();
			this.labelAltGainLabel = new System.Windows.Forms.Label();
			this.labelAltGain = new System.Windows.Forms.Label();
			this.labelAltLossLabel = new System.Windows.Forms.Label();
			this.labelAltLoss = new System.Windows.Forms.Label();
			this.labelLapsLabel = new System.Windows.Forms.Label();
			this.labelLaps = new System.Windows.Forms.Label();
			this.labelDateLabel = new System.Windows.Forms.Label();
			this.labelDate = new System.Windows.Forms.Label();
			this.labelBestLabel = new System.Windows.Forms.Label();
			this.labelBest = new System.Windows.Forms.Label();
			this.labelCommentsLabel = new System.Windows.Forms.Label();
			this.textBoxComments = new System.Windows.Forms.TextBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItemTrain);
			this.mainMenu1.MenuItems.Add(this.menuItemEdit);
			// 
			// menuItemTrain
			// 
			this.menuItemTrain.Text = "Train";
			this.menuItemTrain.Click += new System.EventHandler(this.menuItemTrain_Click);
			// 
			// menuItemEdit
			// 
			this.menuItemEdit.MenuItems.Add(this.menuItemRename);
			this.menuItemEdit.MenuItems.Add(this.menuItemDelete);
			this.menuItemEdit.MenuItems.Add(this.menuItemMoveToServer);
			this.menuItemEdit.Text = "Edit";
			// 
			// menuItemRename
			// 
			this.menuItemRename.Text = "Rename";
			this.menuItemRename.Click += new System.EventHandler(this.menuItemRename_Click);
			// 
			// menuItemDelete
			// 
			this.menuItemDelete.Text = "Delete";
			this.menuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
			// 
			// menuItemMoveToServer
			// 
			this.menuItemMoveToServer.Text = "Move To Server";
			this.menuItemMoveToServer.Click += new System.EventHandler(this.menuItemMoveToServer_Click);
			// 
			// labelName
			// 
			this.labelName.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.labelName.Location = new System.Drawing.Point(12, 5);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(211, 20);
			// 
			// labelSportLabel, labelSport
			// 
			this.labelSportLabel.Location = new System.Drawing.Point(12, 30);
			this.labelSportLabel.Size = new System.Drawing.Size(60, 20);
			this.labelSportLabel.Text = "Sport";
			this.labelSport.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.labelSport.Location = new System.Drawing.Point(78, 30);
			this.labelSport.Size = new System.Drawing.Size(145, 20);
			// 
			// labelDistLabel, labelDist
			// 
			this.labelDistLabel.Location = new System.Drawing.Point(12, 52);
			this.labelDistLabel.Size = new System.Drawing.Size(60, 20);
			this.labelDistLabel.Text = "Dst";
			this.labelDist.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.labelDist.Location = new System.Drawing.Point(78, 52);
			this.labelDist.Size = new System.Drawing.Size(145, 20);
			// 
			// labelAltGainLabel, labelAltGain
			// 
			this.labelAltGainLabel.Location = new System.Drawing.Point(12, 74);
			this.labelAltGainLabel.Size = new System.Drawing.Size(60, 20);
			this.labelAltGainLabel.Text = "Alt Gain";
			this.labelAltGain.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.labelAltGain.Location = new System.Drawing.Point(78, 74);
			this.labelAltGain.Size = new System.Drawing.Size(145, 20);
			// 
			// labelAltLossLabel, labelAltLoss
			// 
			this.labelAltLossLabel.Location = new System.Drawing.Point(12, 96);
			this.labelAltLossLabel.Size = new System.Drawing.Size(60, 20);
			this.labelAltLossLabel.Text = "Alt Loss";
			this.labelAltLoss.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.labelAltLoss.Location = new System.Drawing.Point(78, 96);
			this.labelAltLoss.Size = new System.Drawing.Size(145, 20);
			// 
			// labelLapsLabel, labelLaps
			// 
			this.labelLapsLabel.Location = new System.Drawing.Point(12, 118);
			this.labelLapsLabel.Size = new System.Drawing.Size(60, 20);
			this.labelLapsLabel.Text = "Laps";
			this.labelLaps.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.labelLaps.Location = new System.Drawing.Point(78, 118);
			this.labelLaps.Size = new System.Drawing.Size(145, 20);
			// 
			// labelDateLabel, labelDate
			// 
			this.labelDateLabel.Location = new System.Drawing.Point(12, 140);
			this.labelDateLabel.Size = new System.Drawing.Size(60, 20);
			this.labelDateLabel.Text = "Date";
			this.labelDate.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.labelDate.Location = new System.Drawing.Point(78, 140);
			this.labelDate.Size = new System.Drawing.Size(145, 20);
			// 
			// labelBestLabel, labelBest
			// 
			this.labelBestLabel.Location = new System.Drawing.Point(12, 162);
			this.labelBestLabel.Size = new System.Drawing.Size(60, 20);
			this.labelBestLabel.Text = "Best";
			this.labelBest.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.labelBest.Location = new System.Drawing.Point(78, 162);
			this.labelBest.Size = new System.Drawing.Size(145, 20);
			// 
			// labelCommentsLabel
			// 
			this.labelCommentsLabel.Location = new System.Drawing.Point(12, 184);
			this.labelCommentsLabel.Size = new System.Drawing.Size(211, 20);
			this.labelCommentsLabel.Text = "Comments:";
			// 
			// textBoxComments
			// 
			this.textBoxComments.Location = new System.Drawing.Point(12, 204);
			this.textBoxComments.MaxLength = 256;
			this.textBoxComments.Multiline = true;
			this.textBoxComments.Name = "textBoxComments";
			this.textBoxComments.Size = new System.Drawing.Size(211, 47);
			this.textBoxComments.TabIndex = 0;
			this.textBoxComments.GotFocus += new System.EventHandler(this.textBoxComments_GotFocus);
			this.textBoxComments.LostFocus += new System.EventHandler(this.textBoxComments_LostFocus);
			// 
			// panel1
			// 
			this.panel1.AutoScroll = true;
			this.panel1.Controls.Add(this.labelName);
			this.panel1.Controls.Add(this.labelSportLabel);
			this.panel1.Controls.Add(this.labelSport);
			this.panel1.Controls.Add(this.labelDistLabel);
			this.panel1.Controls.Add(this.labelDist);
			this.panel1.Controls.Add(this.labelAltGainLabel);
			this.panel1.Controls.Add(this.labelAltGain);
			this.panel1.Controls.Add(this.labelAltLossLabel);
			this.panel1.Controls.Add(this.labelAltLoss);
			this.panel1.Controls.Add(this.labelLapsLabel);
			this.panel1.Controls.Add(this.labelLaps);
			this.panel1.Controls.Add(this.labelDateLabel);
			this.panel1.Controls.Add(this.labelDate);
			this.panel1.Controls.Add(this.labelBestLabel);
			this.panel1.Controls.Add(this.labelBest);
			this.panel1.Controls.Add(this.labelCommentsLabel);
			this.panel1.Controls.Add(this.textBoxComments);
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(240, 268);
			// 
			// CourseSummaryForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.panel1);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "CourseSummaryForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.CourseSummaryForm_Closing);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Fills the figures of the course, shows this form and hides the previous one.
		/// </summary>
		public void Show(Form thePrevForm, Course course)
		{
			prevForm = thePrevForm;
			ReInitialize(course);
			base.Show();
			if (thePrevForm != null)
				thePrevForm.Hide();
		}

		private void ReInitialize(Course course)
		{
			// Subscribed on every Show. Unhook on close or on training removes it, which leaves
			// one subscription for each visit.
			inputPanel1.EnabledChanged += new EventHandler(inputPanel1_EnabledChanged);
			c = course;
			labelName.Text = c.Name;
			labelSport.Text = c.CourseCategoryName;
			labelDist.Text = c.ElapsedDistanceString;
			labelAltGain.Text = c.AltitudeGainedString;
			labelAltLoss.Text = c.AltitudeLossString;
			labelLaps.Text = c.Laps.ToString(CultureInfo.CurrentCulture);
			// The course has no date of its own: the date of its first race, the recording, is
			// shown.
			DateTime first = DateTime.MaxValue;
			foreach (Race r in c.Races)
				if (r.StartTime < first)
					first = r.StartTime;
			// Example: for races started on two different days, the earlier day is shown. With no
			// races, first stays MaxValue and the date is left blank.
			labelDate.Text = first == DateTime.MaxValue ? "" : first.ToString("d", CultureInfo.CurrentCulture);
			// BestTime is read only when at least one race exists.
			labelBest.Text = c.Races.Count == 0 ? "" : Utilities.TimeSpanString(c.Races.BestTime);
			textBoxComments.Text = c.Comments;
		}

		/// <summary>
		/// Changed comments are written to the database when the form is left.
		/// </summary>
		private void SaveComments()
		{
			// A null Comments compares as empty. Opening and leaving the form without typing
			// therefore writes nothing, even when the course has no comments.
			if (textBoxComments.Text != (c.Comments ?? ""))
			{
				c.Comments = textBoxComments.Text;
				DataLayer.UpdateCourse(c);
			}
		}

		private void Unhook()
		{
			inputPanel1.EnabledChanged -= new EventHandler(inputPanel1_EnabledChanged);
			// The keyboard is lowered too, so it does not stay up over the next form.
			inputPanel1.Enabled = false;
		}

		private void inputPanel1_EnabledChanged(object sender, EventArgs e)
		{
			// The comments box gets focus when the panel comes up. In both cases the scroll area
			// takes the height of VisibleDesktop, so it shrinks while the keyboard is up and grows
			// back when the keyboard goes down.
			if (inputPanel1.Enabled)
				textBoxComments.Focus();
			panel1.Height = inputPanel1.VisibleDesktop.Height;
		}

		private void textBoxComments_GotFocus(object sender, EventArgs e)
		{
			inputPanel1.Enabled = inputPanel1.Enabled || !Utilities.HardwareKeyboardPresent();
		}

		private void textBoxComments_LostFocus(object sender, EventArgs e)
		{
			inputPanel1.Enabled = false;
		}

		private void CourseSummaryForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Unhook();
			// The comments are saved before the close is cancelled and the previous form is shown.
			SaveComments();
			e.Cancel = true;
			if (prevForm != null)
				prevForm.Show();
			this.Hide();
		}

		private void menuItemTrain_Click(object sender, EventArgs e)
		{
			// The save happens first, because on success this form is hidden without Closing
			// running.
			SaveComments();
			FormManager.Forms.MainForm.StartTraining(c);
			// The training form has taken over only when the course's waypoints were valid.
			if (FormManager.Forms.TrainingForm.Visible)
			{
				Unhook();
				this.Hide();
			}
		}

		private void menuItemRename_Click(object sender, EventArgs e)
		{
			FormManager.Forms.MainForm.RenameCourse(c);
			// The label is refreshed from c, so a rename applied to this course object shows at
			// once.
			labelName.Text = c.Name;
		}

		private void menuItemDelete_Click(object sender, EventArgs e)
		{
			FormManager.Forms.MainForm.DeleteCourse(c);
			// Close runs the Closing handler, which unhooks, saves the comments, hides this form
			// and shows the previous one.
			Close();
		}

		private void menuItemMoveToServer_Click(object sender, EventArgs e)
		{
			FormManager.Forms.MainForm.MoveCourseToServer(c);
			// As with Delete, closing returns to the previous form.
			Close();
		}
	}
}
