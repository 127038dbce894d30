/*
 * Keeps one lazily created instance of each form type in a dictionary keyed by type, reached
 * through the static Forms singleton and its indexer. The typed properties pass their type to the
 * indexer and cast what it returns. CacheForms reads five of them so those forms exist before they
 * are needed. Closed reports whether no cached form is visible. Shutdown disposes every cached
 * form, clears the dictionary and drops the singleton, so the next access to Forms starts with an
 * empty cache.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace CalraNia.GpsTrainer
{
	public class FormManager
	{
		/// <summary>
		/// The singleton instance: created on the first read of Forms and set back to null by
		/// Shutdown.
		/// </summary>
		private static FormManager fm = null;
		/// <summary>
		/// Holds at most one form per type; only the indexer adds entries.
		/// </summary>
		private Dictionary<Type, Form> dictionary = new Dictionary<Type, Form>();

		private FormManager() { }

		public static FormManager Forms { get { if (fm == null) fm = new FormManager(); return fm; } }

		/// <summary>
		/// Each read builds and caches that form if it is absent; the local variable exists only so
		/// the reads compile as statements.
		/// </summary>
		public static void CacheForms()
		{
			Form f;
			f = Forms.CourseForm;
			f = Forms.CourseRunningForm;
			f = Forms.OptionsForm;
			f = Forms.GPSInfoForm;
			f = Forms.RaceForm;
		}

		public static bool Closed
		{
			get
			{
				foreach (Form form in Forms.dictionary.Values)
				{
					try
					{
						// Any visible form means the application is not closed. An exception
						// thrown while reading Visible is swallowed and that form is skipped.
						if (form.Visible == true)
							return false;
					}
					catch (Exception) { }
				}

				return true;
			}
		}

		/// <summary>
		/// If the indexer returns null, for example when the type has no parameterless constructor,
		/// the cast passes null through to the caller.
		/// </summary>
		public RemoteDisplay	RemoteDisplayForm { get { return (RemoteDisplay)Forms[typeof(RemoteDisplay)]; } }
		public AboutForm		AboutForm { get { return (AboutForm)Forms[typeof(AboutForm)]; } }
		public ChangeCourseName	ChangeCourseName { get { return (ChangeCourseName)Forms[typeof(ChangeCourseName)]; } }
		public MainForm			MainForm { get { return (MainForm)Forms[typeof(MainForm)]; } }
		public CourseSummaryForm CourseSummaryForm { get { return (CourseSummaryForm)Forms[typeof(CourseSummaryForm)]; } }
		public DatabaseCompactForm DatabaseCompactForm { get { return (DatabaseCompactForm)Forms[typeof(DatabaseCompactForm)]; } }
		public DatabaseRestoreForm DatabaseRestoreForm { get { return (DatabaseRestoreForm)Forms[typeof(DatabaseRestoreForm)]; } }
		public DatabaseSyncForm DatabaseSyncForm { get { return (DatabaseSyncForm)Forms[typeof(DatabaseSyncForm)]; } }
		public GpsInfoForm		GPSInfoForm { get { return (GpsInfoForm)Forms[typeof(GpsInfoForm)]; } }
		public LoginForm		LoginForm { get { return (LoginForm)Forms[typeof(LoginForm)]; } }
		public CourseForm		CourseForm { get { return (CourseForm)Forms[typeof(CourseForm)]; } }
		public OptionsForm		OptionsForm { get { return (OptionsForm)Forms[typeof(OptionsForm)]; } }
		public RaceForm			RaceForm { get { return (RaceForm)Forms[typeof(RaceForm)]; } }
		public TrainingForm		TrainingForm { get { return (TrainingForm)Forms[typeof(TrainingForm)]; } }
		public RaceSummaryForm	RaceSummaryForm { get { return (RaceSummaryForm)Forms[typeof(RaceSummaryForm)]; } }
		public RaceRunningForm	RaceRunningForm { get { return (RaceRunningForm)Forms[typeof(RaceRunningForm)]; } }
		public CourseRunningForm CourseRunningForm { get { return (CourseRunningForm)Forms[typeof(CourseRunningForm)]; } }
		public TrainingRunningForm TrainingRunningForm { get { return (TrainingRunningForm)Forms[typeof(TrainingRunningForm)]; } }
		public SimulateForm		SimulateForm { get { return (SimulateForm)Forms[typeof(SimulateForm)]; } }
		public SimulatePpcForm	SimulatePpcForm { get { return (SimulatePpcForm)Forms[typeof(SimulatePpcForm)]; } }
		public TestForm			TestForm { get { return (TestForm)Forms[typeof(TestForm)]; } }
		public UserForm			UserForm { get { return (UserForm)Forms[typeof(UserForm)]; } }

		public static void Shutdown()
		{
			// Forms is the same object the indexer locks on, so disposal cannot interleave with a
			// form being created.
			lock (Forms)
			{
				foreach (Type type in Forms.dictionary.Keys)
				{
					Forms[type].Dispose();
				}

				Forms.dictionary.Clear();
				// With fm cleared, the next read of Forms builds a new manager with a fresh
				// dictionary.
				Forms.dictionary = null;
				fm = null;
			}
		}

		public static bool Exists(Type formType)
		{
			lock (Forms)
			{
				return Forms.dictionary.ContainsKey(formType);
			}
		}

		public Form this[Type formType]
		{
			get
			{
				// Cached forms return at once; the wait cursor is shown only when a form has to be
				// built.
				lock (fm)
				{
					if (dictionary.ContainsKey(formType) == true)
						return dictionary[formType];

					Cursor.Current = Cursors.WaitCursor;

					// Accepts a parameterless constructor whether it is public or not.
					ConstructorInfo ci = formType.GetConstructor(
						BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public,
						null,
						new Type[0],
						new ParameterModifier[0]
					);

					// When there is no such constructor, nothing is cached and null is returned.
					if (ci == null)
						return null;

					// The new instance is stored before returning, so every later request for this
					// type gets the same form.
					Form form = ci.Invoke(new object[0]) as Form;
					dictionary[formType] = form;
					Cursor.Current = Cursors.Default;

					return form;
				}
			}
		}
	}
}
