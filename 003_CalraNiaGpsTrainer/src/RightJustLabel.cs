/*
 * A label control that draws its Text itself, either flush right or at the left edge, and defaults
 * to right alignment. ResetTextAlign and ShouldSerializeTextAlign follow the designer convention,
 * so Right is the value that is not saved.
 */
namespace CalraNia.GpsTrainer {
   using System;
   using System.Drawing;
   using System.Windows.Forms;

   public class RightJustLabel : System.Windows.Forms.UserControl {
      private HorizontalAlignment textAlign;
      public HorizontalAlignment TextAlign {
         get { return textAlign; }
         set { textAlign = value; Invalidate(); }
      }

      protected override void OnPaint( System.Windows.Forms.PaintEventArgs e ) {
         int textWidth = (int) e.Graphics.MeasureString( Text, Font ).Width;
         int x = 0;

         // Any alignment other than Right, Center included, draws at x 0; right alignment is
         // clamped to 0 when the text is too wide.
         if (textAlign == HorizontalAlignment.Right) {
            x = Math.Max( Width - textWidth, 0 );
         }

         using (Brush b = new SolidBrush( ForeColor )) {
            e.Graphics.DrawString( Text, Font, b, x, 0 );
         }
      }

      public RightJustLabel() {
         InitializeComponent();
      }

      public void ResetTextAlign() {
         TextAlign = HorizontalAlignment.Right;
      }

      public bool ShouldSerializeTextAlign() {
         return TextAlign != HorizontalAlignment.Right;
      }

      private void InitializeComponent() {
         SuspendLayout();
         Name = "RightJustLabel";
         Size = new System.Drawing.Size( 90, 23);
         ResetTextAlign();
         ResumeLayout( false );
      }

   }
}
