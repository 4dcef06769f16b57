/*
 * Trigger action that resets the dialog whose name equals DialogName. The dialog manager is taken
 * in RegisterWithGame, so Execute does nothing before registration or when no dialog has that
 * name.
 */
using System;
using System.Linq;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Dialogs;
using GalsaNia.BW.Game.Core.Game;

namespace GalsaNia.BW.Game.Core.Actions
{
	public class ResetDialogAction : GalsaNia.BW.Game.Core.Triggers.Action
	{
		private string _dialogName;
		private DialogManager _dialogs;

		public ResetDialogAction() {
			_dialogName = string.Empty;
		}

		public string DialogName {
			get { return _dialogName; }
			set { _dialogName = value; }
		}

		/// <summary>
		/// Searches the repository again on each read and returns the first dialog with a matching
		/// name.
		/// </summary>
		private Dialog Dialog {
			get {
				if (_dialogs != null)
					return _dialogs.Repository.Dialogs.FirstOrDefault(each => each.Name == _dialogName);
				return null;
			}
		}

		public override void RegisterWithGame (GameInstance game)
		{
			base.RegisterWithGame (game);
			_dialogs = game.Dialogs;
		}

		public override void Execute (IEventContext e)
		{
			if (Dialog == null)
				return;

			Dialog.Reset ();
		}

		public override string ToString ()
		{
			return String.Format("Reset Dialog {0}", _dialogName);
		}
	}
}
