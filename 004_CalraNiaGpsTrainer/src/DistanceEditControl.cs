using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using GeoFramework;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Edits a distance as text ("1.00 km", "500 m") with up and down arrows. Value keeps the unit
	/// it was given and never goes below MinimumDistance.
	/// </summary>
	public class DistanceEditControl : UserControl
	{
		private System.Windows.Forms.TextBox textBox1;
		private DownArrow upArrow;
		private DownArrow downArrow;

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.upArrow = new CalraNia.GpsTrainer.DownArrow();
			this.downArrow = new CalraNia.GpsTrainer.DownArrow();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox1.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
			this.textBox1.Location = new System.Drawing.Point(0, 0);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(58, 23);
			this.textBox1.TabIndex = 0;
			this.textBox1.GotFocus += new System.EventHandler(this.textBox1_GotFocus);
			this.textBox1.LostFocus += new System.EventHandler(this.textBox1_LostFocus);
			// 
			// upArrow
			// 
			this.upArrow.ArrowColor = System.Drawing.SystemColors.ControlText;
			this.upArrow.ArrowHeight = 5;
			this.upArrow.ArrowTip = new System.Drawing.Point(8, 8);
			this.upArrow.ArrowWidth = 5;
			this.upArrow.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.upArrow.Location = new System.Drawing.Point(58, 0);
			this.upArrow.Name = "upArrow";
			this.upArrow.Size = new System.Drawing.Size(16, 21);
			this.upArrow.TabIndex = 1;
			this.upArrow.Up = true;
			this.upArrow.MouseDown += new System.Windows.Forms.MouseEventHandler(this.upArrow_MouseDown);
			// 
			// downArrow
			// 
			this.downArrow.ArrowColor = System.Drawing.SystemColors.ControlText;
			this.downArrow.ArrowHeight = 4;
			this.downArrow.ArrowTip = new System.Drawing.Point(8, 12);
			this.downArrow.ArrowWidth = 4;
			this.downArrow.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.downArrow.Location = new System.Drawing.Point(74, 0);
			this.downArrow.Name = "downArrow";
			this.downArrow.Size = new System.Drawing.Size(16, 21);
			this.downArrow.TabIndex = 2;
			this.downArrow.Up = false;
			this.downArrow.MouseDown += new System.Windows.Forms.MouseEventHandler(this.downArrow_MouseDown);
			// 
			// DistanceEditControl
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.upArrow);
			this.Controls.Add(this.downArrow);
			this.Name = "DistanceEditControl";
			this.Size = new System.Drawing.Size(92, 21);
			this.ResumeLayout(false);
		}
		#endregion

		private Distance value = Distance.Empty;
		private Distance minimumDistance = Distance.Empty;

		public DistanceEditControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Lowest value accepted; a smaller one reads as this distance in the value's unit.
		/// </summary>
		public Distance MinimumDistance
		{
			set { minimumDistance = value; }
		}

		/// <summary>
		/// The distance typed, in the unit of the last value set. Text that does not parse reads as
		/// the last value.
		/// </summary>
		public Distance Value
		{
			get
			{
				Distance d = value;
				try
				{
					d = new Distance(textBox1.Text, CultureInfo.CurrentCulture).ToUnitType(value.Units);
				}
				catch (Exception)
				{
				}
				return Clamp(d);
			}
			set
			{
				this.value = Clamp(value);
				textBox1.Text = this.value.ToString();
			}
		}

		private Distance Clamp(Distance d)
		{
			return d < minimumDistance ? minimumDistance.ToUnitType(d.Units) : d;
		}

		/// <summary>
		/// Steps by 0.1 of a large unit (km, mi) or by 10 of a small one (m, ft).
		/// </summary>
		private void Step(int sign)
		{
			Distance d = Value;
			double step = new Distance(1, d.Units).ToMeters().Value >= 100 ? 0.1 : 10;
			Value = new Distance(Math.Round(d.Value + sign * step, 2), d.Units);
		}

		private void upArrow_MouseDown(object sender, MouseEventArgs e)
		{
			Step(1);
		}

		private void downArrow_MouseDown(object sender, MouseEventArgs e)
		{
			Step(-1);
		}

		private void textBox1_GotFocus(object sender, EventArgs e)
		{
			// Focus on the inner box counts as focus on this control.
			OnGotFocus(e);
		}

		private void textBox1_LostFocus(object sender, EventArgs e)
		{
			// Rewrites the text in the value's unit, or restores it when it did not parse.
			Value = Value;
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			upArrow.ArrowColor = Enabled ? SystemColors.ControlText : SystemColors.GrayText;
			downArrow.ArrowColor = upArrow.ArrowColor;
			upArrow.Refresh();
			downArrow.Refresh();
			base.OnEnabledChanged(e);
		}
	}
}
