/*
 * Creates or edits a user's login, password, birth date, sex and racing category. Show loads the
 * given user into the controls through ReInitialize; a null user means a new User and an insert
 * later. The category list holds only categories whose sex matches the Male radio button and is
 * rebuilt whenever that choice changes. Closing is blocked until a category is chosen. It then
 * copies the controls back into the user, inserts or updates it, and hides the form instead of
 * closing it. Input panel changes resize the scrolling background panel to the visible desktop
 * height.
 */
namespace CalraNia.GpsTrainer 
{
    using System;
    using System.Runtime.InteropServices; 
    using Microsoft.WindowsCE.Forms; 
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Data;

    public class UserForm : System.Windows.Forms.Form
    {                
        private System.Windows.Forms.MainMenu mainMenu1;
        /// <summary>
        /// The user being edited; set by ReInitialize and written back when the form closes.
        /// </summary>
        private User u;
        /// <summary>
        /// Chooses between InsertUser and UpdateUser on close.
        /// </summary>
        private bool newUser = false;
        private InputPanel inputPanel1;       
        private System.Windows.Forms.Label labelRacingCategory;       
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Label labelBirthDate;
        private System.Windows.Forms.Panel panelGender;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.RadioButton radioButtonMale;
        private System.Windows.Forms.DateTimePicker dateTimePicker1;
        private System.Windows.Forms.ComboBox comboBoxRacingCategory;
        private System.Windows.Forms.Label labelSignIn;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Panel panelBackground;
              
        /// <summary>
        /// Form shown again when this one hides; it may be null.
        /// </summary>
        private Form prevForm = null; 
        
        public UserForm()
        {
            InitializeComponent();
            this.Text = Globals.ProgramName;
            // u is still null here, so no category is preselected; ReInitialize rebuilds the list
            // for the user.
            AddRacingCategories(u == null ? null : u.RacingCategory);             
            /// Required to compile for CF rather than SP 
            /// There is no designer for the inputpanel and it must be created as a pointer to complete initialization. 
            this.inputPanel1 = new InputPanel();
            // This is detached in Dispose.
            this.inputPanel1.EnabledChanged += new EventHandler(inputPanel1_EnabledChanged);
        }

        /// <summary>
        /// Adds each category whose IsMale matches the Male radio button and selects the one named
        /// cat. If none matches, nothing is selected and closing is blocked until the user picks
        /// one.
        /// </summary>
        private void AddRacingCategories(string cat)
        {
            foreach (RacingCategory racingCategory in RootClass.Root.RacingCategories.Values)
            {
                if (racingCategory.IsMale == radioButtonMale.Checked)
                { 
                    comboBoxRacingCategory.Items.Add(racingCategory);
                    if (racingCategory.Name == cat)
                        comboBoxRacingCategory.SelectedItem = racingCategory; 
                }
            }
        }

        /// <summary>
        /// ReInitialize runs before Show, so the controls already hold the user's values when the
        /// form appears.
        /// </summary>
        public void Show(System.Windows.Forms.Form thePrevForm, User theUser)
        {
            prevForm = thePrevForm;
            theUser = ReInitialize(theUser);
            Show();
            if (thePrevForm != null)
                thePrevForm.Hide();
        }
       
        private User ReInitialize(User theUser)
        {
            // newUser is decided before a null argument is replaced with a new User.
            newUser = theUser == null;
            if (theUser == null)
            {
                theUser = new User();
            }
            // u is set before the radio buttons change, because their CheckedChanged handler reads
            // u.RacingCategory.
            u = theUser;                      
            textBoxName.Text = theUser.Login;
            textBoxPassword.Text = theUser.Password;             
            dateTimePicker1.Value = theUser.BirthDate;
            // The category list is rebuilt from u.RacingCategory for the user's sex, also when the
            // value does not change and CheckedChanged is not raised.
            radioButtonMale.Checked = theUser.IsMale;
            radioButton2.Checked = !theUser.IsMale;                            
            // Called directly because setting Checked to its current value raises no
            // CheckedChanged.
            radioButtonMale_CheckedChanged(this, EventArgs.Empty);
            return theUser;
        }

