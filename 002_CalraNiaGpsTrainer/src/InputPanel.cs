using System;
using System.Reflection;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace CalraNia.GpsTrainer
{
	public class InputPanel
	{
		private EventHandler enabledChanged;

		// The InputPanel class does not exist in the standard framework, so this class
		// wraps the PocketPC InputPanel class and exposes it using .NET framework conventions.
		private static Type inputPanelType = null;
		private static Type InputPanelType
		{
			get
			{
				if(InputPanel.inputPanelType == null)
				{
					InputPanel.inputPanelType = typeof(Microsoft.WindowsCE.Forms.InputPanel);
				}
				return InputPanel.inputPanelType;
			}
		}

		private object ip = null;
		private bool enabled = false;

		public InputPanel()
		{
			// Only on Windows CE is a native panel created and hooked. Elsewhere ip stays null,
			// and every member falls back to the cached enabled flag.
			if(Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				ConstructorInfo ci = InputPanel.InputPanelType.GetConstructor(new Type[0]);
				this.ip = ci.Invoke(new object[0]);

				EventInfo ei = InputPanel.InputPanelType.GetEvent("EnabledChanged");
				ei.AddEventHandler(this.ip, new EventHandler(this.InputPanelHandler));
			}
		}

		private void InputPanelHandler(object sender, EventArgs e)
			// Listen to the actual PocketPC InputPanel events and forward them into our own InputPanel wrapper.
		{
			if(this.ip != null)
			{
				PropertyInfo pi = InputPanel.InputPanelType.GetProperty("Enabled");
				// Re-read the native state so the cached flag also follows changes the user makes
				// on the device, not just those made through the setter.
				this.enabled = (bool)pi.GetValue(this.ip, null);
			}
			if(this.enabledChanged != null)
			{
				// Subscribers receive the native panel as sender, not this wrapper.
				if(this.enabledChanged != null) this.enabledChanged(sender, e);
			}
		}

		public bool Enabled
		{
			get
			{
				return this.enabled;
			}
			set
			{
				if(this.ip != null)
				{
					PropertyInfo pi = InputPanel.InputPanelType.GetProperty("Enabled");
					pi.SetValue(this.ip, value, null);
				}
				// Cached even without a native panel so the VisibleDesktop fallback reflects it.
				this.enabled = value;
			}
		}

		public Rectangle VisibleDesktop
		{
			get
			{
				if(this.ip != null)
				{
					PropertyInfo pi = InputPanel.InputPanelType.GetProperty("VisibleDesktop");
					return (Rectangle)(pi.GetValue(this.ip, null));
				}
				else
				{
					// We're not running on a PocketPC, so assume a 240x268 screen, reduced while the input panel is enabled
					if(this.enabled) return new Rectangle(0, 0, 240, 188);
					return new Rectangle(0, 0, 240, 268);
				}
			}
		}

		public event EventHandler EnabledChanged
		{
			// Locks the instance so concurrent add and remove calls cannot lose a handler.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.enabledChanged = (EventHandler)System.Delegate.Combine(this.enabledChanged, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.enabledChanged = (EventHandler)System.Delegate.Remove(this.enabledChanged, value);
			}
		}
	}

}
