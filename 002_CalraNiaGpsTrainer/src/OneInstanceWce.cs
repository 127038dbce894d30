using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Keeps one copy of the program running on Windows CE: a second copy brings the first to the
	/// front and closes its own start form, which ends it.
	/// </summary>
	public class OneInstanceWce : IDisposable
	{
		const int ERROR_ALREADY_EXISTS = 183;
		private IntPtr mutex;
		private Form form;

		public OneInstanceWce(Form mainForm)
		{
			mutex = NativeMethods.CreateMutex(IntPtr.Zero, true, Globals.ProgramName + "OneInstance");
			if (Marshal.GetLastWin32Error() == ERROR_ALREADY_EXISTS)
			{
				IntPtr hWnd = NativeMethods.FindWindow(null, Globals.ProgramName);
				if (hWnd != IntPtr.Zero)
					NativeMethods.SetForegroundWindow(hWnd);
				form = mainForm;
				form.Load += new EventHandler(form_Load);
			}
		}

		private void form_Load(object sender, EventArgs e)
		{
			form.Close();
		}

		/// <summary>
		/// Releases the mutex; a second call does nothing.
		/// </summary>
		public void Dispose()
		{
			if (mutex != IntPtr.Zero)
			{
				NativeMethods.CloseHandle(mutex);
				mutex = IntPtr.Zero;
			}
		}
	}
}
