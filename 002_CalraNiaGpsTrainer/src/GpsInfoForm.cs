/*
 * Shows live GPS satellite positions, signal strengths, status text and a heartbeat blinker, and
 * is kept alive between uses instead of being disposed. ReInitialize starts GPS through the
 * globals and subscribes to the run state's heartbeat, status and position events, and Closing
 * removes those handlers. When shown modelessly, the form hides the form it came from. On close it
 * cancels the close, shows that form again and hides itself. When shown as a dialog, it closes
 * normally.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GeoFramework.Gps;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Summary description for GPSInfoForm.
	/// </summary>
	public class GpsInfoForm : System.Windows.Forms.Form
	{
		private GeoFramework.Controls.SatelliteViewer satelliteViewer1;
		private System.Windows.Forms.StatusBar statusBar1;
		private BlinkerControl blinkerControl1;
		private System.Windows.Forms.Panel panel1;
        private GeoFramework.Controls.SatelliteSignalBar satelliteSignalBar1;

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            GeoFramework.Angle angle1 = new GeoFramework.Angle();
            GeoFramework.Angle angle3 = new GeoFramework.Angle();
            GeoFramework.Angle angle2 = new GeoFramework.Angle();
            this.statusBar1 = new System.Windows.Forms.StatusBar();
            this.blinkerControl1 = new CalraNia.GpsTrainer.BlinkerControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.satelliteSignalBar1 = new GeoFramework.Controls.SatelliteSignalBar();
            this.satelliteViewer1 = new GeoFramework.Controls.SatelliteViewer();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusBar1
            // 
            this.statusBar1.Location = new System.Drawing.Point(0, 272);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.Size = new System.Drawing.Size(240, 22);
            // 
            // blinkerControl1
            // 
            this.blinkerControl1.BackColor = System.Drawing.SystemColors.Window;
            this.blinkerControl1.BlinkerBackColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.blinkerControl1.BlinkerForeColor = System.Drawing.SystemColors.ControlText;
            this.blinkerControl1.Location = new System.Drawing.Point(223, 0);
            this.blinkerControl1.Name = "blinkerControl1";
            this.blinkerControl1.Size = new System.Drawing.Size(16, 16);
            this.blinkerControl1.TabIndex = 2;
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.satelliteSignalBar1);
            this.panel1.Controls.Add(this.satelliteViewer1);
            this.panel1.Controls.Add(this.statusBar1);
            this.panel1.Controls.Add(this.blinkerControl1);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(240, 294);
            // 
            // satelliteSignalBar1
            // 
            this.satelliteSignalBar1.ExcellentSignalFillColor = System.Drawing.Color.LightGreen;
            this.satelliteSignalBar1.ExcellentSignalOutlineColor = System.Drawing.Color.Black;
            this.satelliteSignalBar1.FixColor = System.Drawing.Color.LimeGreen;
            this.satelliteSignalBar1.GoodSignalFillColor = System.Drawing.Color.Green;
            this.satelliteSignalBar1.GoodSignalOutlineColor = System.Drawing.Color.Black;
            this.satelliteSignalBar1.Height = 32;
            this.satelliteSignalBar1.Location = new System.Drawing.Point(21, 223);
            this.satelliteSignalBar1.ModerateSignalFillColor = System.Drawing.Color.Orange;
            this.satelliteSignalBar1.ModerateSignalOutlineColor = System.Drawing.Color.Black;
            this.satelliteSignalBar1.Name = "satelliteSignalBar1";
            this.satelliteSignalBar1.NoSignalFillColor = System.Drawing.Color.Transparent;
            this.satelliteSignalBar1.NoSignalOutlineColor = System.Drawing.Color.Transparent;
            this.satelliteSignalBar1.PoorSignalFillColor = System.Drawing.Color.Red;
            this.satelliteSignalBar1.PoorSignalOutlineColor = System.Drawing.Color.Black;
            this.satelliteSignalBar1.PseudorandomNumberColor = System.Drawing.Color.Black;
            this.satelliteSignalBar1.PseudorandomNumberFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.satelliteSignalBar1.SignalStrengthLabelColor = System.Drawing.Color.Black;
            this.satelliteSignalBar1.SignalStrengthLabelFont = new System.Drawing.Font("Tahoma", 6F, System.Drawing.FontStyle.Regular);
            this.satelliteSignalBar1.Size = new System.Drawing.Size(200, 32);
            this.satelliteSignalBar1.TabIndex = 3;
            this.satelliteSignalBar1.Text = "satelliteSignalBar1";
            this.satelliteSignalBar1.Width = 200;
            // 
            // satelliteViewer1
            // 
            this.satelliteViewer1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.satelliteViewer1.DirectionLabelColor = System.Drawing.Color.Black;
            this.satelliteViewer1.DirectionLabelFont = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.satelliteViewer1.DirectionLabelInterval = angle1;
            this.satelliteViewer1.ExcellentSignalFillColor = System.Drawing.Color.LightGreen;
            this.satelliteViewer1.ExcellentSignalOutlineColor = System.Drawing.Color.Black;
            this.satelliteViewer1.FixColor = System.Drawing.Color.LimeGreen;
            this.satelliteViewer1.GoodSignalFillColor = System.Drawing.Color.Green;
            this.satelliteViewer1.GoodSignalOutlineColor = System.Drawing.Color.Black;
            this.satelliteViewer1.Height = 200;
            this.satelliteViewer1.Location = new System.Drawing.Point(21, 23);
            this.satelliteViewer1.MajorTickColor = System.Drawing.Color.Black;
            this.satelliteViewer1.MajorTickInterval = angle3;
            this.satelliteViewer1.MinorTickColor = System.Drawing.Color.Black;
            this.satelliteViewer1.MinorTickInterval = angle2;
            this.satelliteViewer1.ModerateSignalFillColor = System.Drawing.Color.Orange;
            this.satelliteViewer1.ModerateSignalOutlineColor = System.Drawing.Color.Black;
            this.satelliteViewer1.Name = "satelliteViewer1";
            this.satelliteViewer1.NoSignalFillColor = System.Drawing.Color.Transparent;
            this.satelliteViewer1.NoSignalOutlineColor = System.Drawing.Color.Transparent;
            this.satelliteViewer1.Orientation = GeoFramework.PolarCoordinateOrientation.North;
            this.satelliteViewer1.PoorSignalFillColor = System.Drawing.Color.Red;
            this.satelliteViewer1.PoorSignalOutlineColor = System.Drawing.Color.Black;
            this.satelliteViewer1.PseudorandomNumberColor = System.Drawing.Color.Black;
            this.satelliteViewer1.PseudorandomNumberFont = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Bold);
            this.satelliteViewer1.RotationOrientation = GeoFramework.Controls.RotationOrientation.Ccw;
            this.satelliteViewer1.Size = new System.Drawing.Size(200, 200);
            this.satelliteViewer1.TabIndex = 0;
            this.satelliteViewer1.Width = 200;
            // 
            // GPSInfoForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.panel1);
            this.MinimizeBox = false;
            this.Name = "GPSInfoForm";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.GPSInfoForm_Closing);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form hidden by Show and shown again when this form closes in modeless mode; it may
        /// be null.
        /// </summary>
        Form prevForm = null;
        /// <summary>
        /// True only between ShowDialog and the next Closing; it decides whether Closing really
        /// closes the form or only hides it.
        /// </summary>
        private bool showingDialog = false;

        private GpsInfoForm()
        {
            InitializeComponent();

            // On a square screen the viewer and signal bar shrink to 170 pixels wide and move up
            // so both fit the smaller height.
            if (Utilities.SquareScreen())
            {
				this.satelliteViewer1.Location = new System.Drawing.Point(35, 5);
				this.satelliteViewer1.Size = new Size(170, 170);
                this.satelliteSignalBar1.Location = new Point(35, 176);
                this.satelliteSignalBar1.Size = new Size(170, 32);
            }
            this.Text = Globals.ProgramName;


            // Exceptions raised inside the GPS controls are logged only in debug mode.
            if (Globals.Debug)
            {
                this.satelliteViewer1.ExceptionOccurred +=new GeoFramework.ExceptionEventHandler(satelliteViewer1_ExceptionOccurred);
                this.satelliteSignalBar1.ExceptionOccurred += new GeoFramework.ExceptionEventHandler(satelliteSignalBar1_ExceptionOccurred);
            }
        }

        private void satelliteSignalBar1_ExceptionOccurred(object sender, GeoFramework.ExceptionEventArgs e)
        {
            CalraNia.GpsTrainer.Logging.LogErrors.Log(e.Exception);
        }

        private void satelliteViewer1_ExceptionOccurred(object sender, GeoFramework.ExceptionEventArgs e)
        {
            CalraNia.GpsTrainer.Logging.LogErrors.Log(e.Exception);
        }

        public new void ShowDialog()
        {
            showingDialog = true;

            // Setup runs before the modal loop starts, because ShowDialog blocks until the form
            // closes.
            ReInitialize();
            base.ShowDialog();
        }

        public new void Show(Form thePrevForm)
        {
            prevForm = thePrevForm;
            // This form is shown before the previous one is hidden, so a window stays visible; GPS
            // setup then runs with this form already on screen.
            base.Show();
            if (thePrevForm != null)
                thePrevForm.Hide();
            ReInitialize();
        }

        private void ReInitialize()
        {
            Cursor.Current = Cursors.WaitCursor;
            statusBar1.Text = "";

            // Handlers are added on every ReInitialize, so each show must be matched by a Closing
            // that removes them, or each event would reach the form more than once.
            Globals.StartGps(this);

            Globals.CurrentRunState.GpsHeartbeatEvent += new RunState.GpsHeartbeatEventHandler(runState_GpsHeartbeatEvent);
            Globals.CurrentRunState.StatusChangedEvent += new RunState.StatusChangedEventHandler(runState_StatusChangedEvent);
            Globals.CurrentRunState.PositionChangedEvent += new RunState.PositionChangedEventHandler(runState_PositionChangedEvent);


            Cursor.Current = Cursors.Default;
        }

        private void runState_PositionChangedEvent(GeoFramework.Position d)
        {
            // The status bar shows the latest position text until the next status or position
            // event replaces it.
            statusBar1.Text = d.ToString();
        }

        private void runState_StatusChangedEvent(string s)
        {
            statusBar1.Text = s;
        }

        private void runState_GpsHeartbeatEvent()
        {
            blinkerControl1.Blink();
        }

        private void GPSInfoForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removing through new delegate instances works because delegate equality compares the
            // target and the method.
            Globals.CurrentRunState.GpsHeartbeatEvent -= new RunState.GpsHeartbeatEventHandler(runState_GpsHeartbeatEvent);
            Globals.CurrentRunState.StatusChangedEvent -= new RunState.StatusChangedEventHandler(runState_StatusChangedEvent);
            Globals.CurrentRunState.PositionChangedEvent -= new RunState.PositionChangedEventHandler(runState_PositionChangedEvent);


            // A dialog close goes ahead and clears the flag; a modeless close is cancelled so the
            // same instance can be shown again.
            if (showingDialog)
                showingDialog = false;
            else
            {
                e.Cancel = true;
                if (prevForm != null)
                    prevForm.Show();
                this.Hide();
            }
        }

	}
}
