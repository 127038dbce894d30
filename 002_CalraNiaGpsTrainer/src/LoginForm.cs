/*
 * Runs the sign-in screen: on load it reads saved settings, sets up GPS devices and fills in the
 * remembered name and password. On sign in it checks credentials through DataLayer, and offers a
 * database restore when no database exists or the file is missing. A successful sign in saves the
 * settings, makes the returned user current, fills and caches the main form, then hides this form
 * and shows the main form. Run-state event handlers are added on load and after sign in, and
 * removed in Closing. The visible field captions are drawn in OnPaint over a bitmap, because the
 * Label controls are hidden.
 */
namespace CalraNia.GpsTrainer
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Threading;
	using System.Windows.Forms;

	public class LoginForm : System.Windows.Forms.Form
	{
		// Form variables
		private MainMenu mainMenu1;
		/// <summary>
		/// Assigned only after DataLayer.SignIn returns, and used only when currentUser is
		/// non-null.
		/// </summary>
		private MainForm mainForm;
		private Bitmap backgroundImage;
		private InputPanel inputPanel1;
		/// <summary>
		/// Holds the single-instance guard; the field keeps it reachable for the form's lifetime.
		/// </summary>
		private object instance;
		private TextBox textBoxSignIn;
		private Label label2;
		private TextBox textBoxPassword;
		private Label label3;
		private CheckBox checkBoxSavePassword;
		private Button buttonCancel;
		private Button buttonSignIn;
		/// <summary>
		/// Result of the last DataLayer.SignIn attempt; null after an attempt sends
		/// buttonSignIn_Click to its failure branch.
		/// </summary>
		User currentUser = null;

		/// <summary>
		/// Constructor. Initialize form components.
		/// </summary>
		public LoginForm()
		{
			InitializeComponent();
			inputPanel1 = new InputPanel();

			// Ensure a single running instance
			if ( Environment.OSVersion.Platform == PlatformID.WinCE )
				instance = new OneInstanceWce(this);
			else
				instance = new OneInstance(this);

			// The sign-in box's GotFocus handler is attached here instead of in
			// InitializeComponent, so it is wired only after inputPanel1 exists.
			this.textBoxSignIn.GotFocus += new System.EventHandler(this.textBoxSignIn_GotFocus);

			this.Text = Globals.ProgramName;

			if ( Utilities.SquareScreen() )
				backgroundImage = new Bitmap(CalraNia.GpsTrainer.Properties.Resources.SquareLogin);
			else
				backgroundImage = new Bitmap(CalraNia.GpsTrainer.Properties.Resources.login);

			// A thread's Name can be set only once, so it is assigned only when still unnamed.
			if ( string.IsNullOrEmpty(Thread.CurrentThread.Name) )
				Thread.CurrentThread.Name = "gpsTrainer GUI";
		}

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.textBoxSignIn = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.checkBoxSavePassword = new System.Windows.Forms.CheckBox();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonSignIn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// textBoxSignIn
			// 
			this.textBoxSignIn.Location = new System.Drawing.Point(114, 48);
			this.textBoxSignIn.Name = "textBoxSignIn";
			this.textBoxSignIn.Size = new System.Drawing.Size(114, 21);
			this.textBoxSignIn.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.label2.Location = new System.Drawing.Point(15, 89);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(96, 21);
			this.label2.Text = "Password:";
			this.label2.Visible = false;
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(114, 89);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size(114, 21);
			this.textBoxPassword.TabIndex = 1;
			this.textBoxPassword.GotFocus += new System.EventHandler(this.textBoxPassword_GotFocus);
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.label3.Location = new System.Drawing.Point(15, 51);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(95, 21);
			this.label3.Text = "Sign In Name:";
			this.label3.Visible = false;
			// 
			// checkBoxSavePassword
			// 
			this.checkBoxSavePassword.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.checkBoxSavePassword.Location = new System.Drawing.Point(15, 118);
			this.checkBoxSavePassword.Name = "checkBoxSavePassword";
			this.checkBoxSavePassword.Size = new System.Drawing.Size(18, 20);
			this.checkBoxSavePassword.TabIndex = 2;
			this.checkBoxSavePassword.CheckStateChanged += new System.EventHandler(this.checkBoxSavePassword_CheckStateChanged);
			this.checkBoxSavePassword.GotFocus += new System.EventHandler(this.checkBoxSavePassword_GotFocus);
			this.checkBoxSavePassword.LostFocus += new System.EventHandler(this.checkBoxSavePassword_LostFocus_1);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(45, 159);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(72, 20);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			this.buttonCancel.GotFocus += new System.EventHandler(this.buttonCancel_GotFocus);
			this.buttonCancel.LostFocus += new System.EventHandler(this.buttonCancel_LostFocus);
			// 
			// buttonSignIn
			// 
			this.buttonSignIn.Location = new System.Drawing.Point(123, 159);
			this.buttonSignIn.Name = "buttonSignIn";
			this.buttonSignIn.Size = new System.Drawing.Size(72, 20);
			this.buttonSignIn.TabIndex = 4;
			this.buttonSignIn.Text = "Sign In";
			this.buttonSignIn.Click += new System.EventHandler(this.buttonSignIn_Click);
			this.buttonSignIn.GotFocus += new System.EventHandler(this.buttonSignIn_GotFocus);
			this.buttonSignIn.LostFocus += new System.EventHandler(this.buttonSignIn_LostFocus);
			this.buttonSignIn.KeyDown += new System.Windows.Forms.KeyEventHandler(this.buttonSignIn_KeyDown);
			// 
			// LoginForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.buttonSignIn);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.checkBoxSavePassword);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBoxSignIn);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "LoginForm";
			this.Load += new System.EventHandler(this.LoginForm_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.LoginForm_Closing);
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.LoginForm_HelpRequested);
			this.ResumeLayout(false);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		private void LoginForm_Load(object sender, System.EventArgs e)
		{
			// Settings must be read before Globals.SignIn and Globals.SavePassword are used below.
			Globals.CurrentRunState.ReadSettings();

			Globals.CurrentRunState.SpeechChangedEvent += runState_SpeechChangedEvent;

			// Detect Gps devices
			if ( !Globals.IsSimulating )
			{
				// When simulating, no detection runs; an iPaq's integrated receiver is registered
				// directly and detection stops at the first device, otherwise a full scan runs.
				if ( GeoFramework.IO.HewlettPackard.Ipaq.IsSupported )
				{
					GeoFramework.IO.Devices.RegisterGpsDevice(GeoFramework.IO.HewlettPackard.Ipaq.IntegratedGpsDevice);
					GeoFramework.IO.Devices.IsOnlyFirstDeviceDetected = true;;
				}
				else
					GeoFramework.IO.Devices.Detect();
			}

			this.textBoxSignIn.Text = Globals.SignIn;
			// With a saved password, focus goes to the Sign In button so Enter signs in at once
			// through buttonSignIn_KeyDown.
			if ( Globals.SavePassword )
			{
				this.textBoxPassword.Text = Globals.Password;
				RootClass.Root.CurrentUser.Login = this.textBoxSignIn.Text;
				this.buttonSignIn.Focus();
			}
			else
			{
				// With a remembered name but no saved password, focus moves to the password box;
				// an empty name leaves the default focus.
				if ( this.textBoxSignIn.Text.Length != 0 )
					this.textBoxPassword.Focus();
			}
			this.checkBoxSavePassword.Checked = Globals.SavePassword;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			ImageAttributes imgAttr = new ImageAttributes();
			// Equal low and high keys make exactly the checkbox background colour transparent when
			// the bitmap is drawn.
			imgAttr.SetColorKey(checkBoxSavePassword.BackColor, checkBoxSavePassword.BackColor);

			e.Graphics.DrawImage(backgroundImage,
				ClientRectangle,
				0, 0, backgroundImage.Width, backgroundImage.Height,
				GraphicsUnit.Pixel, imgAttr);

			Brush myBrush = new SolidBrush(Color.Black);
			Font myFont = new Font("Tahoma", 9, FontStyle.Bold);

			// paint background text
			// Create draw string

			e.Graphics.DrawString("Sign In Name:", myFont, myBrush, 15, 51);
			// Captions use the hidden labels' coordinates; "Save Password" starts at x 33, which
			// is the checkbox's x of 15 plus its width of 18.
			e.Graphics.DrawString("Password:", myFont, myBrush, 15, 89);
			e.Graphics.DrawString("Save Password", myFont, myBrush, 33, 118);

			myBrush.Dispose();
			myFont.Dispose();
		}

		/// <summary>
		/// Cancel form close handler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			// Cancel clears the current user before closing.
			RootClass.Root.CurrentUser = null;
			this.Close();
		}

		private void buttonSignIn_Click(object sender, System.EventArgs e)
		{
			if ( string.IsNullOrEmpty(textBoxSignIn.Text) )
			{
				MessageBox.Show("Please enter a login", "Sign In", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				return;
			}
			// Controls stay disabled while signing in; only the failure branch re-enables them,
			// and the success branch hides the form instead.
			DisableForm();
			inputPanel1.Enabled = false;

			// Create User
			RootClass.Root.CurrentUser.Login = this.textBoxSignIn.Text;
			RootClass.Root.CurrentUser.Password = this.textBoxPassword.Text;

			if ( DataLayer.DatabaseExists() )
			{
				Cursor.Current = Cursors.WaitCursor;
				try
				{
					// A FileNotFoundException here leads to the restore path below.
					currentUser = DataLayer.SignIn(textBoxSignIn.Text, textBoxPassword.Text);
					mainForm = FormManager.Forms.MainForm;
					Cursor.Current = Cursors.Default;
				}
				catch ( System.IO.FileNotFoundException fnf )
				{
					Cursor.Current = Cursors.Default;
					MessageBox.Show(fnf.Message);

					// No database found - offer to connect and get one.
					MessageBox.Show("Attempting to create or restore database please enable your internet connection - ie. ActiveSync");

					RestoreDatabaseAndLogin();
				}
			}
			else
			{
				DialogResult dr = MessageBox.Show("Attempting to create gpsTrainer database. Please enable your internet connection - ie. ActiveSync",
				                                  "Create Database",
				                                  MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

				// Cancel in the create-database prompt closes the login form without trying to
				// sign in.
				if ( dr == DialogResult.Cancel )
				{
					Close();
					return;
				}

				RestoreDatabaseAndLogin();
			}

			// Reached after any route, so a failed restore also ends here as a failed sign in.
			if ( currentUser == null )
			{
				MessageBox.Show("Sign In failed", "Sign In", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                
                this.textBoxPassword.Text = "";
                EnableForm();
            }
			else
			{
				Cursor.Current = Cursors.WaitCursor;

				// Exception messages are shown only after a successful sign in; Closing removes
				// this handler.
				Globals.CurrentRunState.ExceptionEvent += runState_ExceptionEvent;
				// The password is stored only when Save Password is checked.
				if ( checkBoxSavePassword.Checked )
                {
                    Globals.Password = textBoxPassword.Text;
                }

				Globals.SignIn = textBoxSignIn.Text;
				Globals.SavePassword = checkBoxSavePassword.Checked;
				RunState.WriteSettings();

				RootClass.Root.CurrentUser = currentUser;

				// The main form is filled before caching and before it is shown.
				mainForm.Fill();
				mainForm.FillDropDowns();

				FormManager.CacheForms();

				Cursor.Current = Cursors.Default;

				// Hiding instead of closing skips LoginForm_Closing, so the speech and exception
				// handlers stay attached.
				this.Hide();
				mainForm.Show();
			}
		}

		/// <summary>
		/// Shows the restore dialog modally, disposes it, then retries sign in; a second missing
		/// file only shows the message and leaves currentUser unchanged.
		/// </summary>
		private void RestoreDatabaseAndLogin()
		{
			// If no database create db and login.
			DatabaseRestoreForm dbRestore = new DatabaseRestoreForm();
			dbRestore.ShowDialog();
			dbRestore.Dispose();

			try
			{
				currentUser = DataLayer.SignIn(textBoxSignIn.Text, textBoxPassword.Text);
				mainForm = FormManager.Forms.MainForm;
			}
			catch ( System.IO.FileNotFoundException fnf )
			{
				MessageBox.Show(fnf.Message);
			}
		}

		private void EnableForm()
		{
			this.textBoxPassword.Enabled = true;
			// Focus returns to the cleared password box for a retry.
			this.textBoxPassword.Focus();

			buttonSignIn.Enabled = true;
            buttonCancel.Enabled = true;
            textBoxSignIn.Enabled = true;
		}

		private void DisableForm()
		{
            buttonCancel.Enabled = false;
            this.textBoxPassword.Enabled = false;
            textBoxSignIn.Enabled = false;
            buttonSignIn.Enabled = false;
		}

		/// <summary>
		/// Setup exception handling for output to the user.
		/// </summary>
		/// <param name="ex"></param>
		private void runState_ExceptionEvent(Exception ex)
		{
			MessageBox.Show(ex.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
		}

		// Speech method
		private void runState_SpeechChangedEvent(string word)
		{
			TextToSpeech.InvokeSay(word);
		}

		private void LoginForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Globals.CurrentRunState.ExceptionEvent -= runState_ExceptionEvent;
			Globals.CurrentRunState.SpeechChangedEvent -= runState_SpeechChangedEvent;
		}

		private void textBoxSignIn_GotFocus(object sender, System.EventArgs e)
		{
			// With a saved password, focusing the sign-in box does not raise the input panel.
			if ( !Globals.SavePassword ) // Don't want to see the input panel until the password is entered.
			{
				// The OR keeps the panel on once enabled; it turns on only when no hardware
				// keyboard is present.
				inputPanel1.Enabled = inputPanel1.Enabled || !Utilities.HardwareKeyboardPresent();
			}
		}

		private void textBoxPassword_GotFocus(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = inputPanel1.Enabled || !Utilities.HardwareKeyboardPresent();
		}

		private void LoginForm_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			hlpevent.Handled = true;
			System.Windows.Forms.Help.ShowHelp(this, @"file:\Windows\GpsTrainer.htm");
		}

		private void buttonCancel_GotFocus(object sender, System.EventArgs e)
		{}

		private void buttonSignIn_GotFocus(object sender, System.EventArgs e)
		{
		}

		private void buttonCancel_LostFocus(object sender, System.EventArgs e)
		{
		}

		private void buttonSignIn_LostFocus(object sender, System.EventArgs e)
		{
		}

		private void checkBoxSavePassword_GotFocus(object sender, System.EventArgs e)
		{}

		private void checkBoxSavePassword_LostFocus_1(object sender, System.EventArgs e)
		{}

		private void buttonSignIn_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter on the Sign In button calls the click handler directly; null event args are
			// fine because the handler ignores them.
			if ( e.KeyCode == Keys.Return )
			{
				buttonSignIn_Click(this, null);
				e.Handled = true;
			}
			else
				e.Handled = false;
		}

		private void checkBoxSavePassword_CheckStateChanged(object sender, System.EventArgs e)
		{}
    }
}
