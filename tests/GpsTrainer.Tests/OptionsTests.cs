/*
 * Opens OptionsForm through its non-public constructor for a sport and a speech profile. It sets
 * the form's controls through Shared.Field and presses its buttons through their Click handlers,
 * then closes it. Globals.Settings is then read again to see what the closing handler saved. The
 * constructor keeps the current settings from Shared.DefaultSettings and adds Cycling and Rowing
 * to the root's categories when they are absent. Dispose disposes any open form and restores those
 * settings, so one test's changes do not reach the next.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using GeoFramework;
using Xunit;

namespace CalraNia.GpsTrainer.Tests
{
	/// <summary>
	/// Tools > Options (job 14): the form's tabs are set through its controls and saved by its
	/// closing handler; a new Settings.Read gives them back.
	/// </summary>
	public class OptionsTests : IDisposable
	{
		private readonly string savedSettings;
		private OptionsForm form;

		public OptionsTests()
		{
			savedSettings = Shared.DefaultSettings();
			string[] sports = { "Cycling", "Rowing" };
			// Keys 1000 and 1001 are used only when the category is not already found, so
			// categories filled from a database are kept.
			for (int i = 0; i < sports.Length; i++)
				if (RootClass.Root.CourseCategories.Find(sports[i]) == null)
					RootClass.Root.CourseCategories.Add(new CourseCategory(1000 + i, sports[i]));
		}

		public void Dispose()
		{
			if (form != null)
				form.Dispose();
			Shared.RestoreSettings(savedSettings);
		}

		/// <summary>
		/// Opens the form as RaceForm and RunningForm do, for a sport and a speech profile.
		/// </summary>
		private void Open(string sport, string profile)
		{
			// Passing true lets Activator use the form's parameterless constructor even when it is
			// not public.
			form = (OptionsForm)Activator.CreateInstance(typeof(OptionsForm), true);
			form.Show(null, RootClass.Root.CourseCategories.Find(sport), profile);
		}

		private T Get<T>(string name)
		{
			return (T)Shared.Field(form, name);
		}

		private void Click(string button)
		{
			Shared.Call(form, button + "_Click", null, EventArgs.Empty);
		}

		[Fact]
		public void ClosingSavesEveryTabAndANewReadGivesThemBack()
		{
			Open("Rowing", "Race Rowing");
			Get<RadioButton>("radioButtonEnglish").Checked = true;
			Get<RadioButton>("radioButtonPace").Checked = true;
			Get<DistanceEditControl>("distanceEditControlSplits").Value = Distance.FromStatuteMiles(0.5);
			// buttonPace steps through modes shown as its text. Clicking until it reads Time
			// reaches time mode from whichever mode the profile had.
			while (Get<Button>("buttonPace").Text != "Time")
				Click("buttonPace");
			Get<TimeSpanEditControl>("timeSpanEditPace").Time = TimeSpan.FromMinutes(2);
			Click("buttonSummit");
			Get<DistanceEditControl>("distanceEditControlSummitFor").Value = Distance.FromMeters(200);
			Get<CheckBox>("checkBoxVerbose").Checked = false;
			// Closing runs the closing handler, which saves every tab.
			form.Close();

			// Reading again rebuilds the values from storage, so the assertions below see what was
			// saved, not what the form set in memory.
			Globals.Settings.Read();
			CourseCategory rowing = RootClass.Root.CourseCategories.Find("Rowing");
			Assert.True(Globals.EnglishUnits(rowing));
			Assert.False(Globals.Speed(rowing));
			Assert.Equal(Distance.FromStatuteMiles(0.5), Globals.SplitDistance("Rowing"));
			// Pace values are stored under the profile name as a prefix, here "Race Rowing".
			Assert.Equal("Time", Globals.Settings.GetString("Race RowingPaceMode"));
			Assert.Equal(TimeSpan.FromMinutes(2), Globals.Settings.GetTimeSpan("Race RowingPacePeriod", TimeSpan.Zero));
			Assert.Equal("For", Globals.Settings.GetString("SummitMode"));
			Assert.Equal(Distance.FromMeters(200), Globals.Settings.GetDistance("SummitFor", Distance.Empty));
			Assert.False(Globals.Verbose);
		}

		[Fact]
		public void ASpeechPeriodStoredUnderDistModeSurvivesTheForm()
		{
			// A time and then a distance for the same tracker leave its mode at Dist with the
			// three-minute period still stored. Opening and closing the form must not drop that
			// period.
			Globals.SetTracker("RowingDistance", TimeSpan.FromMinutes(3));
			Globals.SetTracker("RowingDistance", Distance.FromMeters(500));
			RunState.WriteSettings();
			Open("Rowing", "Rowing");
			form.Close();

			Globals.Settings.Read();
			Assert.Equal("Dist", Globals.Settings.GetString("RowingDistanceMode"));
			Assert.Equal(TimeSpan.FromMinutes(3), Globals.Settings.GetTimeSpan("RowingDistancePeriod", TimeSpan.Zero));
		}

		[Fact]
		public void ADistanceIsShownShortInTheUsersCultureAndStoredInvariantly()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// German uses a comma as the decimal mark. 2 miles is 3.21869 km, shown short as
			// "3,219 km", and it must still read back as 3.219 km whatever the culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Globals.SetTracker("RowingDistance", Distance.FromStatuteMiles(2).ToKilometers());
				RunState.WriteSettings();
				Open("Rowing", "Rowing");
				Assert.Equal("3,219 km", ((TextBox)Shared.Field(Get<DistanceEditControl>("distEditDistance"), "textBox1")).Text);
				form.Close();
				Globals.Settings.Read();
				// Compared to three decimal places, the precision the form shows.
				Assert.Equal(3.219, Globals.Settings.GetDistance("RowingDistanceDistance", Distance.Empty).ToKilometers().Value, 3);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void CalConstantThatIsNoNumberIsRefusedAndKeepsTheFormOpen()
		{
			Open("Cycling", "Cycling");
			Get<TextBox>("textBoxCalConstant").Text = "abc";

			// Closing with a non-numeric constant raises one message, cancels the close and puts
			// ?? into the field.
			Assert.Equal(new[] { "Illegal number entered" }, Shared.Dialogs(() => form.Close()));
			Assert.True(form.Visible);
			Assert.Equal("??", Get<TextBox>("textBoxCalConstant").Text);
		}

		[Fact]
		public void DisablingATimeEditorTellsItsSubscribersAndItsFields()
		{
			Open("Cycling", "Cycling");
			TimeSpanEditControl ec = Get<TimeSpanEditControl>("timeSpanEditPace");
			int raised = 0;
			ec.EnabledChanged += delegate { raised++; };
			((TextBox)Shared.Field(ec, "textBoxHH")).EnabledChanged += delegate { raised++; };

			ec.Enabled = false;

			// The control's own EnabledChanged and its hour box's EnabledChanged each fire once, 2
			// in all.
			Assert.Equal(2, raised);
		}
	}
}