        /// The form must know about the height of the input panel
        private void textBoxName_GotFocus(object sender, System.EventArgs e)
        {
            // This line never turns the panel off: it stays on if it is already on and is turned
            // on when no hardware keyboard is found.
            inputPanel1.Enabled = inputPanel1.Enabled || !Utilities.HardwareKeyboardPresent();  /// This will cause inputpanel1_EnabledChanged to fire. 
        }

        private void inputPanel1_EnabledChanged(object sender, EventArgs e)
        {
            // panelBackground scrolls, so fitting it to the area above the input panel keeps the
            // lower fields reachable.
            panelBackground.Height = inputPanel1.VisibleDesktop.Height;  
        }

        private void radioButtonMale_CheckedChanged(object sender, System.EventArgs e)
        {
            // Cleared first so that switching sex does not add to the previous list.
            comboBoxRacingCategory.Items.Clear();
            AddRacingCategories(u.RacingCategory);
        }

        private void textBoxName_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Example: "ab" is refused; the text is selected and focus stays on the box.
            int minCharacters = 3;
            if (textBoxName.Text.Length < minCharacters)
            {
                e.Cancel = true;
                textBoxName.Select(0, textBoxName.Text.Length);
                MessageBox.Show("Login must be at least "+ minCharacters + " characters.", "Short Login");
            }                        
        }

