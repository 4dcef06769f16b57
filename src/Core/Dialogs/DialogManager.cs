using System;
using GalsaNia.BW.Game.Core.Dialogs;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Dialogs
{
	/// <summary>
	/// Keeps at most one running dialog and reports when it starts and stops.
	/// </summary>
	public class DialogManager
	{
		public event EventHandler<DialogEventArgs> DialogStarted;
		public event EventHandler<DialogEventArgs> DialogStopped;

		public readonly DialogRepository Repository;

		private bool dialogRunning;

		public Dialog CurrentDialog
		{
			get; private set;
		}

		public DialogManager()
		{
			Repository = new DialogRepository();
		}

		public void StartDialog(string name)
		{
			var dialog = Repository.GetDialog(name);
			// Dialogs that are unknown, already running or exhausted are ignored without raising
			// any event.
			if (dialog == null || (dialog == CurrentDialog && dialogRunning) || dialog.Exhausted)
			{
				return;
			}
			else
			{
				if (CurrentDialog != null && dialogRunning)
				{
					// The running dialog is stopped first, so listeners get the stop event before
					// the start event of the new one.
					StopDialog();
				}

				CurrentDialog = dialog;
				CurrentDialog.Start();
				dialogRunning = true;

				FireDialogStarted();
			}
		}

		/// <summary>
		/// CurrentDialog is not cleared, so the stop event still carries the dialog; starting that
		/// same dialog again starts it anew. Before any dialog has started there is nothing to stop.
		/// </summary>
		public void StopDialog()
		{
			if (CurrentDialog == null)
				return;
			CurrentDialog.Stop();
			dialogRunning = false;
			FireDialogStopped();
		}

		private void FireDialogStopped()
		{
			if (DialogStopped != null)
				DialogStopped(this, new DialogEventArgs(CurrentDialog));
		}

		private void FireDialogStarted()
		{
			if (DialogStarted != null)
				DialogStarted(this, new DialogEventArgs(CurrentDialog));
		}
	}
}
