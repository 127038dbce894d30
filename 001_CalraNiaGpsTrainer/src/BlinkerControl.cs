using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Summary description for BlinkerControl.
	/// </summary>
	public class BlinkerControl : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.BackColor = SystemColors.Window;
			this.Name = "BlinkerControl";
			this.Size = new System.Drawing.Size(16, 16);
		}
		#endregion

		private Rectangle bounds = new Rectangle(3, 3, 12, 12);	// The dimension of the dot inside the box.
		private Color foreColor = SystemColors.ControlText;		// A condition TRUE color
		private Color backColor = SystemColors.Control;			// A condition FALSE color
		private Color curColor = SystemColors.Control;			// The color of the dot inside the box (initial: FALSE color

		public BlinkerControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		// ---------------------------------------------------------------------
		/// <summary>
		/// A condition TRUE color represents TRUE state, e.g. an alarm is turned on.
		/// </summary>
		public Color BlinkerForeColor
		{
			get{ return foreColor; }
			set{ foreColor = value; }
		}

		// ---------------------------------------------------------------------
		/// <summary>
		/// A condition FALSE color represents FLASE state, e.g. no alarm.
		/// </summary>
		public Color BlinkerBackColor
		{
			get{ return backColor; }
			set{ backColor = value; }
		}

		// ---------------------------------------------------------------------
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			SolidBrush sb = new SolidBrush(curColor);
			e.Graphics.FillEllipse(sb, bounds);
			sb.Dispose();
		}

		// ---------------------------------------------------------------------
		public void Blink()
		{
			curColor = (curColor == backColor) ? foreColor : backColor;
			Invalidate();
		}
	}
}