        private void textBoxPassword_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            int minCharacters = 3;
            if (textBoxPassword.Text.Length < minCharacters)
            {
                e.Cancel = true;
                textBoxPassword.Select(0, textBoxPassword.Text.Length);
                MessageBox.Show("Password must be at least "+ minCharacters + " characters.", "Short Login");
            }                        
        }
        
        private void UserForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Without a category the user cannot be saved, so the form beeps and stays open.
            if (comboBoxRacingCategory.SelectedItem == null)
            {
                TextToSpeech.Beep();
                e.Cancel = true;
                return;
            }
            else 
            {
                u.Login = textBoxName.Text;
                u.Password = textBoxPassword.Text;     /// The UI will not Validate
                u.BirthDate = dateTimePicker1.Value;
                u.IsMale = radioButtonMale.Checked;
                // Only the category key is stored in the user.
                u.RacingCategoryKey = ((RacingCategory)comboBoxRacingCategory.SelectedItem).Key;
                if (newUser)
                {
                   // A failed insert keeps the form open with the entered values.
                   if (!DataLayer.InsertUser(u))
                   {
                       e.Cancel = true;
                       return;                        
                   }
                }
                else
                {
                    DataLayer.UpdateUser(u);
                }
                // Closing is always cancelled; the form is hidden and can be shown again for
                // another user.
                e.Cancel = true; 
                if (prevForm != null)
                    prevForm.Show();
                this.Hide();             
            }                                             
        }
              
 
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.labelBirthDate = new System.Windows.Forms.Label();
            this.panelGender = new System.Windows.Forms.Panel();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.radioButtonMale = new System.Windows.Forms.RadioButton();
            this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            this.comboBoxRacingCategory = new System.Windows.Forms.ComboBox();
            this.labelRacingCategory = new System.Windows.Forms.Label();
            this.labelSignIn = new System.Windows.Forms.Label();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.panelBackground = new System.Windows.Forms.Panel();
            this.panelGender.SuspendLayout();
            this.panelBackground.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(13, 28);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(210, 21);
            this.textBoxName.TabIndex = 0;
            this.textBoxName.GotFocus += new System.EventHandler(this.textBoxName_GotFocus);
            this.textBoxName.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxName_Validating);
            // 
            // labelBirthDate
            // 
            this.labelBirthDate.Location = new System.Drawing.Point(13, 94);
            this.labelBirthDate.Name = "labelBirthDate";
            this.labelBirthDate.Size = new System.Drawing.Size(100, 16);
            this.labelBirthDate.Text = "Birthdate";
            // 
            // panelGender
            // 
            this.panelGender.Controls.Add(this.radioButton2);
            this.panelGender.Controls.Add(this.radioButtonMale);
            this.panelGender.Location = new System.Drawing.Point(13, 143);
            this.panelGender.Name = "panelGender";
            this.panelGender.Size = new System.Drawing.Size(210, 24);
            // 
            // radioButton2
            // 
            this.radioButton2.Location = new System.Drawing.Point(116, 4);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(100, 20);
            this.radioButton2.TabIndex = 4;
            this.radioButton2.Text = "Female";
            // 
            // radioButtonMale
            // 
            this.radioButtonMale.Checked = true;
            this.radioButtonMale.Location = new System.Drawing.Point(4, 4);
            this.radioButtonMale.Name = "radioButtonMale";
            this.radioButtonMale.Size = new System.Drawing.Size(100, 20);
            this.radioButtonMale.TabIndex = 3;
            this.radioButtonMale.Text = "Male";
            this.radioButtonMale.CheckedChanged += new System.EventHandler(this.radioButtonMale_CheckedChanged);
            // 
            // dateTimePicker1
            // 
            this.dateTimePicker1.CalendarFont = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.dateTimePicker1.Location = new System.Drawing.Point(13, 113);
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.Size = new System.Drawing.Size(210, 22);
            this.dateTimePicker1.TabIndex = 2;
            // 
            // comboBoxRacingCategory
            // 
            this.comboBoxRacingCategory.DisplayMember = "Name";
            this.comboBoxRacingCategory.Location = new System.Drawing.Point(13, 200);
            this.comboBoxRacingCategory.Name = "comboBoxRacingCategory";
            this.comboBoxRacingCategory.Size = new System.Drawing.Size(210, 22);
            this.comboBoxRacingCategory.TabIndex = 5;
            this.comboBoxRacingCategory.ValueMember = "Name";
            // 
            // labelRacingCategory
            // 
            this.labelRacingCategory.Location = new System.Drawing.Point(13, 178);
            this.labelRacingCategory.Name = "labelRacingCategory";
            this.labelRacingCategory.Size = new System.Drawing.Size(100, 20);
            this.labelRacingCategory.Text = "Racing Category";
            // 
            // labelSignIn
            // 
            this.labelSignIn.Location = new System.Drawing.Point(13, 8);
            this.labelSignIn.Name = "labelSignIn";
            this.labelSignIn.Size = new System.Drawing.Size(100, 16);
            this.labelSignIn.Text = "Sign In Name:";
            // 
            // labelPassword
            // 
            this.labelPassword.Location = new System.Drawing.Point(13, 49);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(100, 16);
            this.labelPassword.Text = "Password:";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(13, 69);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(210, 21);
            this.textBoxPassword.TabIndex = 1;
            this.textBoxPassword.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxPassword_Validating);
            // 
            // panelBackground
            // 
            this.panelBackground.AutoScroll = true;
            this.panelBackground.Controls.Add(this.labelBirthDate);
            this.panelBackground.Controls.Add(this.textBoxName);
            this.panelBackground.Controls.Add(this.panelGender);
            this.panelBackground.Controls.Add(this.dateTimePicker1);
            this.panelBackground.Controls.Add(this.comboBoxRacingCategory);
            this.panelBackground.Controls.Add(this.labelRacingCategory);
            this.panelBackground.Controls.Add(this.labelSignIn);
            this.panelBackground.Controls.Add(this.textBoxPassword);
            this.panelBackground.Controls.Add(this.labelPassword);
            this.panelBackground.Location = new System.Drawing.Point(0, 0);
            this.panelBackground.Name = "panelBackground";
            this.panelBackground.Size = new System.Drawing.Size(240, 268);
            // 
            // this
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.panelBackground);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "UserForm";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.UserForm_Closing);
            this.panelGender.ResumeLayout(false);
            this.panelBackground.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        
        protected override void Dispose(bool disposing)
        {
            // Detaches the handler that the constructor attached to the input panel.
            inputPanel1.EnabledChanged -= new EventHandler(inputPanel1_EnabledChanged);
            base.Dispose(disposing);
        }
    }
}
