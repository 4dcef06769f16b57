/*
 * Trigger action that adds a named character to a dialog at a position, or removes it from the
 * dialog. The dialog is either looked up by name or, when no name is set, the dialog manager's
 * current one. RegisterWithGame must run before Execute, because it supplies the dialog manager.
 * The loader reads and writes the action as serializer attributes and leaves default values out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Dialogs;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Actions
{
	public class DialogCharacter : Triggers.Action
	{
		/// <summary>
		/// Position passed to AddCharacter. The loader sets it to -1 when no "position" attribute
		/// exists, and Save leaves -1 unwritten.
		/// </summary>
		private int _index;
		private string _character;
        private bool _remove;
        private string _dialogName;
        private DialogManager _dialogs;

        public int Index { get { return _index; } set {_index = value; } }
        public string Character { get { return _character; } set {_character = value; } }
        public bool Remove { get { return _remove; } set {_remove = value; } }
        public string DialogName { get { return _dialogName; } set { _dialogName = value; } }

        public override void RegisterWithGame(GameInstance game)
        {
			base.RegisterWithGame(game);
            _dialogs = game.Dialogs;       
        }

        public override void Execute(IEventContext e)
        {
            // A null or empty character name makes the action do nothing.
            if (string.IsNullOrEmpty(_character))
            {
                return;
            }
            // A null or empty dialog name means the manager's current dialog. A name that is not
            // found gives null, and the action then does nothing.
            Dialog dlg = (string.IsNullOrEmpty(_dialogName)) ? _dialogs.CurrentDialog : _dialogs.Repository.GetDialog(_dialogName);
            if (dlg == null)
            {
                return;
            }
            // Removal ignores the index.
            if (_remove)
            {
                dlg.RemoveCharacter(_character);
            }
            else
            {
                dlg.AddCharacter(_character, _index);
            }
        }

    	public override string ToString()
    	{
            // Example: Remove false, Character "A", Index 2, DialogName "D" gives: Add character
            // "A" at index 2 to dialog "D". With Remove true the index part is empty and "from"
            // replaces "to".
            return string.Format("{0} character \"{1}\"{2} " + (_remove ? "from" : "to") + " dialog \"{3}\"",
    		           _remove?"Remove":"Add",
    		           Character ?? string.Empty,
    		           (_remove ? "" : " at index " + _index),
    		           DialogName ?? string.Empty);
    	}
	}

	public class DialogCharacterActionLoader : ILoader<GalsaNia.BW.Game.Core.Triggers.Action>
	{
		public GalsaNia.BW.Game.Core.Triggers.Action Load(IGraphSerializer serializer)
		{
			// Any other type value yields null and no action.
			if(serializer.GetAttribute("type","")=="DialogCharacter")
			{
				DialogCharacter trigger = new DialogCharacter();
                // The "character" attribute is required; without it no action is produced.
                if (!serializer.HasAttribute("character"))
                {
                    return null;
                }
				trigger.Character = serializer.GetAttribute("character", "");
				trigger.Index =serializer.GetAttribute<int>("position", -1);
				trigger.Remove = serializer.GetAttribute<bool>("remove", false);
                if (serializer.HasAttribute("dialog"))
                {
                    trigger.DialogName = serializer.GetAttribute("dialog", "");
                }
				return trigger;
			}
			return null;
		}

        public bool Save(GalsaNia.BW.Game.Core.Triggers.Action item, IGraphSerializer serializer)
		{
			DialogCharacter trigger = item as DialogCharacter;
			if(trigger != null)
			{
				serializer.SetAttribute("type", "DialogCharacter");
                // Replaces a null Character on the action itself with an empty string before
                // writing it.
                trigger.Character = trigger.Character ?? string.Empty;
                serializer.SetAttribute("character", trigger.Character);
				// Position is written only when it is not -1, remove only when true, and dialog
				// only when non-empty. Load restores the same defaults, so a round trip keeps the
				// values. A missing dialog becomes null, which Execute treats like an empty name.
				if(trigger.Index!=-1)
				{
					serializer.SetAttribute("position", trigger.Index);	
				}
                if (trigger.Remove)
                {
				    serializer.SetAttribute("remove", trigger.Remove);
                }
                if (!string.IsNullOrEmpty(trigger.DialogName))
                {
				    serializer.SetAttribute("dialog", trigger.DialogName);
                }
				return true;
			}
			return false;
		}

		public GalsaNia.BW.Game.Core.Triggers.Action CreateNew()
		{
			return new DialogCharacter();
		}

		public string Name { get { return "Dialog Character"; } }
	}
}
