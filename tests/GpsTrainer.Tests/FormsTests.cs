/*
 * Drives the main form's menus through their MenuItem objects and checks the forms they show, the
 * users they save and the settings they write. The constructor puts a new temporary path in
 * GPSTRAINER_PUBLISHER, deletes and recreates the demo database and signs in as demo. Dispose
 * drops the forms and deletes that path. Private controls and handlers are reached through
 * Shared.Field and Shared.Call, and Shared.Dialogs returns the texts of any messages an action
 * raises.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CalraNia.GpsTrainer.Tests
{
	/// <summary>
	/// The main form's Edit > User, Tools > About and Exit (jobs 18, 19, 22), after a sign-in.
	/// </summary>
	public class FormsTests : IDisposable
	{
		/// <summary>
		/// A new GUID per test keeps each test's database path apart from the others'. xUnit builds
		/// one instance per test.
		/// </summary>
		readonly string publisher = Path.Combine(Path.GetTempPath(), "gpstrainer-forms-" + Guid.NewGuid().ToString("N") + ".sqlite");

		public FormsTests()
		{
			Shared.DropForms();
			Environment.SetEnvironmentVariable("GPSTRAINER_PUBLISHER", publisher);
			RootClass.Root.CurrentUser = new User { Login = "demo", Password = "demo" };
			// Any database left under this path is deleted first, so CreateDatabase starts from
			// nothing.
			if (DataLayer.DatabaseExists())
				DataLayer.DeleteDatabase();
			DataLayer.CreateDatabase("demo", "demo");
			// Signs in through the DatabaseTests helper, so the menus below act for the demo user.
			DatabaseTests.SignIn("demo", "demo");
		}

		public void Dispose()
		{
			Shared.DropForms();
			File.Delete(publisher);
		}

		[Fact]
		public void EditUserShowsTheSignedInUserWithTheirRacingCategory()
		{
			MainForm main = FormManager.Forms.MainForm;
			// Menu finds the item by its menu texts, and PerformClick runs the same Click handler
			// a tap would.
			Menu(main, "Edit", "User").PerformClick();

			UserForm f = FormManager.Forms.UserForm;
			Assert.True(f.Visible);
			// Opening the user form hides the main form instead of leaving it under the new one.
			Assert.False(main.Visible);
			Assert.Equal("demo", ((TextBox)Shared.Field(f, "textBoxName")).Text);
			// The demo account made in the constructor is expected to carry the Cat 5 category.
			Assert.Equal("Cat 5", ((ComboBox)Shared.Field(f, "comboBoxRacingCategory")).Text);
			f.Hide();
		}

		[Fact]
		public void ThreeTapsOnTheAboutPictureToggleDebugAndKeepIt()
		{
			// The starting value is kept so the finally block can restore it and rewrite the
			// settings, whether or not the assertions pass.
			bool debug = Globals.Debug;
			Menu(FormManager.Forms.MainForm, "Tools", "About").PerformClick();
			AboutForm about = FormManager.Forms.AboutForm;
			Assert.True(about.Visible);
			try
			{
				for (int tap = 1; tap <= 3; tap++)
				{
					// Checked before each tap: the first two taps leave Debug as it was, and only
					// the third flips it.
					Assert.Equal(debug, Globals.Debug);
					Shared.Call(about, "pictureBox1_Click", null, EventArgs.Empty);
				}
				Assert.Equal(!debug, Globals.Debug);
				// The settings are read back from storage, so Debug keeping its flipped value
				// shows the third tap saved it, not just set it in memory.
				lock (Globals.Settings)
					Globals.Settings.Read();
				Assert.Equal(!debug, Globals.Debug);
			}
			finally
			{
				Globals.Debug = debug;
				RunState.WriteSettings();
				about.Close();
			}
		}

		[Fact]
		public void ExitClosesTheProgramOnceNoFormIsLeftOpen()
		{
			MainForm main = FormManager.Forms.MainForm;
			LoginForm login = FormManager.Forms.LoginForm;
			// Every other open form is hidden first, because Exit is expected to close the program
			// only once no other form is open.
			foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != main).ToList())
				f.Hide();

			Menu(main, "Exit").PerformClick();

			Assert.False(main.Visible);
			// A disposed login form shows that the shutdown ran, while the main form is only
			// hidden.
			Assert.True(login.IsDisposed);
		}

		[Fact]
		public void TheUserFormReusedAfterANewUserUpdatesTheUserItEdits()
		{
			MainForm main = FormManager.Forms.MainForm;
			UserForm f = FormManager.Forms.UserForm;
			// Shown with a null second argument, the form works on a new user, and the fields
			// below define that user.
			f.Show(main, null);
			((TextBox)Shared.Field(f, "textBoxName")).Text = "newbie";
			((TextBox)Shared.Field(f, "textBoxPassword")).Text = "newpass";
			((ComboBox)Shared.Field(f, "comboBoxRacingCategory")).SelectedIndex = 0;
			// Closing the form saves the new user without raising a message.
			Assert.Empty(Shared.Dialogs(() => f.Close()));

			// The same UserForm instance is opened again from the menu. It must now edit the
			// signed-in demo user, not the newbie just saved, so the password typed next lands on
			// demo.
			Menu(main, "Edit", "User").PerformClick();
			((TextBox)Shared.Field(f, "textBoxPassword")).Text = "secret";
			Assert.Empty(Shared.Dialogs(() => f.Close()));

			Assert.False(f.Visible);
			// Both sign-ins succeed: demo now has the changed password, and newbie kept the values
			// it was created with.
			Assert.NotNull(DataLayer.SignIn("demo", "secret"));
			Assert.NotNull(DataLayer.SignIn("newbie", "newpass"));
		}

		[Fact]
		public void TypingOnTheMainFormOpensNoMessage()
		{
			MainForm main = FormManager.Forms.MainForm;
			Assert.Empty(Shared.Dialogs(() => Shared.Call(main, "OnKeyPress", new KeyPressEventArgs('a'))));
		}

		/// <summary>
		/// Walks the menu texts from the form's top menu downwards, one level per string. Single
		/// throws when a level has no item with that text or has two. An empty path returns null.
		/// </summary>
		static MenuItem Menu(Form f, params string[] path)
		{
			MenuItem item = null;
			foreach (string text in path)
				item = (item == null ? f.Menu.MenuItems : item.MenuItems).Cast<MenuItem>().Single(m => m.Text == text);
			return item;
		}
	}
}
