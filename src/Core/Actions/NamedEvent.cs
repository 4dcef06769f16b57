/*
 * Trigger action that forwards a named event string to the game's trigger manager, plus a loader
 * that keeps the name in the event attribute. RegisterWithGame must run first to capture the
 * trigger manager that Execute uses.
 */
namespace GalsaNia.BW.Game.Core.Actions
{
	using GalsaNia.BW.Game.Core.Triggers;
    using GalsaNia.BW.Game.Core.Game;
    using GalsaNia.BW.Game.Core.Resources;
    using GalsaNia.BW.Game.Core.Resources.Serialization;
	using GalsaNia.BW.Game.Unity.Rendering;
	using UnityEngine;

    public class NamedEvent : Action
    {
		private TriggerManager _triggers;

        public string Event { get; set; }

        public override void RegisterWithGame (GameInstance game)
        {
            base.RegisterWithGame (game);

            _triggers = game.Triggers;
        }

        public override void Execute(IEventContext e)
        {
			// Execute only passes the name on; what reacts to it is decided inside TriggerManager.
			_triggers.SendEvent(Event);
        }
    }

    public class NamedEventActionLoader : ILoader<Action>
    {
        #region ILoader<Action> implementation

        public Action Load (IGraphSerializer serializer)
        {
			if (serializer.GetAttribute("type", "") == "NamedEvent") {
				var actionInst = new NamedEvent() {
					Event = serializer.GetAttribute("event", "")
				};
				return actionInst;
            }
            return null;
        }

        public bool Save (Action item, IGraphSerializer serializer)
        {
            var conditionInst = item as NamedEvent;
            if (conditionInst != null) {
				serializer.SetAttribute("type", "NamedEvent");
                serializer.SetAttribute("event", conditionInst.Event);
                return true;
            }
            return false;
        }

		public Action CreateNew ()
		{
			var action = new NamedEvent();

			return action;
		}

		public string Name
		{
			get
			{
				return "NamedEvent";
			}
		}

        #endregion

		/// <summary>
		/// This ToString belongs to the loader and formats its fixed Name, giving Invoke event
		/// "NamedEvent"; the ?? fallback matters only if Name returned null.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Invoke event \"{0}\"", Name ?? string.Empty);
		}
    }
}
