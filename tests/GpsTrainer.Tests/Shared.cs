using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CalraNia.GpsTrainer.Tests
{
	/// <summary>
	/// What the test classes share: the program's private members by reflection, its dialogs
	/// answered, and the statics one class leaves behind (cached forms, run state handlers,
	/// Settings.xml) put back.
	/// </summary>
	internal static class Shared
	{
		internal static readonly string SettingsFile = Utilities.GetPath.Replace('\\', Path.DirectorySeparatorChar) + "Settings.xml";

		internal static object Field(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				if (f != null)
					return f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, name);
		}

		internal static object Call(object o, string method, params object[] args)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (m == null)
					continue;
				try
				{
					return m.Invoke(o, args);
				}
				catch (TargetInvocationException e)
				{
					throw e.InnerException;
				}
			}
			throw new MissingMethodException(o.GetType().Name, method);
		}

		/// <summary>
		/// Runs the action on this thread; every message box that opens meanwhile (on any thread) is
		/// recorded and answered Yes, and each other visible modal form is handed to other.
		/// </summary>
		internal static List<string> Dialogs(Action action, Action<Form> other = null)
		{
			List<string> messages = new List<string>();
			HashSet<Form> answered = new HashSet<Form>();
			using (Timer timer = new Timer { Interval = 50 })
			{
				timer.Tick += delegate
				{
					Form[] open = new Form[Application.OpenForms.Count];
					((ICollection)Application.OpenForms).CopyTo(open, 0);
					foreach (Form f in open.Where(f => f != null && f.Modal && f.Visible))
					{
						if (f.GetType().Name != "MessageBoxForm")
						{
							if (other != null)
								other(f);
						}
						else if (f.IsHandleCreated && answered.Add(f))
						{
							messages.Add((string)Field(f, "msgbox_text"));
							f.BeginInvoke((MethodInvoker)delegate { f.DialogResult = DialogResult.Yes; });
						}
					}
				};
				timer.Start();
				action();
			}
			return messages;
		}

		/// <summary>
		/// Drops the cached forms, as the program's end does, and takes every handler a form left
		/// on the run state off, so that no event reaches a form of an earlier test.
		/// </summary>
		internal static void DropForms()
		{
			FormManager.Shutdown();
			foreach (FieldInfo f in typeof(RunState).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
			{
				Delegate d = f.GetValue(Globals.CurrentRunState) as Delegate;
				if (d == null)
					continue;
				foreach (Delegate h in d.GetInvocationList().Where(h => h.Target is Control))
					d = Delegate.Remove(d, h);
				f.SetValue(Globals.CurrentRunState, d);
			}
		}

		/// <summary>
		/// Moves Settings.xml aside and reads the defaults; returns the file's text (null for none).
		/// </summary>
		internal static string DefaultSettings()
		{
			string saved = File.Exists(SettingsFile) ? File.ReadAllText(SettingsFile) : null;
			File.Delete(SettingsFile);
			Globals.Settings.Read();
			return saved;
		}

		internal static void RestoreSettings(string saved)
		{
			if (saved == null)
				File.Delete(SettingsFile);
			else
				File.WriteAllText(SettingsFile, saved);
			Globals.Settings.Read();
		}
	}
}
