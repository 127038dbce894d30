/*
 * Paints a filled triangular arrow at a set tip point on a WinForms control, pointing down or,
 * when Up is set, up, with an optional left-edge line as a border. The public properties only
 * store values, and OnPaint reads them each time the control repaints.
 */
using System.Windows.Forms;
using System.Drawing;

namespace CalraNia.GpsTrainer
{	
	public class DownArrow : Control
	{
		private Color foreColor = SystemColors.ControlText;
		private Point tip;
		private bool up;
		private int arrowHeight = 4;
		private int arrowWidth = 4;
		private System.Windows.Forms.BorderStyle borderStyle = System.Windows.Forms.BorderStyle.None;

		public DownArrow()
		{
			// Computed once from the size at construction, so later resizing does not move the
			// tip.
			tip = new Point(Height * 2 / 3, Width * 2 / 3);
		}

		public System.Windows.Forms.BorderStyle BorderStyle
		{
			get { return borderStyle; }
			set { borderStyle = value; }
		}

		public bool Up
		{
			get { return up; }
			set { up = value; }
		}

		public int ArrowHeight
		{
			get { return arrowHeight; }
			set { arrowHeight = value; }
		}

		public int ArrowWidth
		{
			get { return arrowWidth; }
			set { arrowWidth = value; }
		}

		public Point ArrowTip
		{
			get { return tip; }
			set { tip = value; }
		}

		public Color ArrowColor
		{
			get { return foreColor; }
			set { foreColor = value; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			using (SolidBrush brush = new SolidBrush(foreColor))
			{
				if (up)
				{
					DrawUpTriangle(e.Graphics, brush, arrowWidth, arrowHeight, tip);
				}
				else
				{
					DrawDownTriangle(e.Graphics, brush, arrowWidth, arrowHeight, tip);
				}
			}

			// FixedSingle draws only one vertical line along the left edge, in the arrow color.
			if (borderStyle == System.Windows.Forms.BorderStyle.FixedSingle)
			{
				using (Pen pen = new Pen(foreColor))
				{
					e.Graphics.DrawLine(pen, 0, 0, 0, Height);
				}
			}
		}

		/// <summary>
		/// The base sits height pixels above the tip and spans 2*width, so tip (10,10), width 4 and
		/// height 4 give (10,10), (6,6), (14,6).
		/// </summary>
		private static void DrawDownTriangle(Graphics g, Brush b, int width,
					int height, Point tip)
		{
			g.FillPolygon(b,
				new Point[] {new Point(tip.X, tip.Y),
							new Point(tip.X - width, tip.Y - height),
							new Point(tip.X + width, tip.Y - height),
							new Point(tip.X, tip.Y)});
		}

		/// <summary>
		/// Mirror of the down triangle, with the base height pixels below the tip.
		/// </summary>
		private static void DrawUpTriangle(Graphics g, Brush b, int width,
					int height, Point tip)
		{
			g.FillPolygon(b,
				new Point[] {new Point(tip.X, tip.Y),
							new Point(tip.X + width, tip.Y + height),
							new Point(tip.X - width, tip.Y + height),
							new Point(tip.X, tip.Y)});
		}
	}
}
