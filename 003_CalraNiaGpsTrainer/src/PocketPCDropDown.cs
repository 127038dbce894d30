/*
 * Implements a collapsible pick list: a heading strip draws the current text right-aligned beside
 * a down arrow, and a hidden ListBox sits beneath it. Clicking the arrow or the control expands
 * the control to fit every item and shows the list. Choosing an item or losing focus collapses it
 * back to the heading height. On a selection change, the heading text is updated,
 * SelectedValueChanged is raised, and then the list is collapsed. OnResize keeps the arrow at the
 * right edge and the list filling the area below the heading.
 */
namespace PocketPCDropDown {
   using CalraNia.GpsTrainer;
   using System;
   using System.Drawing;
   using System.ComponentModel;
   using System.Windows.Forms;

   public class PocketPCDropDown : System.Windows.Forms.UserControl {
      private System.ComponentModel.IContainer components;		// Required designer variable.
      private System.Windows.Forms.ListBox listBox;
      private DownArrow downArrow;
      /// <summary>
      /// Pixel height reserved per list item when the control expands; set once in the constructor
      /// from the font.
      /// </summary>
      private int itemHeight;
      private string heading;
      private int headingWidth;

      protected override void Dispose( bool disposing ) {
         if (disposing && components != null) {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      // Events.
      public event EventHandler SelectedValueChanged;
      public event EventHandler MouseDown;

      #region Component Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent() {
         listBox = new System.Windows.Forms.ListBox();
         downArrow = new DownArrow();
         SuspendLayout();
         // 
         // listBox
         // 
         this.listBox.Location = new System.Drawing.Point(0, 16);
         this.listBox.Name = "listBox";
         this.listBox.Size = new System.Drawing.Size(120, 100);
         this.listBox.TabIndex = 3;
         this.listBox.Visible = false;
         this.listBox.SelectedValueChanged += new System.EventHandler(this.DropDownSelectedValueChanged);
         // 
         // downArrow
         // 
         this.downArrow.ArrowColor = System.Drawing.SystemColors.ControlText;
         this.downArrow.ArrowHeight = 4;
         this.downArrow.ArrowTip = new System.Drawing.Point(6, 12);
         this.downArrow.ArrowWidth = 4;
         this.downArrow.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this.downArrow.Location = new System.Drawing.Point(107, 0);
         this.downArrow.Name = "downArrow";
         this.downArrow.Size = new System.Drawing.Size(13, 16);
         this.downArrow.Up = false;
         this.downArrow.Click += new System.EventHandler(this.arrow_Click);

         Controls.Add(downArrow);
         Controls.Add(listBox);
         Name = "PocketPCDropDown";
         Size = new System.Drawing.Size(120, 116);
         Click += new System.EventHandler(this.PocketPCDropDown_Click);
         ResumeLayout(false);
      }

      #endregion

      public int ItemHeight {
         get { return itemHeight; }
         set { itemHeight = value; }
      }

      public int SelectedIndex {
         get { return listBox.SelectedIndex; }
         set { listBox.SelectedIndex = value; }
      }

      public ContextMenu ContextMenu {
         get { return base.ContextMenu; }
         set { base.ContextMenu = value;
            downArrow.ContextMenu = value;
            listBox.ContextMenu = value;
         }
      }

      private void OnListBoxLostFocus( Object sender, System.EventArgs e ) {
         ResetListBox();
      }

      /// <summary>
      /// Forwards the arrow's mouse-down through Control.Invoke, with this control as the sender.
      /// </summary>
      private void OnMouseDown( Object sender, System.EventArgs e ) {
         if (MouseDown != null) {
            this.Invoke( MouseDown, new Object[]{this, e} );
         }
      }

      private void OnSelectedValueChanged( Object sender, System.EventArgs e ) {
         if (SelectedValueChanged != null) {
            this.Invoke( SelectedValueChanged, new Object[]{sender, e} );
         }
      }
      
      /// <summary>
      /// Text shown when the list holds no items; OnPaint and arrow_Click both fall back to it.
      /// </summary>
      private string emptyLabel = "";
      /// <summary>
      /// Create a new PocketPCDropDown control
      /// </summary>
      public PocketPCDropDown() {
         InitializeComponent();
         // Focus leaving the open list collapses it, the same way a selection does.
         listBox.LostFocus += new System.EventHandler( OnListBoxLostFocus );
         downArrow.MouseDown += new MouseEventHandler( OnMouseDown );

         using (Graphics g = CreateGraphics()) {
            // Adds 30% spacing to the measured height of "A" and truncates, e.g. 14 * 1.3 = 18.2
            // gives 18.
            ItemHeight = (int) (g.MeasureString( "A", listBox.Font ).Height * 1.3);
         }
      }

      public Object Tag {
         get { return base.Tag; }
         set { base.Tag = value;
            downArrow.Tag = value;
         }
      }
      public override Color BackColor {
         get { return base.BackColor; }
         set { downArrow.BackColor = value;
            base.BackColor = value;
         }
      }
      public override Color ForeColor {
         get { return base.ForeColor; }
         set { downArrow.ArrowColor = value;
            base.ForeColor = value;
         }
      }

      public string DefaultLabel {
         get {
            return heading;
         }
         set {
            heading = value;
            this.Text = value;
         }
      }
      public string EmptyLabel {
         get {
            return emptyLabel;
         }
         set {
            emptyLabel = value;
         }
      }

      public object SelectedValue {
         get { return listBox.SelectedValue; }
      }

      /// <summary>
      /// Fixed height of the heading strip; the list always starts at this offset.
      /// </summary>
      private int headingHeight = 16;
      public ListBox ListBox {
         get { return listBox; }
      }
      public ListBox.ObjectCollection Items {
         get { return listBox.Items; }
      }

      /// <summary>
      /// The heading shows the chosen item's text, or EmptyLabel when there are no items, or
      /// DefaultLabel when nothing is selected.
      /// </summary>
      private void DropDownSelectedValueChanged( object sender, System.EventArgs e ) {
         if (listBox.SelectedItem != null) {
            Text = listBox.Text;
         } else if (listBox.Items.Count == 0) {
            Text = EmptyLabel;
         } else {
            Text = DefaultLabel;
         }

         OnSelectedValueChanged( this, e );
         ResetListBox();
      }

      /// <summary>
      /// Shrinking Height to the heading triggers OnResize, which sets the list's height to zero.
      /// </summary>
      public void ResetListBox() {
         listBox.Visible = false;
         Height = headingHeight;
         Refresh();
      }

      public bool Focused {
         get {
            return downArrow.Focused || listBox.Focused;
         }
      }

      protected override void OnResize( EventArgs e ) {
         base.OnResize( e );
         // Pins the arrow to the right edge; for example, Width 120 minus an arrow width of 13
         // places it at x 107.
         headingWidth = Width - downArrow.Width;
         downArrow.Location = new Point( headingWidth, 0 );
         listBox.Height = Height - headingHeight;
         listBox.Width = Width;
         listBox.Location = new Point( 0, headingHeight );

         Refresh();
      }

      /// <summary>
      /// Clicking with no items does not open the list; it only shows the empty label.
      /// </summary>
      private void arrow_Click( object sender, System.EventArgs e ) {
         if (listBox.Items.Count == 0) {
            this.Text = emptyLabel;
            Invalidate();
            return;
         }

         listBox.Visible = true;
         this.Text = heading;
         // Sizes the control to fit every item with no scrolling, e.g. 5 items * 18 + 16 + 2 =
         // 108.
         this.Height = listBox.Items.Count * ItemHeight + headingHeight + 2;
         listBox.Focus();
      }

      protected override void OnPaint( System.Windows.Forms.PaintEventArgs e ) {
         base.OnPaint (e);
         // Forces the empty label whenever the list is empty, even if Text was set elsewhere.
         if (listBox.Items.Count == 0) {
            Text = EmptyLabel;
         }

         int textWidth = (int) e.Graphics.MeasureString( Text, Font ).Width;
         // Right-aligns the text just left of the arrow and clamps it at 0 so that long text
         // starts at the left edge.
         int x = Math.Max( Width - textWidth - downArrow.Width, 0 );

         using (Brush b = new SolidBrush( ForeColor )) {
            e.Graphics.DrawString( Text, Font, b, x, 0 );
         }
      }
      private void PocketPCDropDown_Click( object sender, System.EventArgs e ) {
         arrow_Click( sender, e );
      }
   }


}
