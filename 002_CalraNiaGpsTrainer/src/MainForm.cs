/*
 * Shows the user's courses as a scrollable table and handles the menu commands that create,
 * rename, delete, move, race and train on them. Each row has the course name, a drop-down of
 * recorded race times, and the value of the chosen sort column. The constructor starts a
 * background load of the course data, and Fill takes the same lock, so rows are built only from
 * loaded data. Most changes go through ReInitialize, which recreates every designer control and
 * menu, restores the header selections, rebuilds the rows with Fill and highlights the selected
 * course again. A one-second timer polls the run state and enables the GPS-dependent menu items
 * once GPS is ready.
 */
using PocketPCDropDown;
using System;
using System.Globalization;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Timers;
using System.Threading;
using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;
using System.Collections.Generic;

namespace CalraNia.GpsTrainer
{
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Lets CheckForGps run EnableGpsMenuItems through Invoke on the start form's thread.
		/// </summary>
		private delegate void EnableGpsMenuItemsEventHandler();

		private System.Windows.Forms.ContextMenu contextMenuCourse;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItemNewCourse;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItemGpsInfo;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.ContextMenu contextMenuTimes;
		private System.Windows.Forms.MenuItem menuItemRace;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.Label labelMiddleOfHeader;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.MenuItem menuItem13;
		private System.Windows.Forms.MenuItem menuItem14;
		private System.Windows.Forms.MenuItem menuItem16;
		private System.Windows.Forms.MenuItem menuItem18;
		private System.Windows.Forms.MenuItem menuItem19;
		private System.Windows.Forms.MenuItem menuItem22;
		private System.Windows.Forms.MenuItem menuItem23;
		private System.Windows.Forms.MenuItem menuItem24;
		private System.Windows.Forms.MenuItem menuItem25;
		private System.Windows.Forms.MenuItem menuItem15;
		private System.Windows.Forms.MenuItem menuItem21;
		private System.Windows.Forms.MenuItem menuItem27;
		private System.Windows.Forms.MenuItem menuItem28;
		private System.Windows.Forms.MenuItem menuItemEditUser;
		private System.Windows.Forms.MenuItem menuItemTrain;
		private PocketPCDropDown.PocketPCDropDown pocketPCDropDownShow;
		private PocketPCDropDown.PocketPCDropDown sortByDropDown;
		private System.Windows.Forms.MenuItem menuItem17;
		private System.Windows.Forms.MenuItem menuItem26;
		/// <summary>
		/// Polls CheckForGps once a second from the time the form loads. It is disposed and set to
		/// null once GPS menus become available.
		/// </summary>
		private System.Windows.Forms.Timer timer1 = new System.Windows.Forms.Timer();
        /// <summary>
        /// Guards the course data and the row table. Start holds it while loading, and Fill,
        /// RefreshSortColumn and EnableGpsMenuItems take it too. It is re-entrant on one thread, so
        /// RefreshSortColumn can call ReInitialize, which calls Fill, without blocking.
        /// </summary>
        private Object syncObject = new Object();
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItemExport;
		private System.Windows.Forms.MenuItem menuItemExit;
		private System.Windows.Forms.MenuItem menuItemImport;
		/// <summary>
		/// Highlighted row, or null. After ReInitialize disposes the old controls it still points
		/// at the old entry until Select(Guid) swaps in the new row for the same course id.
		/// </summary>
		private TableEntry selectedItem;
        /// <summary>
        /// Maps each shown course's CourseId (a Guid) to its TableEntry row. Fill replaces it on
        /// every rebuild, so entries from earlier rebuilds are never found here.
        /// </summary>
        Hashtable courseTable = new Hashtable();
		/// <summary>
		/// Set by the background thread once it holds syncObject. The constructor spins on it.
		/// </summary>
		private bool started = false;
		/// <summary>
		/// True while ReInitialize runs, so a nested call made during the rebuild returns at once
		/// instead of recreating the controls again.
		/// </summary>
		private bool enterReinit = false;
		private System.Windows.Forms.MenuItem menuItemRemoteDisplay;
        /// <summary>
        /// Pixels kept for the menu bar when panel2's height is worked out from the visible
        /// desktop.
        /// </summary>
        const int MENU_HEIGHT = 26;
        private System.Windows.Forms.MainMenu mainMenu1;
        /// <summary>
        /// Category whose courses are listed. Null lists every course, which is what choosing the
        /// "All" entry in the Show drop-down sets.
        /// </summary>
        private CourseCategory courseCategory;
        
        private InputPanel inputPanel1;
		/// <summary>
		/// The order matters. InitializeComponent creates the GPS-gated items disabled, so
		/// EnableGpsMenuItems must follow it, and the menu items built in code need the designer
		/// menus to exist.
		/// </summary>
		private MainForm()
		{			
			timer1.Tick += new EventHandler(CheckForGps);
			timer1.Interval = 1000;
			Width = Utilities.ScreenWidth();
			BackColor = SystemColors.Window;
			InitializeComponent();
			panel2.Width = Utilities.ScreenWidth();
			EnableGpsMenuItems();
			AddImportMenu();
			AddExportMenu();
			AddRemoteDisplayMenu();
			AddExitMenu();
			
			inputPanel1 = new InputPanel();
            inputPanel1.EnabledChanged += new EventHandler(inputPanel1_EnabledChanged);

			pocketPCDropDownShow.ListBox.ValueMember = "Name";

			// The course data is loaded on a background thread while the constructor waits below.
			// Because started is set only after that thread holds syncObject, any later call that
			// locks syncObject, such as Fill, waits until FillRoot has finished.
			BackgroundThread.Start(new ThreadStart(Start), "Fill Root", ThreadPriority.Normal);

			int ticks = 0;
			while (!started)
			{
				ticks++;
				System.Threading.Thread.Sleep(100);
			}
		}

        /// <summary>
        /// Shrinks or grows the course panel when the soft input panel is shown or hidden. Example:
        /// a visible desktop of 268 pixels with the 16-pixel header gives 268 - 16 - 26 = 226
        /// pixels.
        /// </summary>
        void inputPanel1_EnabledChanged(object sender, EventArgs e)
        {
            panel2.Height = inputPanel1.VisibleDesktop.Height - labelMiddleOfHeader.Height - MENU_HEIGHT;
        }

