/*
 * A test form holding one RightJustLabel with a three-item context menu. Its click, mouse-down and
 * list-selection handlers are empty. The constructor sets the title after InitializeComponent, so
 * the program name replaces the designer's "Form1".
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalraNia.GpsTrainer
{
	public class TestForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private RightJustLabel rightJustLabel1;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		public TestForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Must stay after InitializeComponent, which sets the title to "Form1".
			this.Text = Globals.ProgramName;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		private void listBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
		}

		private void rightJustLabel1_Click(object sender, System.EventArgs e)
		{
		
		}

		private void rightJustLabel1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.rightJustLabel1 = new RightJustLabel();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// rightJustLabel1
			// 
			this.rightJustLabel1.BackColor = System.Drawing.SystemColors.Window;
			this.rightJustLabel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.rightJustLabel1.ContextMenu = this.contextMenu1;
			this.rightJustLabel1.Location = new System.Drawing.Point(39, 43);
			this.rightJustLabel1.Name = "rightJustLabel1";
			this.rightJustLabel1.Size = new System.Drawing.Size(161, 40);
			this.rightJustLabel1.TabIndex = 0;
			this.rightJustLabel1.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
			this.rightJustLabel1.Click += new System.EventHandler(this.rightJustLabel1_Click);
			this.rightJustLabel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.rightJustLabel1_MouseDown);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.Add(this.menuItem1);
			this.contextMenu1.MenuItems.Add(this.menuItem2);
			this.contextMenu1.MenuItems.Add(this.menuItem3);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Me";
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "xx";
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "yyy";
			// 
			// TestForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.rightJustLabel1);
			this.Menu = this.mainMenu1;
			this.Name = "TestForm";
			this.Text = "Form1";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
