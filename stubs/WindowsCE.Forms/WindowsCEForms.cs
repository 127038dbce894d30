// Stand-in for Microsoft.WindowsCE.Forms (the .NET Compact Framework's Windows CE forms library).
// It lets the program compile on the desktop; the program calls these members only on Windows CE.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	/// <summary>
	/// The soft input panel. The program reaches it by reflection on Windows CE only.
	/// </summary>
	public class InputPanel
	{
		private bool enabled;

		public event EventHandler EnabledChanged;

		public bool Enabled
		{
			get { return enabled; }
			set
			{
				enabled = value;
				if (EnabledChanged != null)
					EnabledChanged(this, EventArgs.Empty);
			}
		}

		public Rectangle VisibleDesktop { get { return Screen.PrimaryScreen.WorkingArea; } }
	}

	public delegate void DocumentListEventHandler(object sender, DocumentListEventArgs e);

	/// <summary>
	/// The path of the document the user chose.
	/// </summary>
	public class DocumentListEventArgs : EventArgs
	{
		private string path;

		public DocumentListEventArgs(string path)
		{
			this.path = path;
		}

		public string Path { get { return path; } }
	}

	/// <summary>
	/// The Pocket PC file chooser: an empty control here.
	/// </summary>
	public class DocumentList : Control
	{
		public string Filter { get; set; }

		public event DocumentListEventHandler DocumentActivated;
	}

	/// <summary>
	/// A window message.
	/// </summary>
	public struct Message
	{
		public int Msg;
	}

	/// <summary>
	/// A hidden window that receives messages; it has no native window here.
	/// </summary>
	public class MessageWindow : IDisposable
	{
		public IntPtr Hwnd { get { return IntPtr.Zero; } }

		protected virtual void WndProc(ref Message m)
		{
		}

		public void Dispose()
		{
		}
	}
}