		void Start()
		{
			lock(syncObject)
			{
				started = true;
				RootClass.FillRoot();
			}

		}
		/// <summary>
		/// Called after any change to the data, the sort or the filter. It rebuilds the whole form
		/// instead of patching rows, so new ordering and filtering show up.
		/// </summary>
		void ReInitialize()
		{
			if (enterReinit) return;
			enterReinit = true;

			// These indexes are read from the old drop-downs before they are replaced. They are
			// restored by position, which relies on FillDropDowns adding the items in the same
			// order every time.
			int saveSortByIndex = sortByDropDown.ListBox.SelectedIndex;
			int saveShowIndex = pocketPCDropDownShow.ListBox.SelectedIndex;

			// The old controls and menus are disposed once the event that led here has returned,
			// since it may have come from one of them.
			Control[] oldControls = new Control[Controls.Count];
			Controls.CopyTo(oldControls, 0);
			Menu[] oldMenus = { mainMenu1, contextMenuCourse, contextMenuTimes };
			this.Controls.Clear();
			// Creates a fresh set of menus and controls. Everything added to the menus in code,
			// and all drop-down items, must therefore be added again below.
			InitializeComponent();
			BeginInvoke(new EventHandler(delegate
			{
				foreach (Control c in oldControls) c.Dispose();
				foreach (Menu m in oldMenus) m.Dispose();
			}), new object[] { this, EventArgs.Empty });
			panel2.Width = Utilities.ScreenWidth();
			// The recreated GPS items start disabled in InitializeComponent, so their state has to
			// be applied again from the run state.
			EnableGpsMenuItems();
			AddImportMenu();
			AddExportMenu();
			AddRemoteDisplayMenu();
			AddExitMenu();
			pocketPCDropDownShow.ListBox.ValueMember = "Name";
			FillDropDowns();
			// An index of -1 means nothing was chosen. For the Show drop-down, the "Show" caption
			// is then put back instead.
			if (saveSortByIndex >= 0) sortByDropDown.ListBox.SelectedIndex = saveSortByIndex;
			if (saveShowIndex >= 0) pocketPCDropDownShow.ListBox.SelectedIndex = saveShowIndex;
            else
            {
                pocketPCDropDownShow.DefaultLabel = "Show";
                pocketPCDropDownShow.Refresh();
            }
			Fill();

			// Fill has just added a row for every course in this same list, so each lookup finds
			// an entry.
			foreach (Course c in RootClass.Root.CourseList(courseCategory))
			{
				TableEntry t = (TableEntry)courseTable[c.CourseId];
				t.sortByLabel.Text = GetFieldValue(c);
			}

			// Finds the new row for the previously selected course by id. If that course is no
			// longer listed, the lookup gives null and Select clears selectedItem.
			if (selectedItem != null) Select(selectedItem.c.CourseId);
			enterReinit = false;
			Activate();
		}

        /// <summary>
        /// The Exit item is added only when the platform is not Windows CE. Elsewhere, closing the
        /// form hides it (see MainForm_Closing).
        /// </summary>
        void AddExitMenu()
        {
            if (System.Environment.OSVersion.Platform != PlatformID.WinCE)
            {
                menuItemExit = new MenuItem();
                menuItemExit.Text = "Exit";
                menuItemExit.Click += new EventHandler(menuItemExit_Click);
                this.mainMenu1.MenuItems.Add(menuItemExit);
            }
        }

        /// <summary>
        /// Appended to the Tools &gt; Data submenu after the designer's Synchronize, Compact and
        /// Restore items. Like the other Add*Menu methods, it has to run after every
        /// InitializeComponent.
        /// </summary>
        void AddExportMenu()
        {
            menuItemExport = new MenuItem();
            menuItemExport.Text = "Export";
            menuItemExport.Click += new EventHandler(menuItemExport_Click);
            this.menuItem22.MenuItems.Add(menuItemExport);
        }

        void AddImportMenu()
        {
            menuItemImport = new MenuItem();
            menuItemImport.Text = "Import";
            menuItemImport.Click += new EventHandler(menuItemImport_Click);
            this.menuItem22.MenuItems.Add(menuItemImport);
        }


