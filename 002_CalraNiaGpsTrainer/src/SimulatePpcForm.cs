/*
 * Lets the user pick a .gps file and starts GPS playback from it. Show keeps the calling form and
 * hides it. Choosing a document starts playback, brings the calling form back and hides this one.
 * If the file or path is bad, a message box is shown and this form stays open. A close request is
 * turned into a hide, so the same instance can be shown again.
 */
namespace CalraNia.GpsTrainer 
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using CalraNia.GpsTrainer;

    public class SimulatePpcForm : System.Windows.Forms.Form
    {
        private Microsoft.WindowsCE.Forms.DocumentList documentList1;
        private System.Windows.Forms.MainMenu mainMenu1;
        
        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.documentList1 = new Microsoft.WindowsCE.Forms.DocumentList();
            this.SuspendLayout();
            // 
            // documentList1
            // 
            this.documentList1.Filter = " |*.gps";
            this.documentList1.Location = new System.Drawing.Point(0, 0);
            this.documentList1.Name = "documentList1";
            this.documentList1.Size = new System.Drawing.Size(240, 268);
            this.documentList1.TabIndex = 0;
            this.documentList1.DocumentActivated += new Microsoft.WindowsCE.Forms.DocumentListEventHandler(this.documentList1_DocumentActivated);
            // 
            // SimulatePpcForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.documentList1);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "SimulatePPCForm";
            this.Text = "Form1";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.SimulatePPCForm_Closing);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
        }

        /// <summary>
        /// The form brought back after a file is chosen or the form is closed; it may be null.
        /// </summary>
        private Form prevForm = null; 
        public SimulatePpcForm()
        {
            InitializeComponent();
            Text = "Choose data file";
        }

        public void Show(System.Windows.Forms.Form thePrevForm)
        {
            prevForm = thePrevForm;
            Show();
            if (thePrevForm != null)
                thePrevForm.Hide();
        }

        #region Event Handlers
        private void documentList1_DocumentActivated(object sender, Microsoft.WindowsCE.Forms.DocumentListEventArgs docevent)
        {
            try
            {
                // Playback replaces Globals.Simulate and feeds the shared GPS and run state.
                Globals.Simulate = new Simulate(Globals.Gps, Globals.CurrentRunState, docevent.Path);
                Globals.Simulate.Start(); 
                if (prevForm != null)
                    prevForm.Show();
                this.Hide();
            }

            catch (System.IO.FileNotFoundException )
            {
                MessageBox.Show("Unable to open data file " + docevent.Path);
            }
            
            catch (System.IO.DirectoryNotFoundException )
            {
                MessageBox.Show("Directory not found" );
            }

            catch (System.ArgumentException )
            {
                MessageBox.Show("File name must not be empty");
            }

            catch (System.IO.PathTooLongException )
            {
                MessageBox.Show("Path too long");
            }
        }

        private void SimulatePPCForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The close is cancelled and the form is hidden instead, so it can be reused.
            e.Cancel = true;
            if (prevForm != null)
                prevForm.Show();
            this.Hide();
        }
        #endregion
    }
}
