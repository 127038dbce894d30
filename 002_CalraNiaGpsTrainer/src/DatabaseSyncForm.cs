using System;
using System.Threading;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Merges the local database with the server for the current user (Tools > Data > Synchonize)
	/// and shows its progress; it keeps the local database, unlike DatabaseRestoreForm.
	/// </summary>
	public class DatabaseSyncForm : DatabaseRestoreForm
	{
		public DatabaseSyncForm()
		{
		}

		/// <summary>
		/// Handlers are attached before the background thread starts, so early events are not lost.
		/// </summary>
		public override void DatabaseSyncFormLoad(object sender, EventArgs e)
		{
			Globals.CurrentRunState.PercentCompleteChangedEvent += new RunState.PercentCompleteChangedEventHandler(RunStatePercentCompleteChangedEvent);
			Globals.CurrentRunState.StatusChangedEvent += new RunState.StatusChangedEventHandler(RunStateStatusChangedEvent);
			Globals.CurrentRunState.SyncCompletedEvent += new RunState.SyncCompletedEventHandler(RunStateSyncCompletedEvent);
			Globals.CurrentRunState.ExceptionEvent += new RunState.ExceptionEventHandler(RunStateExceptionEvent);
			BackgroundThread.Start(new ThreadStart(Start), "Sync Database");
		}

		/// <summary>
		/// Runs on the background thread; finished is set even when the merge throws, so the form
		/// can close.
		/// </summary>
		public override void Start()
		{
			try
			{
				DataLayer.Synchronize(RootClass.Root.CurrentUser.Login, RootClass.Root.CurrentUser.Password);
			}
			finally
			{
				finished = true;
			}
		}
	}
}