        /// <summary>
        /// Added to the Tools menu only when Globals.Debug is set.
        /// </summary>
        void AddRemoteDisplayMenu()
        {
            if (Globals.Debug)
            {
                menuItemRemoteDisplay = new MenuItem();
                menuItemRemoteDisplay.Text = "Remote Display";
                menuItemRemoteDisplay.Click += new EventHandler(menuItemRemoteDisplay_Click);
                this.menuItem11.MenuItems.Add(menuItemRemoteDisplay);
            }
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItemNewCourse = new System.Windows.Forms.MenuItem();
            this.menuItem16 = new System.Windows.Forms.MenuItem();
            this.menuItem21 = new System.Windows.Forms.MenuItem();
            this.menuItem27 = new System.Windows.Forms.MenuItem();
            this.menuItem28 = new System.Windows.Forms.MenuItem();
            this.menuItemEditUser = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItemGpsInfo = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.menuItem12 = new System.Windows.Forms.MenuItem();
            this.menuItem13 = new System.Windows.Forms.MenuItem();
            this.menuItem14 = new System.Windows.Forms.MenuItem();
            this.menuItem22 = new System.Windows.Forms.MenuItem();
            this.menuItem23 = new System.Windows.Forms.MenuItem();
            this.menuItem24 = new System.Windows.Forms.MenuItem();
            this.menuItem25 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.contextMenuCourse = new System.Windows.Forms.ContextMenu();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItemTrain = new System.Windows.Forms.MenuItem();
            this.menuItem15 = new System.Windows.Forms.MenuItem();
            this.menuItem17 = new System.Windows.Forms.MenuItem();
            this.panel2 = new System.Windows.Forms.Panel();
            this.contextMenuTimes = new System.Windows.Forms.ContextMenu();
            this.menuItemRace = new System.Windows.Forms.MenuItem();
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItem18 = new System.Windows.Forms.MenuItem();
            this.menuItem19 = new System.Windows.Forms.MenuItem();
            this.menuItem26 = new System.Windows.Forms.MenuItem();
            this.labelMiddleOfHeader = new System.Windows.Forms.Label();
            this.pocketPCDropDownShow = new PocketPCDropDown.PocketPCDropDown();
            this.sortByDropDown = new PocketPCDropDown.PocketPCDropDown();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem3);
            this.mainMenu1.MenuItems.Add(this.menuItem21);
            this.mainMenu1.MenuItems.Add(this.menuItem5);
            this.mainMenu1.MenuItems.Add(this.menuItem11);
            // 
            // menuItem3
            // 
            this.menuItem3.MenuItems.Add(this.menuItemNewCourse);
            this.menuItem3.MenuItems.Add(this.menuItem16);
            this.menuItem3.Text = "New";
            // 
            // menuItemNewCourse
            // 
            this.menuItemNewCourse.Enabled = false;
            this.menuItemNewCourse.Text = "Course";
            this.menuItemNewCourse.Click += new System.EventHandler(this.menuItemNewCourse_Click);
            // 
            // menuItem16
            // 
            this.menuItem16.Text = "User";
            this.menuItem16.Click += new System.EventHandler(this.menuItemNewUser_Click);
            // 
            // menuItem21
            // 
            this.menuItem21.MenuItems.Add(this.menuItem27);
            this.menuItem21.MenuItems.Add(this.menuItem28);
            this.menuItem21.MenuItems.Add(this.menuItemEditUser);
            this.menuItem21.Text = "Edit";
            // 
            // menuItem27
            // 
            this.menuItem27.Text = "Course";
            this.menuItem27.Click += new System.EventHandler(this.menuItemEditCourse_Click);
            // 
            // menuItem28
            // 
            this.menuItem28.Text = "Race/Train";
            this.menuItem28.Click += new System.EventHandler(this.menuItemEditRace_Click);
            // 
            // menuItemEditUser
            // 
            this.menuItemEditUser.Text = "User";
            this.menuItemEditUser.Click += new System.EventHandler(this.menuItemEditUser_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.MenuItems.Add(this.menuItemGpsInfo);
            this.menuItem5.Text = "View";
            // 
            // menuItemGpsInfo
            // 
            this.menuItemGpsInfo.Enabled = false;
            this.menuItemGpsInfo.Text = "GPS Info";
            this.menuItemGpsInfo.Click += new System.EventHandler(this.menuItemGpsInfo_Click);
            // 
            // menuItem11
            // 
            this.menuItem11.MenuItems.Add(this.menuItem12);
            this.menuItem11.MenuItems.Add(this.menuItem13);
            this.menuItem11.MenuItems.Add(this.menuItem14);
            this.menuItem11.MenuItems.Add(this.menuItem22);
            this.menuItem11.MenuItems.Add(this.menuItem4);
            this.menuItem11.Text = "Tools";
            // 
            // menuItem12
            // 
            this.menuItem12.Text = "About";
            this.menuItem12.Click += new System.EventHandler(this.menuItemAbout_Click);
            // 
            // menuItem13
            // 
            this.menuItem13.Text = "-";
            // 
            // menuItem14
            // 
            this.menuItem14.Text = "Options...";
            this.menuItem14.Click += new System.EventHandler(this.menuItemOptions_Click);
            // 
            // menuItem22
            // 
            this.menuItem22.MenuItems.Add(this.menuItem23);
            this.menuItem22.MenuItems.Add(this.menuItem24);
            this.menuItem22.MenuItems.Add(this.menuItem25);
            this.menuItem22.Text = "Data";
            // 
            // menuItem23
            // 
            this.menuItem23.Text = "Synchonize";
            this.menuItem23.Click += new System.EventHandler(this.menuItemSynchronizeDatabase_Click);
            // 
            // menuItem24
            // 
            this.menuItem24.Text = "Compact";
            this.menuItem24.Click += new System.EventHandler(this.menuItemCompactDatabase_Click);
            // 
            // menuItem25
            // 
            this.menuItem25.Text = "Restore";
            this.menuItem25.Click += new System.EventHandler(this.menuItemRestoreDatabase_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "Check For Updates";
            this.menuItem4.Click += new System.EventHandler(this.menuItemCheckForUpdates_Click);
            // 
            // contextMenuCourse
            // 
            this.contextMenuCourse.MenuItems.Add(this.menuItem2);
            this.contextMenuCourse.MenuItems.Add(this.menuItem1);
            this.contextMenuCourse.MenuItems.Add(this.menuItemTrain);
            this.contextMenuCourse.MenuItems.Add(this.menuItem15);
            this.contextMenuCourse.MenuItems.Add(this.menuItem17);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "Delete";
            this.menuItem2.Click += new System.EventHandler(this.menuItemDeleteCourseAndRaces_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Rename";
            this.menuItem1.Click += new System.EventHandler(this.menuItemRenameCourse_Click);
            // 
            // menuItemTrain
            // 
            this.menuItemTrain.Enabled = false;
            this.menuItemTrain.Text = "Train";
            this.menuItemTrain.Click += new System.EventHandler(this.menuItemTrain_Click);
            // 
            // menuItem15
            // 
            this.menuItem15.Text = "View";
            this.menuItem15.Click += new System.EventHandler(this.menuItemViewCourse_Click);
            // 
            // menuItem17
            // 
            this.menuItem17.Text = "Move to Server";
            this.menuItem17.Click += new System.EventHandler(this.menuItemMoveToServer_Click);
            // 
            // panel2
            // 
            this.panel2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.panel2.AutoScroll = true;
            this.panel2.Location = new System.Drawing.Point(0, 16);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(240, 252);
            // 
            // contextMenuTimes
            // 
            this.contextMenuTimes.MenuItems.Add(this.menuItemRace);
            this.contextMenuTimes.MenuItems.Add(this.menuItem10);
            this.contextMenuTimes.MenuItems.Add(this.menuItem7);
            this.contextMenuTimes.MenuItems.Add(this.menuItem18);
            this.contextMenuTimes.MenuItems.Add(this.menuItem19);
            this.contextMenuTimes.MenuItems.Add(this.menuItem26);
            this.contextMenuTimes.Popup += new System.EventHandler(this.contextMenuTimes_Popup);
            // 
            // menuItemRace
            // 
            this.menuItemRace.Enabled = false;
            this.menuItemRace.Text = "Race";
            this.menuItemRace.Click += new System.EventHandler(this.menuItemRace_Click);
            // 
            // menuItem10
            // 
            this.menuItem10.Text = "-";
            // 
            // menuItem7
            // 
            this.menuItem7.Text = "Delete";
            this.menuItem7.Click += new System.EventHandler(this.menuItemDeleteRace_Click);
            // 
            // menuItem18
            // 
            this.menuItem18.Text = "-";
            // 
            // menuItem19
            // 
            this.menuItem19.Text = "View";
            this.menuItem19.Click += new System.EventHandler(this.menuItemRaceSummary_Click);
            // 
            // menuItem26
            // 
            this.menuItem26.Text = "Move To Server";
            this.menuItem26.Click += new System.EventHandler(this.menuItemMoveRaceToServer_Click);
            // 
            // labelMiddleOfHeader
            // 
            this.labelMiddleOfHeader.BackColor = System.Drawing.SystemColors.ControlDark;
            this.labelMiddleOfHeader.Location = new System.Drawing.Point(112, 0);
            this.labelMiddleOfHeader.Name = "labelMiddleOfHeader";
            this.labelMiddleOfHeader.Size = new System.Drawing.Size(52, 16);
            // 
            // pocketPCDropDownShow
            // 
            this.pocketPCDropDownShow.BackColor = System.Drawing.SystemColors.ControlDark;
            this.pocketPCDropDownShow.DefaultLabel = "Show";
            this.pocketPCDropDownShow.EmptyLabel = "";
            this.pocketPCDropDownShow.ItemHeight = 17;
            this.pocketPCDropDownShow.Location = new System.Drawing.Point(0, 0);
            this.pocketPCDropDownShow.Name = "pocketPCDropDownShow";
            this.pocketPCDropDownShow.SelectedIndex = -1;
            this.pocketPCDropDownShow.Size = new System.Drawing.Size(112, 16);
            this.pocketPCDropDownShow.TabIndex = 0;
            this.pocketPCDropDownShow.SelectedValueChanged += new System.EventHandler(this.pocketPCDropDownShow_SelectedValueChanged_1);
            // 
            // sortByDropDown
            // 
            this.sortByDropDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.sortByDropDown.BackColor = System.Drawing.SystemColors.ControlDark;
            this.sortByDropDown.DefaultLabel = "Sort By";
            this.sortByDropDown.EmptyLabel = "";
            this.sortByDropDown.ItemHeight = 17;
            this.sortByDropDown.Location = new System.Drawing.Point(152, 0);
            this.sortByDropDown.Name = "sortByDropDown";
            this.sortByDropDown.SelectedIndex = -1;
            this.sortByDropDown.Size = new System.Drawing.Size(88, 16);
            this.sortByDropDown.TabIndex = 1;
            this.sortByDropDown.SelectedValueChanged += new System.EventHandler(this.sortByDropDown_SelectedValueChanged);
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.labelMiddleOfHeader);
            this.Controls.Add(this.pocketPCDropDownShow);
            this.Controls.Add(this.sortByDropDown);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MainForm_KeyPress);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.MainForm_HelpRequested);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);

		}
		#endregion


		protected override void Dispose(bool disposing)
		{
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds one row per course in the current category. Rows are laid out in three columns
		/// whose widths add up to the screen width less 13 pixels. Example: on a 240-pixel screen
		/// the course name column is 240 - 65 - 50 - 13 = 112 pixels wide, the times drop-down
		/// starts at x = 112, and the sort value starts at x = 177.
		/// </summary>
		public void Fill()
		{
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			lock(syncObject)
			{
			// A new table is started because the previous rows' controls have already been cleared
			// away by ReInitialize.
			courseTable = new Hashtable();
			panel2.SuspendLayout();
			this.Width = Utilities.ScreenWidth();
			int gpsWidth = 13;
			int dropDownWidth = 65;
			int sortByWidth = 50;
			int courseNameWidth = Utilities.ScreenWidth() - dropDownWidth - sortByWidth - gpsWidth ;
			pocketPCDropDownShow.Size = new Size(courseNameWidth, 16);
			labelMiddleOfHeader.Location = new Point(courseNameWidth, 0);
			// The row height follows the header label (16 pixels in the designer), so row n sits
			// at y = 16 * n inside the scrolling panel.
			int height = labelMiddleOfHeader.Height;
			
			int index = 0;
            foreach (Course c in RootClass.Root.CourseList(courseCategory))
			{
				RightJustLabel courseLabel = new RightJustLabel();
				courseLabel.BackColor = SystemColors.Window;

				courseLabel.Tag = c.CourseId;
				courseLabel.Text = c.Name;
				courseLabel.Font = FONT;
				
				courseLabel.Size = new Size(courseNameWidth, height);
				courseLabel.Location = new Point(0, height * index);

				courseLabel.ContextMenu = this.contextMenuCourse;
				courseLabel.TextAlign = HorizontalAlignment.Left;
				courseLabel.Parent = panel2;

				PocketPCDropDown.PocketPCDropDown dd = new PocketPCDropDown.PocketPCDropDown();
				// DisplayMember must be set before AddRaces fills the list, so that each Race is
				// shown by its elapsed time.
				dd.ListBox.DisplayMember = "ElapsedTimeString";
				AddRaces(c, dd);
				dd.BackColor = SystemColors.Window;
				dd.DefaultLabel = "Times";
				dd.EmptyLabel = "No Races";
				dd.ContextMenu = this.contextMenuTimes;
				dd.Size = new Size(dropDownWidth, height);
				dd.Location = new Point(courseNameWidth, height * index);
				// Tag holds the course id. Click, selection and context-menu handlers use it to
				// find this row again in courseTable.
				dd.Tag = c.CourseId;
				dd.Parent = panel2;
				dd.Font = FONT;
				dd.SelectedValueChanged += new EventHandler(dd_SelectedValueChanged);

				RightJustLabel sortByLabel = new RightJustLabel();
				sortByLabel.BackColor = SystemColors.Window;
				sortByLabel.Tag = c.CourseId;
				sortByLabel.Text = GetFieldValue(c);
				sortByLabel.Font = FONT;
				sortByLabel.TextAlign = HorizontalAlignment.Right;
				sortByLabel.Size = new Size(sortByWidth, height);
				sortByLabel.Location = new Point(courseNameWidth + dropDownWidth, height * index);
				sortByLabel.Parent = panel2;

				TableEntry te = new TableEntry(c, courseLabel, dd , sortByLabel);
				// Hashtable.Add throws ArgumentException if two listed courses share a CourseId.
				courseTable.Add(c.CourseId, te);

				index++;
			}

			panel2.Height = inputPanel1.VisibleDesktop.Height - labelMiddleOfHeader.Height - MENU_HEIGHT;
			panel2.ResumeLayout(true);

			sortByDropDown.Focus();
			AddFocusHandlers();
			System.Windows.Forms.Cursor.Current = Cursors.Default;
			}
			Text = Globals.ProgramName;
		}

		/// <summary>
		/// Clicking a course name or sort value opens that course's summary. The times drop-down is
		/// left out because its own selection handler opens a race instead.
		/// </summary>
		private void AddFocusHandlers()
		{
			foreach (TableEntry te in courseTable.Values)
			{
				te.courseLabel.Click += new EventHandler(entry_GotFocus);
				te.sortByLabel.Click += new EventHandler(entry_GotFocus);
			}
		}

		/// <summary>
		/// Sorts the course's own race list in place with TimeComparer, then lists the races in
		/// that order. Calling it again, as runState_FinishRaceEvent does, replaces the old items.
		/// </summary>
		private static void AddRaces(Course c, PocketPCDropDown.PocketPCDropDown dd)
		{
			dd.ListBox.Items.Clear();
			c.Races.Sort(new RaceList.TimeComparer());
			foreach (Race r in c.Races)
			{
				dd.ListBox.Items.Add(r);
			}
		}

		/// <summary>
		/// The first two labels depend on the unit setting of the default category. The sorting and
		/// value code matches only the leading "Alt Gain", "Distance", "Best Time" or "Course", so
		/// the unit suffix does not affect them.
		/// </summary>
		public void FillDropDowns()
		{
			if (Globals.EnglishUnits(CourseCategory.Default))
			{
				sortByDropDown.Items.Add("Alt Gain(ft)");
				sortByDropDown.Items.Add("Distance(mi)");
			}
			else
			{
				sortByDropDown.Items.Add("Alt Gain(m)");
				sortByDropDown.Items.Add("Distance(km)");
			}
			sortByDropDown.Items.Add("Best Time");
			sortByDropDown.Items.Add("Course");

			AddShowCourseCategories();
			sortByDropDown.BringToFront();
			pocketPCDropDownShow.BringToFront();
		}
		/// <summary>
		/// Lists the categories in their sorted order, then adds a made-up category named "All"
		/// with id -1 at the end. Selecting it clears the filter.
		/// </summary>
		public void AddShowCourseCategories()
		{
			foreach (CourseCategory c in RootClass.Root.CourseCategories.SortedByValues())
			{
				pocketPCDropDownShow.Items.Add(c);
			}
			pocketPCDropDownShow.Items.Add(new CourseCategory(-1, "All"));
		}
      

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// Unhooking first keeps a repeated Load from subscribing these handlers twice.
			// Removing a handler that is not subscribed does nothing.
			UnhookEvents();
			Globals.CurrentRunState.FinishCourseEvent += new RunState.FinishCourseEventHandler(runState_FinishCourseEvent);
			Globals.CurrentRunState.FinishRaceEvent   += new RunState.FinishRaceEventHandler(runState_FinishRaceEvent);
			
			pocketPCDropDownShow.DefaultLabel = "Show";
			pocketPCDropDownShow.Refresh();
			timer1.Enabled = true;
		}

		/// <summary>
		/// The form is always hidden and the close is always cancelled. Only when
		/// FormManager.Closed is set does it also drop the run-state handlers and close the login
		/// form, ignoring the error if that form is already disposed.
		/// </summary>
		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.Hide();
			e.Cancel = true;

			if (FormManager.Closed)
			{
				UnhookEvents();
				try
				{
					FormManager.Forms.LoginForm.Close();
				}
				catch(ObjectDisposedException){}
			}
		}

		private void UnhookEvents()
		{
			Globals.CurrentRunState.FinishCourseEvent -= new RunState.FinishCourseEventHandler(runState_FinishCourseEvent);
			Globals.CurrentRunState.FinishRaceEvent   -= new RunState.FinishRaceEventHandler(runState_FinishRaceEvent);
		}

		/// <summary>
		/// Sorts the shared course list by the column named in the sort drop-down. If the text
		/// matches none of the four prefixes, nothing is re-sorted. Either way the table is
		/// rebuilt, so new sort values and row order appear.
		/// </summary>
		private void RefreshSortColumn(RootClass root)
		{
			lock(syncObject)
			{
				if (sortByDropDown.Text.StartsWith("Alt Gain"))
					root.Courses.SortByAltitude();
				if (sortByDropDown.Text.StartsWith("Distance"))
					root.Courses.SortByDistance();
				if (sortByDropDown.Text.StartsWith("Best Time"))
					root.Courses.SortByBestTime();
				if (sortByDropDown.Text.StartsWith("Course"))
					root.Courses.SortByName();
				ReInitialize();
			}
		}

		/// <summary>
		/// Gives the text of a row's third column. The numeric columns use format "#0", so a
		/// fractional value such as 123.6 shows as 124. Sorting by Course leaves the column empty.
		/// </summary>
		private string GetFieldValue(Course c)
		{
			if (sortByDropDown.Text.StartsWith("Alt Gain")) return c.AltitudeGain.ToString("#0", CultureInfo.CurrentCulture);
			else if (sortByDropDown.Text.StartsWith("Distance"))return c.ElapsedDistance.ToString("#0", CultureInfo.CurrentCulture);
			else if (sortByDropDown.Text.StartsWith("Best Time")) return c.Races.BestTime.ToString();
			else return "";
		}
		private void sortByDropDown_SelectedValueChanged(object sender, System.EventArgs e)
		{
			lock(syncObject)
			{
				RefreshSortColumn(RootClass.Root);
			}
		}
        private void pocketPCDropDownShow_SelectedValueChanged_1(object sender, System.EventArgs e)
        {
            // Clearing the selection raises this event too; with no category chosen there is
            // nothing to filter by.
            if (pocketPCDropDownShow.ListBox.SelectedItem == null)
				return;
            // The handler is taken off this drop-down while ReInitialize replaces it with a new one,
            // which InitializeComponent has already given the handler, and is put back on this one.
            PocketPCDropDown.PocketPCDropDown show = pocketPCDropDownShow;
            show.SelectedValueChanged -= new System.EventHandler(pocketPCDropDownShow_SelectedValueChanged_1);
            CourseCategory c = (CourseCategory)pocketPCDropDownShow.ListBox.SelectedItem;
            // Any category whose Name is "All" clears the filter, so CourseList receives null.
            if (c.Name == "All")
                courseCategory = null;
            else
                courseCategory = c;
            this.ReInitialize();
            show.SelectedValueChanged += new System.EventHandler(pocketPCDropDownShow_SelectedValueChanged_1);

        }

		/// <summary>
		/// The sender is a row's times drop-down. Its Tag gives the course to highlight, and a
		/// chosen race opens that race's summary.
		/// </summary>
		private void dd_SelectedValueChanged(object sender, System.EventArgs e)
		{
			Unselect(selectedItem);
			Select((Guid)((Control)sender).Tag);

			PocketPCDropDown.PocketPCDropDown dd = sender as PocketPCDropDown.PocketPCDropDown;
			if (dd.ListBox.SelectedItem != null)
			{
				FormManager.Forms.RaceSummaryForm.Show(this, (Race)dd.ListBox.SelectedItem);
			}

		}

		private void SelectCourse(Course c)
		{
			Unselect(selectedItem);
			Select(c.CourseId);
			sortByDropDown.Focus();
		}
		/// <summary>
		/// Despite the name, this handles Click on a course-name or sort-value label. It highlights
		/// the row, opens the course summary and hides the main form.
		/// </summary>
		private void entry_GotFocus(object sender, System.EventArgs e)
		{
			Control ctl = (Control) sender;
			TableEntry te = (TableEntry) courseTable[ctl.Tag];
			SelectCourse(te.c);
			FormManager.Forms.CourseSummaryForm.Show(this, te.c);
			this.Hide();

		}
		/// <summary>
		/// Lookup of an id not in courseTable gives null, which Select treats as clearing the
		/// selection.
		/// </summary>
		private void Select(Guid courseId)
		{
			Select((TableEntry)courseTable[courseId]);
		}
		private void Select(TableEntry te)
		{
			selectedItem = te;
			if (te == null) return;

			te.courseLabel.ForeColor = SystemColors.HighlightText;
			te.courseLabel.BackColor = SystemColors.Highlight;

			te.ppcDropDown.ForeColor = SystemColors.HighlightText;
			te.ppcDropDown.BackColor = SystemColors.Highlight;

			te.sortByLabel.ForeColor = SystemColors.HighlightText;
			te.sortByLabel.BackColor = SystemColors.Highlight;
		}
		private static void Unselect(TableEntry te)
		{
			if (te == null) return;

			te.courseLabel.ForeColor = SystemColors.ControlText;
			te.courseLabel.BackColor = SystemColors.Window;

			te.ppcDropDown.ForeColor = SystemColors.ControlText;
			te.ppcDropDown.BackColor = SystemColors.Window;

			te.sortByLabel.ForeColor = SystemColors.ControlText;
			te.sortByLabel.BackColor = SystemColors.Window;
		}

		private void menuItemRemoteDisplay_Click(object sender, System.EventArgs e)
		{
			FormManager.Forms.RemoteDisplayForm.Show(this);
		}
		/// <summary>
		/// Works only from the times context menu, whose source control leads to the row's
		/// drop-down. With no race chosen, nothing happens.
		/// </summary>
		private void menuItemMoveRaceToServer_Click(object sender, System.EventArgs e)
		{
			ListBox ldd = FindListBox((MenuItem)sender);
			if (ldd.SelectedItem == null) return;
			Race r = (Race)ldd.SelectedItem;
			MoveRaceToServer(r);
		}
		/// <summary>
		/// The confirmation defaults to No (Button2). The race leaves the drop-down, the data layer
		/// and its course's list in that order. Only a Best Time sort needs a full rebuild, because
		/// the best time may change.
		/// </summary>
		public void MoveRaceToServer(Race r)
		{
			if (r == null) return;
			DialogResult result;
			result = MessageBox.Show("Move Race '"  + r.Course.Name + "' " + r.ElapsedTimeString +" to Server?", "Move Race",
				MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
			if (result == DialogResult.No) return;
			Cursor.Current = Cursors.WaitCursor;
			TableEntry te = (TableEntry) courseTable[r.Course.CourseId];
			te.ppcDropDown.ListBox.Items.Remove(r);
			DataLayer.MoveRaceToServer(r);
			r.Course.Races.Remove(r);
			te.ppcDropDown.Refresh();
			if (sortByDropDown.Text.StartsWith("Best Time"))
				RefreshSortColumn(RootClass.Root);
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// After the data layer moves the course, it is dropped from the shared list and the table
		/// is rebuilt, so its row disappears.
		/// </summary>
		public void MoveCourseToServer(Course c)
		{
			if (c == null) return;
			DialogResult result;
			result = MessageBox.Show("Are you sure that you want to move the course '"  + c.Name 
				+ "' and all of the corresponding races to the server?", "Confirm Course Delete",
				MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
			if (result == DialogResult.No) return;


			Cursor.Current = Cursors.WaitCursor;

			DataLayer.MoveCourseToServer(c);
			RootClass.Root.Courses.Remove(c);
			ReInitialize();
			Cursor.Current = Cursors.Default;
		}

		private void menuItemMoveToServer_Click(object sender, System.EventArgs e)
		{
			Course c = GetCourseFromContextMenu(sender);
			MoveCourseToServer(c);
		}

		private void menuItemAbout_Click(object sender, System.EventArgs e)
		{
			FormManager.Forms.AboutForm.Show(this);		
		}

		/// <summary>
		/// Passes the selected row's category and its name to the options dialog, or null for both
		/// when nothing is selected. The table is then rebuilt from the resulting settings.
		/// </summary>
		private void menuItemOptions_Click(object sender, System.EventArgs e)
		{
            CourseCategory cc =  selectedItem == null ? null : selectedItem.c.CourseCategory;
			FormManager.Forms.OptionsForm.ShowDialog(cc, cc == null ? null : cc.Name);
			ReInitialize();
		}
		/// <summary>
		/// Changes are made only when the dialog returns OK. The list is re-sorted by name and
		/// rebuilt even if another sort column is chosen. The dialog is disposed in every case.
		/// </summary>
		public void RenameCourse(Course c)
		{
			if (c == null) return;
			ChangeCourseName frm = new ChangeCourseName(c);
			DialogResult result = frm.ShowDialog();
			if (result == DialogResult.OK)
			{
				c.Name = frm.CourseName;
				DataLayer.UpdateCourseName(c);
				RootClass.Root.Courses.SortByName();
				ReInitialize();
			}
			frm.Dispose();
		}
		private void menuItemRenameCourse_Click(object sender, System.EventArgs e)
		{
			Course c = GetCourseFromContextMenu(sender);
			RenameCourse(c);
		}

		private void contextMenuTimes_Popup(object sender, EventArgs e)
		{
			ContextMenu m = (ContextMenu) sender;
			foreach(MenuItem item in m.MenuItems)
			{
				// Every item, separators included, depends on whether the drop-down under the menu
				// has a race selected; the GPS-gated Race item also needs the GPS menus enabled.
				item.Enabled = (FindListBox(m.MenuItems[0]).SelectedItem == null ? false : true)
					&& (item != menuItemRace || Globals.CurrentRunState.EnableGpsMenus);
			}
		}
        /// <summary>
        /// GPS is stopped once the modal GPS info dialog closes.
        /// </summary>
        private void menuItemGpsInfo_Click(object sender, System.EventArgs e)
        {
            FormManager.Forms.GPSInfoForm.ShowDialog();
			Globals.StopGps();
        }
		private void menuItemRaceSummary_Click(object sender, System.EventArgs e)
		{
			ListBox lb = FindListBox((MenuItem)sender);
			if (lb.SelectedItem == null) return;
			Race r = (Race) lb.SelectedItem;
			FormManager.Forms.RaceSummaryForm.Show(this, r);
		}
		private void menuItemNewUser_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("Please visit www.coursesite.example to create a new user account.");
		}
		/// <summary>
		/// After the sync dialog closes, the course data is reloaded from storage and the table is
		/// rebuilt to match.
		/// </summary>
		private void menuItemSynchronizeDatabase_Click(object sender, System.EventArgs e)
		{
			DatabaseSyncForm frm = new DatabaseSyncForm();
			frm.ShowDialog();
			frm.Dispose();
			Cursor.Current = Cursors.WaitCursor;
			RootClass.FillRoot();
			ReInitialize();
			Cursor.Current = Cursors.Default;
		}
		private void menuItemCompactDatabase_Click(object sender, System.EventArgs e)
		{
			DatabaseCompactForm frm = new DatabaseCompactForm();
			frm.ShowDialog();
			frm.Dispose();
		}
		/// <summary>
		/// Reload errors after a restore are shown as a message box instead of propagating, and the
		/// cursor is reset either way.
		/// </summary>
		private void menuItemRestoreDatabase_Click(object sender, System.EventArgs e)
		{
			DatabaseRestoreForm frm = new DatabaseRestoreForm();
			frm.ShowDialog();
			frm.Dispose();
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				RootClass.FillRoot();
				ReInitialize();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			Cursor.Current = Cursors.Default;
		}

		private void menuItemViewCourse_Click(object sender, System.EventArgs e)
		{
			FormManager.Forms.CourseSummaryForm.Show(this, GetCourseFromContextMenu(sender));
		}

		private void menuItemEditUser_Click(object sender, System.EventArgs e)
		{
			FormManager.Forms.UserForm.Show(this, RootClass.Root.CurrentUser);		
		}

		/// <summary>
		/// Acts on the highlighted row instead of a context menu, and beeps when no row is
		/// highlighted.
		/// </summary>
		private void menuItemEditCourse_Click(object sender, System.EventArgs e)
		{
			if (selectedItem != null)
			{
				FormManager.Forms.CourseSummaryForm.Show(this, selectedItem.c);
			}
			else TextToSpeech.Beep();
		}
		/// <summary>
		/// Needs both a highlighted row and a race chosen in that row's drop-down; otherwise it
		/// beeps.
		/// </summary>
		private void menuItemEditRace_Click(object sender, System.EventArgs e)
		{
			if (selectedItem != null && selectedItem.ppcDropDown.ListBox.SelectedItem != null)
			{
				FormManager.Forms.RaceSummaryForm.Show(this, (Race) selectedItem.ppcDropDown.ListBox.SelectedItem);
			}
			else TextToSpeech.Beep();
		}
		private void menuItemExport_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			DataLayer.Export();
			Cursor.Current = Cursors.Default;
		}

		private void menuItemImport_Click(object sender, System.EventArgs e)
		{
			DataLayer.Import();
			RootClass.FillRoot();
			RootClass.Root.Courses.SortByName();
			ReInitialize();
		}

		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void menuItemCheckForUpdates_Click(object sender, System.EventArgs e)
		{
			UpdateForm f = new UpdateForm();
			f.ShowDialog();
			f.Dispose();

		}
      
        /// <summary>
        /// The item is disabled as soon as it is clicked. A user who is not active and already has
        /// 3 or more courses gets a message instead of the course form. For example, with exactly 3
        /// courses the message is shown.
        /// </summary>
        private void menuItemNewCourse_Click(object sender, System.EventArgs e)
		{
            MenuItem mi = (MenuItem)sender;
            mi.Enabled = false;
            if (!RootClass.Root.CurrentUser.IsActive && RootClass.Root.Courses.Count >= 3)
            {
                MessageBox.Show("In order to save more than " + 3 + 
                    " courses you must set up an account at www.coursesite.example");
            }
            else
            {
                FormManager.Forms.CourseForm.Show(this);
                mi.Enabled = true;
            }
		}
		private void menuItemRace_Click(object sender, System.EventArgs e)
		{
			ListBox lb = FindListBox((MenuItem) sender);
			if (lb.SelectedItem == null) return;
			Race r = (Race) lb.SelectedItem;
			if (r == null) return;
			StartRace(r);
		}

		/// <summary>
		/// A race whose TargetRaceId is Guid.Empty is treated as a training session and cannot be
		/// raced against. Otherwise the course's waypoints must pass VerifyWaypoints before the run
		/// state starts and the race form opens.
		/// </summary>
		public void StartRace(Race r)
		{
			if (r == null) return;
			if (r.TargetRaceId == Guid.Empty)
			{
				MessageBox.Show("Can't race against a training session", "Error", MessageBoxButtons.OK, 
					MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				TextToSpeech.Beep();
			}
			else
			{
				if (r.Course.VerifyWaypoints() == false)
				{
					MessageBox.Show("The waypoints of this course are not valid. Edit the course from the web site and save.");
					return;
				}
				Globals.CurrentRunState.StartRace(r);
				FormManager.Forms.RaceForm.Show(this, Globals.CurrentRunState.LearnRace);
			}
		}

		/// <summary>
		/// Same waypoint check as StartRace. The run state is then started in training mode for the
		/// course, and the training form is shown with its LearnRace.
		/// </summary>
		public void StartTraining(Course c)
		{
			if (c == null) return;
			if (c.VerifyWaypoints() == false)
			{
				MessageBox.Show("The waypoints of this course are not valid. Edit the course from the web site and save.");
				return;
			}
			Globals.CurrentRunState.StartTrain(c);
			FormManager.Forms.TrainingForm.Show(this, Globals.CurrentRunState.LearnRace);
		}

		private void menuItemTrain_Click(object sender, System.EventArgs e)
		{
			Course c = GetCourseFromContextMenu(sender);
			StartTraining(c);
		}
      
		/// <summary>
		/// Follows the same order as MoveRaceToServer: confirm with No as the default, remove the
		/// race from the drop-down, the data layer and the course, then rebuild only for a Best
		/// Time sort.
		/// </summary>
		public void DeleteRace(Race r)
		{
			if (r == null) return;
			DialogResult result;

            result = MessageBox.Show("Delete Race '"  + r.Course.Name 
				+ "' " + r.ElapsedTimeString, "Delete", MessageBoxButtons.YesNo,
				MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
			if (result == DialogResult.No) return;
			Cursor.Current = Cursors.WaitCursor;

			TableEntry te = (TableEntry) courseTable[r.Course.CourseId];
			te.ppcDropDown.ListBox.Items.Remove(r);
			DataLayer.DeleteRace(r);
			r.Course.Races.Remove(r);
			te.ppcDropDown.Refresh();
			if (sortByDropDown.Text.StartsWith("Best Time"))
				RefreshSortColumn(RootClass.Root);
			Cursor.Current = Cursors.Default;
        }

		private void menuItemDeleteRace_Click(object sender, System.EventArgs e)
		{
			ListBox  ldd = FindListBox((MenuItem)sender);
			if (ldd.SelectedItem == null) return;
			Race r = (Race)ldd.SelectedItem;
			DeleteRace(r);
		}

		public void DeleteCourse(Course c)
		{
			if (c == null) return;
			
			DialogResult result;
            result = MessageBox.Show("Are you sure that you want to delete the course '"  + c.Name 
				+ "' and all of the corresponding races?", "Confirm Course Delete", MessageBoxButtons.YesNo,
				MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
			if (result == DialogResult.No) return;

			DeleteCourseAndRaces(c);
		}

		private void menuItemDeleteCourseAndRaces_Click(object sender, System.EventArgs e)
		{
			Course c = GetCourseFromContextMenu(sender);
			DeleteCourse(c);
		}

		/// <summary>
		/// Deletes from the data layer first, then from the in-memory list, and rebuilds so the row
		/// disappears.
		/// </summary>
		private void DeleteCourseAndRaces(Course c)
		{
			Cursor.Current = Cursors.WaitCursor;
			DataLayer.DeleteCourse(c);
			RootClass.Root.Courses.Remove(c);
			ReInitialize();
			Cursor.Current = Cursors.Default;
		}
		/// <summary>
		/// Returns null unless the item belongs directly to a ContextMenu. If the menu was opened
		/// on a control that is not itself a drop-down, that control's parent is taken to be the
		/// drop-down.
		/// </summary>
		private static ListBox FindListBox(MenuItem m)
		{
			if (m.Parent.GetType() != typeof(ContextMenu)) return null;

			ContextMenu ctxM = (ContextMenu) m.Parent;
			PocketPCDropDown.PocketPCDropDown ddb;
			if (ctxM.SourceControl.GetType() != typeof(PocketPCDropDown.PocketPCDropDown))
				ddb = (PocketPCDropDown.PocketPCDropDown) ctxM.SourceControl.Parent;
			else
				ddb = (PocketPCDropDown.PocketPCDropDown) ctxM.SourceControl;
			return ddb.ListBox;
		}
		/// <summary>
		/// The course context menu is attached only to course-name labels, so the source control is
		/// a RightJustLabel whose Tag is the course id.
		/// </summary>
		private Course GetCourseFromContextMenu(object sender)
		{
			ContextMenu m = (ContextMenu) ((MenuItem) sender).Parent;
			RightJustLabel label = (RightJustLabel) m.SourceControl;
			TableEntry te = (TableEntry) courseTable[label.Tag];
			return te.c;
		}
		/// <summary>
		/// A course finished in the run state is added to the shared list, which is then sorted by
		/// name. A null course changes nothing.
		/// </summary>
		private void runState_FinishCourseEvent(Course c)
		{
			if (c != null)
			{
				RootClass.Root.Courses.Add(c);
				RootClass.Root.Courses.SortByName();
				ReInitialize();
			}
		}
		/// <summary>
		/// The course may have no row, for example when another category is shown. In that case
		/// only the Best Time re-sort can apply.
		/// </summary>
		private void runState_FinishRaceEvent(Race r)
		{
			if (r == null) return;

			TableEntry te = (TableEntry) courseTable[r.Course.CourseId];
			if (te != null) 
			{
				AddRaces(r.Course, te.ppcDropDown);
				// The selection handler is detached while the new race is selected in code, so
				// dd_SelectedValueChanged does not open the race summary for it.
				te.ppcDropDown.SelectedValueChanged -= new EventHandler(dd_SelectedValueChanged);
				te.ppcDropDown.ListBox.SelectedItem = r;
				te.ppcDropDown.SelectedValueChanged += new EventHandler(dd_SelectedValueChanged);
				SelectCourse(r.Course);
			}
			if (sortByDropDown.Text.StartsWith("Best Time"))
				RefreshSortColumn(RootClass.Root);
        }

		private void MainForm_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
            hlpevent.Handled = true;
			Help.ShowHelp(this, @"file:\Windows\GpsTrainer.htm");
		}
		/// <summary>
		/// Once the run state reports GPS menus enabled, the timer is stopped and released so it
		/// fires no more. The update is then run through the start form's Invoke on the main form
		/// instance that FormManager holds.
		/// </summary>
		private void CheckForGps(object sender, EventArgs args)
		{
			if (Globals.CurrentRunState.EnableGpsMenus)
			{
				timer1.Enabled = false;
				timer1.Dispose();
				timer1 = null;
				Globals.StartForm.Invoke(new EnableGpsMenuItemsEventHandler(CalraNia.GpsTrainer.FormManager.Forms.MainForm.EnableGpsMenuItems));
			}
		}
		/// <summary>
		/// Sets the four GPS-gated items (new course, GPS info, train, race) to the run state's
		/// flag. The designer creates them disabled.
		/// </summary>
		public void EnableGpsMenuItems()
		{
			lock(syncObject)
			{
				menuItemNewCourse.Enabled = Globals.CurrentRunState.EnableGpsMenus;
				menuItemGpsInfo.Enabled = Globals.CurrentRunState.EnableGpsMenus;
				menuItemTrain.Enabled = Globals.CurrentRunState.EnableGpsMenus;
				menuItemRace.Enabled = Globals.CurrentRunState.EnableGpsMenus;
			}
		}
		/// <summary>
		/// With no selection, the first course is chosen for either direction. Otherwise the index
		/// moves by one and stops at the ends. Example: with 5 courses and index 4 selected, Down
		/// stays at 4 and Up moves to 3.
		/// </summary>
		private void SelectNextCourse(bool up)
		{
			int currentSelectedIndex = 0;
			CourseList l = RootClass.Root.CourseList(courseCategory);
			if (l.Count == 0) return;
			if (selectedItem != null)
			{
                currentSelectedIndex = RootClass.Root.CourseList(courseCategory).Find(selectedItem.c.CourseId);
				if (up)
				{
					if (currentSelectedIndex > 0) currentSelectedIndex--;
				}
				else
				{
					if (currentSelectedIndex < l.Count - 1) currentSelectedIndex++;
				}
			}
			SelectCourse(l[currentSelectedIndex]);
		}
		private void tb_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Up)
			{
				SelectNextCourse(true);
			}
			if (e.KeyCode == Keys.Down)
			{
				SelectNextCourse(false);
			}
		}

		private void MainForm_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Up)
			{
				SelectNextCourse(true);
			}
			if (e.KeyCode == Keys.Down)
			{
				SelectNextCourse(false);
			}
			if (e.KeyCode == Keys.Left)
			{
			}
			if (e.KeyCode == Keys.Right)
			{
			}
			if (e.KeyCode == Keys.Return)
			{
			}
		}

		/// <summary>
		/// On the desktop the focused drop-down takes Up and Down to move the focus, so the form's
		/// KeyDown never sees them: they are handed to MainForm_KeyDown here, before the drop-down.
		/// An open drop-down list keeps its arrows.
		/// </summary>
		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
		{
			if ((keyData == Keys.Up || keyData == Keys.Down) && !(FromHandle(msg.HWnd) is ListBox))
			{
				MainForm_KeyDown(this, new KeyEventArgs(keyData));
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void MainForm_KeyPress(object sender, KeyPressEventArgs e)
		{
		}

		/// <summary>
		/// A single font shared by every control Fill creates for the rows.
		/// </summary>
		private static Font FONT = new Font("Tahoma", 9, FontStyle.Regular);

		/// <summary>
		/// The course and the three controls that make up one row, kept so selection colours and
		/// race lists can be changed without searching the panel.
		/// </summary>
		class TableEntry
		{
			public Course c;
			public RightJustLabel courseLabel;
			public PocketPCDropDown.PocketPCDropDown ppcDropDown;
			public RightJustLabel sortByLabel;
			public TableEntry(Course c, RightJustLabel courseLabel, PocketPCDropDown.PocketPCDropDown ppcDropDown, RightJustLabel sortByLabel)
			{
				this.c = c;
				this.courseLabel = courseLabel;
				this.ppcDropDown = ppcDropDown;
				this.sortByLabel = sortByLabel;
			}
		}
	}
}
