/*
 * A form that relays spoken run-status messages between two devices over TCP port 8001. In
 * transmit mode it connects to the typed address and writes every line raised by the current run
 * state's speech event. In receive mode a background thread listens, reads lines and hands each
 * one to the UI thread with Invoke, where it is spoken and shown in the status bar. The line EOS
 * ends a session on either side: the transmitter sends it when stopped, and the receiver treats
 * it, or a read failure, as the signal to reset the form. The Stop handler shares the stream and
 * listener fields with the receive thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Net;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Summary description for RemoteDisplay.
	/// </summary>
	public class RemoteDisplay : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Button buttonReceiver;
		private System.Windows.Forms.Button buttonTransmitter;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.TextBox textBoxTxmtIP;
		private System.Windows.Forms.Button buttonStop;
		private System.Windows.Forms.TextBox textBoxRcvrIp;

		protected override void Dispose( bool disposing )
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}


		private System.ComponentModel.IContainer components = null;

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.buttonReceiver = new System.Windows.Forms.Button();
			this.buttonTransmitter = new System.Windows.Forms.Button();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.textBoxTxmtIP = new System.Windows.Forms.TextBox();
			this.buttonStop = new System.Windows.Forms.Button();
			this.textBoxRcvrIp = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// buttonReceiver
			// 
			this.buttonReceiver.Location = new System.Drawing.Point(30, 49);
			this.buttonReceiver.Name = "buttonReceiver";
			this.buttonReceiver.Size = new System.Drawing.Size(86, 20);
			this.buttonReceiver.TabIndex = 0;
			this.buttonReceiver.Text = "Receiver";
			this.buttonReceiver.Click += new System.EventHandler(this.buttonReceiver_Click);
			// 
			// buttonTransmitter
			// 
			this.buttonTransmitter.Location = new System.Drawing.Point(30, 92);
			this.buttonTransmitter.Name = "buttonTransmitter";
			this.buttonTransmitter.Size = new System.Drawing.Size(86, 20);
			this.buttonTransmitter.TabIndex = 2;
			this.buttonTransmitter.Text = "Transmit To";
			this.buttonTransmitter.Click += new System.EventHandler(this.buttonTransmitter_Click);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 246);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(240, 22);
			// 
			// textBoxTxmtIP
			// 
			this.textBoxTxmtIP.Location = new System.Drawing.Point(122, 92);
			this.textBoxTxmtIP.Name = "textBoxTxmtIP";
			this.textBoxTxmtIP.Size = new System.Drawing.Size(100, 21);
			this.textBoxTxmtIP.TabIndex = 3;
			this.textBoxTxmtIP.Text = "203.0.113.10";
			// 
			// buttonStop
			// 
			this.buttonStop.Enabled = false;
			this.buttonStop.Location = new System.Drawing.Point(30, 135);
			this.buttonStop.Name = "buttonStop";
			this.buttonStop.Size = new System.Drawing.Size(86, 20);
			this.buttonStop.TabIndex = 4;
			this.buttonStop.Text = "Stop";
			this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
			// 
			// textBoxRcvrIp
			// 
			this.textBoxRcvrIp.Location = new System.Drawing.Point(122, 49);
			this.textBoxRcvrIp.Name = "textBoxRcvrIp";
			this.textBoxRcvrIp.Size = new System.Drawing.Size(100, 21);
			this.textBoxRcvrIp.TabIndex = 1;
			this.textBoxRcvrIp.Text = "203.0.113.10";
			// 
			// RemoteDisplay
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.textBoxRcvrIp);
			this.Controls.Add(this.buttonStop);
			this.Controls.Add(this.textBoxTxmtIP);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.buttonTransmitter);
			this.Controls.Add(this.buttonReceiver);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "RemoteDisplay";
			this.Text = "RemoteDisplay";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.RemoteDisplay_Closing);
			this.Load += new System.EventHandler(this.RemoteDisplay_Load);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// sw and tcpclnt are set only in transmit mode; sr, listener, listenThread and ipAddress
		/// belong to receive mode.
		/// </summary>
		StreamWriter sw = null;
		TcpClient tcpclnt = null;
		StreamReader sr = null;
		TcpListener listener = null;
		Thread listenThread = null;
		IPAddress ipAddress = null;
		/// <summary>
		/// Only buttonStop_Click takes this lock; the receive loop does not.
		/// </summary>
		object lockObject = new object();

		public RemoteDisplay()
		{
			InitializeComponent();

			// Prefills the receiver box with the first address this device's name resolves to; the
			// user may replace it before listening.
			textBoxRcvrIp.Text = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString();

		}

		// Transmit/Receive methods
		delegate void UpdateStatusDelegate(string status);

		/// <summary>
		/// Runs on the UI thread. EOS resets the form. Other text is spoken, unless it is one of
		/// the Listening or Connection notices posted by Start. Every message, EOS included, then
		/// ends up in the status bar.
		/// </summary>
		void UpdateStatus(string status)
		{
			if(status == "EOS") ResetForm();
			else if(!status.StartsWith("Listening") && !status.StartsWith("Connection"))
			{
				TextToSpeech.Say(status);
			}
			statusBar1.Text = status;
		}

		public void Start()
		{
			Socket sock = null;
			NetworkStream ns = null;
			string theString;

			try
			{
				// ipAddress must already be parsed when this thread starts, and the listener binds
				// only that local address.
				listener = new TcpListener(ipAddress,
					8001);
				listener.Start();
				Invoke(new UpdateStatusDelegate(this.UpdateStatus), new object[]{"Listening on " + listener.LocalEndpoint});
				// Blocks until a transmitter connects; one connection is served per start.
				sock = listener.AcceptSocket();
				Invoke(new UpdateStatusDelegate(this.UpdateStatus), new object[] { "Connection accepted from " + sock.RemoteEndPoint });
				ns = new NetworkStream(sock, true);
				sr = new System.IO.StreamReader(ns);
				while(true)
				{
					theString = null;
					// Read without lockObject, so that Stop can close the reader in the middle of a
					// ReadLine.
					try
					{
						theString = sr.ReadLine();
					}
					catch(IOException)
					{
						// An IOException from the read is handled like a received EOS, so the loop
						// ends and the form resets.
						theString = "EOS";
					}
					Invoke(new UpdateStatusDelegate(this.UpdateStatus), new object[] { theString });
					if(theString == "EOS") break;
				}   
			}
			catch(Exception)
			{
				// Any other failure still posts EOS to reset the form, and a failure of that
				// Invoke is swallowed as well.
				try
				{
					Invoke(new UpdateStatusDelegate(this.UpdateStatus), new object[] { "EOS" });
				}
				catch(Exception)
				{
				}
			}
			finally
			{
				// Cleanup runs on this thread whatever the exit path; stopping the listener frees
				// port 8001 for the next Receiver click.
				if(sock != null) sock.Close();
				if(ns != null) ns.Close();
				if(sr != null)	sr.Close();
				if(listener != null) listener.Stop();
			}

		}

		private void buttonReceiver_Click(object sender, System.EventArgs e)
		{
			buttonReceiver.Enabled = false;
			buttonTransmitter.Visible = false;
			textBoxTxmtIP.Visible = false;
			textBoxRcvrIp.Enabled = false;
			buttonStop.Enabled = true;
			// A malformed address throws FormatException before any thread starts, and the
			// controls are restored.
			try
			{
				ipAddress = IPAddress.Parse(textBoxRcvrIp.Text);
				listenThread = BackgroundThread.Start(new ThreadStart(Start), "RemoteDisplayReceiver");
			}
			catch(FormatException ex)
			{
				statusBar1.Text = "Error..... " + ex.Message;
				buttonReceiver.Enabled = true;
				buttonTransmitter.Visible = true;
				textBoxTxmtIP.Visible = true;
				textBoxRcvrIp.Enabled = true;
			}
		}

		private void buttonTransmitter_Click(object sender, System.EventArgs e)
		{
			buttonReceiver.Visible = false;
			buttonTransmitter.Enabled = false;
			textBoxTxmtIP.Enabled = false;
			textBoxRcvrIp.Visible = false;
			buttonStop.Enabled = true;

			// The subscription comes before the connect, so a failed connect must unsubscribe
			// again, as the catch does. While sw is still null, the handler writes nothing.
			Globals.CurrentRunState.SpeechChangedEvent += new RunState.SpeechEventHandler(CurrentRunState_SpeechChangedEvent);
			try
			{
				tcpclnt = new TcpClient();
				statusBar1.Text = "Connecting.....";
				tcpclnt.Connect(IPAddress.Parse(textBoxTxmtIP.Text), 8001);
				statusBar1.Text = "Connected";
				tcpclnt.NoDelay = true;
				sw = new System.IO.StreamWriter(tcpclnt.GetStream());
				sw.AutoFlush = true;
			}
			catch(Exception ex)
			{
				Globals.CurrentRunState.SpeechChangedEvent -= new RunState.SpeechEventHandler(CurrentRunState_SpeechChangedEvent);
				statusBar1.Text = "Error..... " + ex.Message;
				buttonReceiver.Visible = true;
				textBoxTxmtIP.Enabled = true;
				textBoxRcvrIp.Visible = true;
				// Re-enabled only after a failure; once connected, Stop resets the form.
				buttonTransmitter.Enabled = true;
			}
		}

		/// <summary>
		/// Each message goes out as one line, sent at once because AutoFlush is on.
		/// </summary>
		private void CurrentRunState_SpeechChangedEvent(string myString)
		{
			if(sw != null) sw.WriteLine(myString);
		}

		private void buttonStop_Click(object sender, System.EventArgs e)
		{
			// Handles both modes. The transmitter unsubscribes and sends EOS before closing its
			// writer. The receiver has its reader and listener closed so that its blocked thread
			// can finish.
			buttonStop.Enabled = false;
			lock(lockObject)
			{
				if(sw != null)
				{
					Globals.CurrentRunState.SpeechChangedEvent -= new RunState.SpeechEventHandler(CurrentRunState_SpeechChangedEvent);
					try
					{
						sw.WriteLine("EOS");
					}
					finally
					{
						sw.Close();
						sw = null;
					}
				}
				if(sr != null) sr.Close();
				try
				{
					if(listener != null) listener.Stop();
				}
				catch(SocketException)
				{
				}
				try
				{
					// Waits for the listener thread to finish, handling its Invoke calls meanwhile so
					// that neither thread waits on the other.
					if(listenThread != null) while(!listenThread.Join(100)) Application.DoEvents();
				}
				catch(ThreadStateException)
				{
				}
				if(tcpclnt != null)	tcpclnt.Close();
			}
			ResetForm();
		}

		Form prevForm;
		/// <summary>
		/// Keeps the calling form and hides it, so that closing this form shows it again.
		/// </summary>
		public void Show(Form thePrevForm)
		{
			this.prevForm = thePrevForm;
			ReInitialize();
			this.Show();
			if(thePrevForm != null)	thePrevForm.Hide();
		}
		static void ReInitialize()
		{
		}
		private void ResetForm()
		{
			buttonReceiver.Enabled = true;
			buttonReceiver.Visible = true;
			buttonTransmitter.Enabled = true;
			buttonTransmitter.Visible = true;
			textBoxTxmtIP.Enabled = true;
			textBoxRcvrIp.Enabled = true;
			textBoxTxmtIP.Visible = true;
			textBoxRcvrIp.Visible = true;
			statusBar1.Text = "";
			buttonStop.Enabled = false;
		}

		/// <summary>
		/// Closing is cancelled: the form is only hidden and the previous form shown, so this
		/// instance and any open connection remain.
		/// </summary>
		private void RemoteDisplay_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(prevForm != null) prevForm.Show();
			e.Cancel = true;
			this.Hide();
		}

		private void RemoteDisplay_Load(object sender, System.EventArgs e)
		{
		
		}

	}
}
