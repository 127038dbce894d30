/*
 * Compacts the database on one background thread while a second thread moves a progress bar from a
 * time estimate, and keeps the window open until that progress display is done. Load subscribes to
 * the run state's exception event and starts both threads. Start compacts and then sets the shared
 * finished flag; Poll waits on that flag, then shows 100% and sets pollerFinished. The measured
 * seconds per megabyte is saved to settings and feeds the next run's estimate. An exception
 * reported by the run state shows its message and also ends the wait.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Summary description for DatabaseCompactForm.
	/// </summary>
	public class DatabaseCompactForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
    private System.Windows.Forms.ProgressBar progressBar1;
    private System.Windows.Forms.TextBox textBox1;

    /// <summary>
    /// Set by Start when compaction ends or by the exception handler; Poll loops until it is true.
    /// </summary>
    private bool finished = false;
    /// <summary>
    /// Closing is refused until Poll sets this, so the form stays open while the poller still
    /// invokes on it.
    /// </summary>
    private bool pollerFinished = false;

    public DatabaseCompactForm()
    {
        InitializeComponent();

        this.Text = Globals.ProgramName;
    }

    private void DatabaseCompactForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        if (!pollerFinished)
        {
            // The close is cancelled, with a beep, while progress polling is still running.
            e.Cancel = true;
            TextToSpeech.Beep();
        }
        else
            Globals.CurrentRunState.ExceptionEvent -= runState_ExceptionEvent;

    }

		private void Start()
		{

            // Size in megabytes (bytes / 1048576), taken before compacting, so the rate is based
            // on the size before compaction.
            double totSize = (double)DataLayer.DatabaseSize() / 1048576;
            double startTickCount = System.Environment.TickCount;
            DataLayer.Compact();

            // Elapsed milliseconds; for example 20000 ms on 50 MB gives 20000 / (1000 * 50) = 0.4
            // seconds per megabyte.
            startTickCount = Environment.TickCount - startTickCount;
            Globals.CompactDatabaseSecPerMegaByte = startTickCount / (1000 * totSize);
            RunState.WriteSettings();

            finished = true;
      
    }

    private delegate void ProgressHandler(int percentDone);

    private void UpdateProgress(int percentDone)
    {
        progressBar1.Value = percentDone;
    }

    
    private void Done(int percentDone)
    {
        label1.Text = "Finished";
    }

    private void Poll()
    {

        // The estimated duration is the saved rate times the current size, at least 1 second so
        // the percent never divides by zero; 0.4 s/MB on 50 MB gives 20 s.
        double totSize = (double)DataLayer.DatabaseSize() / 1048576;

        // estimate time
        double totTime = Math.Max(Globals.CompactDatabaseSecPerMegaByte * totSize, 1);

        double startTickCount = System.Environment.TickCount;
        double elapsed = 0;
        int percent;
        while (!finished)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(100);
            elapsed = (System.Environment.TickCount - startTickCount) / 1000;
            // Percent grows linearly with elapsed time and is capped at 100, because compaction
            // may outlast the estimate: 5 s of a 20 s estimate gives 25.
            percent = Math.Min((int)(elapsed * 100 / totTime), 100);
 
            // Progress bar updates are marshalled to the UI thread through Invoke.
            this.Invoke(new ProgressHandler(UpdateProgress), percent);
        }

        //Make sure we finish in 100%
        this.Invoke(new ProgressHandler(UpdateProgress), 100);
        //now show text
        this.Invoke(new ProgressHandler(Done), 100);

        pollerFinished = true;
    }

    private void runState_ExceptionEvent(Exception ex)
    {
        textBox1.Visible = true;
        textBox1.Text = ex.Message;
        // Ending the wait lets Poll finish and the form close, even though compaction did not
        // complete normally.
        finished = true;
    }

    private void DatabaseCompactForm_Load(object sender, System.EventArgs e)
    {

        Globals.CurrentRunState.ExceptionEvent += new RunState.ExceptionEventHandler(runState_ExceptionEvent);

        // Both threads run at below-normal priority; Start does the work and Poll only watches the
        // shared flag.
        BackgroundThread.Start(new ThreadStart(this.Start), "Compact Database", ThreadPriority.BelowNormal);
        BackgroundThread.Start(new ThreadStart(this.Poll), "Poll Compact Database", ThreadPriority.BelowNormal);
       
    }
	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(14, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(168, 20);
            this.label1.Text = "Compacting Database";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(14, 62);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(211, 20);
            // 
            // textBox1
            // 
            this.textBox1.AcceptsReturn = true;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Location = new System.Drawing.Point(14, 89);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(211, 125);
            this.textBox1.TabIndex = 0;
            this.textBox1.TabStop = false;
            this.textBox1.Visible = false;
            // 
            // DatabaseCompactForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 214);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.MinimizeBox = false;
            this.Name = "DatabaseCompactForm";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.DatabaseCompactForm_Closing);
            this.Load += new System.EventHandler(this.DatabaseCompactForm_Load);
            this.ResumeLayout(false);

		}
		#endregion

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }
	}
}
