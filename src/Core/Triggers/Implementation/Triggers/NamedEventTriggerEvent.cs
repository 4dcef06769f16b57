/*
 * Fires each time the TriggerManager raises a named event whose name equals the Event property.
 */
namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    using GalsaNia.BW.Game.Core.EventArguments;
    using GalsaNia.BW.Game.Core.Game;

    public class NamedEventTriggerEvent : TriggerEvent
    {
        private TriggerManager triggers;
        
        public string Event { get; set; }

        public NamedEventTriggerEvent()
        {
            // Event starts as null until a name is assigned.
            Event = null;
        }

        public override void UnregisterFromGame()
        {
            if (this.triggers != null)
            {
                // Uses the manager kept at registration, so the handler is removed from the same
                // instance it was added to.
                triggers.NamedEventOccurred -= this.triggers_NamedEventOccurred;
                this.triggers = null;
            }
        }

        public override void RegisterWithGame(GameInstance game)
        {
            this.triggers = game.Triggers;
            this.triggers.NamedEventOccurred += this.triggers_NamedEventOccurred;
        }

        void triggers_NamedEventOccurred(object sender, NamedEventEventArgs e)
        {
            // Each match fires with an empty context, and the trigger can fire again on later
            // matching events.
            if (e.Event == this.Event)
                this.OnTriggered(new ItemEventArgs<IEventContext>(new EventContext()));
        }

        public override string ToString()
        {
            return string.Format("Event {0} Occured", this.Event);
        }
    }
}
