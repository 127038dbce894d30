/*
 * Asks for a new name for a course, starting from its current name. The OK menu item accepts the
 * name only when it is non-empty after trimming, and then sets DialogResult.OK; Cancel sets
 * DialogResult.Cancel. The caller reads the trimmed text from CourseName. The soft input panel is
 * raised when the box gets focus and no hardware keyboard is found, and it is lowered when the
 * dialog closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Dialog that asks for a new course name; OK closes it with DialogResult.OK and the name in
	/// CourseName.
	/// </summary>
	public class ChangeCourseName : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItemOK;
		private System.Windows.Forms.MenuItem menuItemCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxName;
		private InputPanel inputPanel1;

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemOK = new System.Windows.Forms.MenuItem();
			this.menuItemCancel = new System.Windows.Forms.MenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItemOK);
			this.mainMenu1.MenuItems.Add(this.menuItemCancel);
			// 
			// menuItemOK
			// 
			this.menuItemOK.Text = "OK";
			this.menuItemOK.Click += new System.EventHandler(this.menuItemOK_Click);
			// 
			// menuItemCancel
			// 
			this.menuItemCancel.Text = "Cancel";
			this.menuItemCancel.Click += new System.EventHandler(this.menuItemCancel_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(224, 20);
			this.label1.Text = "Course Name";
			// 
			// textBoxName
			// 
			this.textBoxName.Location = new System.Drawing.Point(8, 36);
			this.textBoxName.MaxLength = 128;
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(224, 21);
			this.textBoxName.TabIndex = 0;
			this.textBoxName.GotFocus += new System.EventHandler(this.textBoxName_GotFocus);
			// 
			// ChangeCourseName
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 100);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxName);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "ChangeCourseName";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ChangeCourseName_Closing);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Shared setup that the public constructor reaches through this(). The controls are built
		/// before the input panel and the title are set.
		/// </summary>
		private ChangeCourseName()
		{
			InitializeComponent();
			inputPanel1 = new InputPanel();
			this.Text = Globals.ProgramName;
		}

		/// <summary>
		/// Starts with the course's present name.
		/// </summary>
		public ChangeCourseName(Course c) : this()
		{
			textBoxName.Text = c.Name;
		}

		/// <summary>
		/// The name entered, trimmed.
		/// </summary>
		public string CourseName
		{
			get { return textBoxName.Text.Trim(); }
		}

		private void textBoxName_GotFocus(object sender, System.EventArgs e)
		{
			// The OR keeps a panel that is already up raised. Otherwise the panel is raised only
			// when no hardware keyboard is detected, and this handler never lowers it.
			inputPanel1.Enabled = inputPanel1.Enabled || !Utilities.HardwareKeyboardPresent();
		}

		/// <summary>
		/// An empty name is refused.
		/// </summary>
		private void menuItemOK_Click(object sender, System.EventArgs e)
		{
			// The trimmed value is tested, so a name made only of spaces counts as empty. The
			// dialog then stays open and only beeps.
			if (CourseName.Length == 0)
			{
				TextToSpeech.Beep();
				return;
			}
			DialogResult = DialogResult.OK;
		}

		private void menuItemCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void ChangeCourseName_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The panel is lowered here so it is not left raised after the dialog has gone.
			inputPanel1.Enabled = false;
		}
	}
}
