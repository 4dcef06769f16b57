/*
 * Holds an action's type along with its cooldown counters, and parses type names from text into
 * ActionType.
 */
using System;

namespace GalsaNia.BW.Game.Core.Units
{
	public struct ActionTemplate
	{
		public ActionType Type;

		internal static ActionType GetTypeFromString(string typeName)
		{
			switch (typeName)
			{
				case "a": case "attack": return ActionType.Attack;
				case "m": case "move": return ActionType.Move;
				case "j": case "joker": return ActionType.Joker;
				// Both repair and support become Repair, while hide has no one-letter alias.
				case "r": case "repair": case "support": return ActionType.Repair;
                case "hide": return ActionType.Hide;
				// Unknown names throw instead of falling back to a default.
				default: throw new Exception("Unknown ActionType " + typeName);
			}
		}
	}

	public class Action
	{
		public ActionType Type;
		public int Cooldown;
		public int CooldownLeft;
		public event EventHandler<EventArgs> Highlighted;

		public bool IsReady()
		{
			// An action is ready only when CooldownLeft is exactly zero.
			return CooldownLeft == 0;
		}

		public void Highlight()
		{
			if (Highlighted != null)
				Highlighted(this, new EventArgs());
		}
	}
}
