/*
 * Shows an about screen: a background bitmap chosen by screen shape, drawn stretched over the
 * client area, with revision and build text painted on top. Show records the calling form and
 * hides it, and closing only hides this form and shows the caller again. Clicking the small
 * picture box three or more times flips the global debug flag, repaints and saves settings.
 */
using System;
using Microsoft.WindowsCE.Forms;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using CalraNia.GpsTrainer.Properties;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Display our about window, similar to the form in C#, but fixed.
	/// </summary>
	public class AboutForm : System.Windows.Forms.Form
	{
		#region Fields

		private MainMenu mainMenu1;
		private int count = 0;

		private Bitmap backgroundImage;
		private System.Windows.Forms.Form prevForm = null;
		private System.Windows.Forms.PictureBox pictureBox1;

		#endregion

		#region Constructor

		/// <summary>
		/// The constructor is private, so instances can only be created from within this class.
		/// </summary>
		private AboutForm()
		{
			Cursor.Current = Cursors.WaitCursor;
			Text = Globals.ProgramName;

			InitializeComponent();

			// The square-screen check picks which logo bitmap becomes the painted background.
			if (Utilities.SquareScreen())
				backgroundImage = new Bitmap(Resources.SquareLogin);
			else
				backgroundImage = new Bitmap(Resources.login);

			Cursor.Current = Cursors.Default;
		}

		#endregion

		#region Overrides

		protected override void OnPaint(PaintEventArgs e)
		{
			// The whole bitmap is scaled into ClientRectangle, so its pixel size need not match
			// the client area.
			e.Graphics.DrawImage(backgroundImage, this.ClientRectangle, 0, 0,
				backgroundImage.Width, backgroundImage.Height, GraphicsUnit.Pixel, new System.Drawing.Imaging.ImageAttributes());
			Brush br = new SolidBrush(Color.Black);
			Font boldFont = new Font("Tahoma", 9, FontStyle.Bold);
			Font normalFont = new Font("Tahoma", 9, FontStyle.Regular);
			Font italicFont = new Font("Tahoma", 9, FontStyle.Italic);
			e.Graphics.DrawString("Rev:", normalFont, br, 25, 66);
			e.Graphics.DrawString("Build:", normalFont, br, 25, 95);
			e.Graphics.DrawString("Summit Trail Works", normalFont, br, 25, 134);
			e.Graphics.DrawString(Revision.MajorMinor, boldFont, br, 139, 66);
			e.Graphics.DrawString(Revision.Build, boldFont, br, 139, 95);
			// In debug mode the GeoFramework version and a "Debug" label are drawn as extra lines.
			if (Globals.Debug)
				e.Graphics.DrawString(Revision.GeoFrameworkVersion, boldFont, br, 139, 114);
			if (Globals.Debug)
				e.Graphics.DrawString("Debug", boldFont, br, 139, 25);
			br.Dispose();
			boldFont.Dispose();
			normalFont.Dispose();
			italicFont.Dispose();

			base.OnPaint(e);
		}

		#endregion

		#region Custom

		/// <summary>
		/// Show the form.
		/// </summary>
		public void Show(System.Windows.Forms.Form aPrevForm)
		{
			// Stored before showing, so the Closing handler can bring this form back later.
			prevForm = aPrevForm;
			Reinitialize();
			base.Show();
			if (aPrevForm != null)
				aPrevForm.Hide();
		}

		/// <summary>
		/// (Re)initialize the state of the display and command buttons.
		/// </summary>
		void Reinitialize()
		{
			count = 0;
		}

		#endregion

		#region Button handlers

		private void pictureBox1_Click(object sender, System.EventArgs e)
		{
			count++;
			// The third click toggles debug, and every later click toggles it again until Show
			// resets the count: clicks 1 and 2 do nothing, click 3 turns it on, click 4 turns it
			// off.
			if (count > 2)
			{
				Globals.Debug = !Globals.Debug;
				this.Refresh();
				RunState.WriteSettings();
			}
		}

		private void AboutForm_Closing(object sender, CancelEventArgs e)
		{
			// Cancelling the close keeps the instance alive, so it is hidden and can be shown
			// again.
			e.Cancel = true;
			if (prevForm != null)
				prevForm.Show();
			this.Hide();
		}

		#endregion

		#region Windows Form Generated Code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(25, 19);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(32, 32);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
			// 
			// AboutForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.pictureBox1);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.AboutForm_Closing);
			this.ResumeLayout(false);

		}
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#endregion
	}
}
