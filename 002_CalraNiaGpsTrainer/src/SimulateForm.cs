/*
 * A small reusable form that picks a recorded GPS file and starts a simulation from it. A text box
 * holds the path and defaults to "pathIn.gps" under the program's data path. The File button can
 * replace the path through an open-file dialog. Start builds a Simulate over the shared GPS and
 * run state and starts it. Closing the form hides it and shows the form it was opened from, so the
 * same instance can be shown again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO ;

namespace CalraNia.GpsTrainer
{
	public class SimulateForm : Form
	{

	

		private System.Windows.Forms.Button buttonSimFile;
		private System.Windows.Forms.TextBox textBoxSimFile;

		private System.Windows.Forms.Button buttonStartSim;


		private System.Windows.Forms.OpenFileDialog openFileDialog1;

		private System.Windows.Forms.MainMenu mainMenu1;
		private void InitializeComponent()
		{
			mainMenu1 = new System.Windows.Forms.MainMenu();
			buttonSimFile = new System.Windows.Forms.Button();
			textBoxSimFile = new System.Windows.Forms.TextBox();
			buttonStartSim = new System.Windows.Forms.Button();
			openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			SuspendLayout();
			
			buttonSimFile.Location = new System.Drawing.Point(13, 13);
			buttonSimFile.Name = "buttonSimFile";
			buttonSimFile.Size = new System.Drawing.Size(40, 20);
			buttonSimFile.TabIndex = 0;
			buttonSimFile.Text = "File";
			buttonSimFile.Click += new System.EventHandler(buttonSimFile_Click);
			
			textBoxSimFile.Location = new System.Drawing.Point(12, 40);
			textBoxSimFile.Multiline = true;
			textBoxSimFile.Name = "textBoxSimFile";
			textBoxSimFile.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			textBoxSimFile.Size = new System.Drawing.Size(216, 53);
			textBoxSimFile.TabIndex = 1;
			
			buttonStartSim.Location = new System.Drawing.Point(86, 112);
			buttonStartSim.Name = "buttonStartSim";
			buttonStartSim.Size = new System.Drawing.Size(72, 20);
			buttonStartSim.TabIndex = 2;
			buttonStartSim.Text = "Start";
			buttonStartSim.Click += new System.EventHandler(buttonStartRaceSim_Click);
			
			AutoScaleDimensions = new System.Drawing.SizeF(96, 96);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			ClientSize = new System.Drawing.Size(240, 268);
			Controls.Add(buttonSimFile);
			Controls.Add(textBoxSimFile);
			Controls.Add(buttonStartSim);
			Menu = mainMenu1;
			MinimizeBox = false;
			Name = "SimulateForm";
			Closing += new System.ComponentModel.CancelEventHandler(SimulateForm_Closing);
			ResumeLayout(false);
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		/// <summary>
		/// Set by Show(Form) and shown again when this form closes; it stays null when the form is
		/// shown any other way.
		/// </summary>
		System.Windows.Forms.Form prevForm = null;
	
		public SimulateForm()
		{
			InitializeComponent();

			Name = Globals.ProgramName;
			textBoxSimFile.Text = Utilities.GetPath + "pathIn.gps";
			openFileDialog1.InitialDirectory = Utilities.GetPath;		
		}

		

		/// <summary>
		/// The chosen name is copied only when the dialog is answered OK; a cancel keeps the box.
		/// </summary>
		private void buttonSimFile_Click(object sender, System.EventArgs e)
		{
			try{
				if (openFileDialog1.ShowDialog() == DialogResult.OK)
					textBoxSimFile.Text = openFileDialog1.FileName;
			}catch(System.Threading.ThreadStateException){
				MessageBox.Show("File Dialog doesn't work in Debug Mode");
			}
		}

		private void buttonStartRaceSim_Click(object sender, System.EventArgs e)
		{
			// Disabled while the simulation is built, so a second click cannot start another one;
			// every handled failure turns it back on.
			buttonStartSim.Enabled = false;
			
			try{
				Globals.Simulate = new Simulate(Globals.Gps,Globals.CurrentRunState,textBoxSimFile.Text);
				Globals.Simulate.Start();		
				// Close raises Closing, which only hides the form, so the button is re-enabled for
				// the next time the form is shown.
				Close();
				buttonStartSim.Enabled = true;
			}catch(FileNotFoundException){
				MessageBox.Show("Data file not found");
				buttonStartSim.Enabled = true;

			}catch(DirectoryNotFoundException){
				MessageBox.Show("Directory not found");
				buttonStartSim.Enabled = true;

			}catch(ArgumentException){
				MessageBox.Show("File name must not be empty");
				buttonStartSim.Enabled = true;

			}catch(PathTooLongException){
				MessageBox.Show("Path too long");
				buttonStartSim.Enabled = true;
			}catch(IOException){
				MessageBox.Show("IO Exception");
				buttonStartSim.Enabled = true;
			}
		}
	

		public void Show(System.Windows.Forms.Form thePrevForm)
		{
			prevForm = thePrevForm;
			Show();
		
			if(thePrevForm!=null)
				thePrevForm.Hide();
		}

		

		private void SimulateForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling the close keeps this instance alive, and it is hidden instead.
			e.Cancel = true;

			if(prevForm!=null)
				prevForm.Show();
			this.Hide();
		}
	}
}
