/*
 * Trigger action that starts a named dialog, plus a loader that reads and writes it as a
 * serializer node. The node has a type attribute of StartDialog and a dialog attribute that holds
 * the name.
 */
using GalsaNia.BW.Game.Core.Dialogs;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Actions
{
	public class StartDialog : GalsaNia.BW.Game.Core.Triggers.Action
	{
		DialogManager _dialogs;

		public string DialogName { get; set; }

		/// <summary>
		/// Caches the dialog manager that Execute uses, so this must run first.
		/// </summary>
		public override void RegisterWithGame(GameInstance game)
		{
			base.RegisterWithGame(game);

			_dialogs = game.Dialogs;
		}

		#region IAction Members
		public override void Execute(IEventContext e)
		{
			_dialogs.StartDialog(DialogName);
		}

		public override string ToString()
		{
			return "Start Dialog " + DialogName;
		}
		#endregion
	}

	public class StartDialogActionLoader : ILoader<GalsaNia.BW.Game.Core.Triggers.Action>
	{
		#region ILoader<IAction> Members
		public GalsaNia.BW.Game.Core.Triggers.Action Load(IGraphSerializer serializer)
		{
			// Any other type value makes Load return null.
			if (serializer.GetAttribute("type") == "StartDialog")
			{
				return new StartDialog()
				{
					DialogName = serializer.GetAttribute("dialog")
				};
			}

			return null;
		}

		public bool Save(GalsaNia.BW.Game.Core.Triggers.Action item, IGraphSerializer serializer)
		{
			// Save writes only StartDialog items; for any other item it writes nothing and returns
			// false.
			StartDialog dialog = item as StartDialog;

			if (dialog != null)
			{
				serializer.SetAttribute("type", "StartDialog");
				serializer.SetAttribute("dialog", dialog.DialogName);

				return true;
			}

			return false;
		}

		public GalsaNia.BW.Game.Core.Triggers.Action CreateNew()
		{
			// New instances start with no dialog name set.
			return new StartDialog();
		}

		public string Name
		{
			get { return "Start Dialog"; }
		}
		#endregion
	}
}
