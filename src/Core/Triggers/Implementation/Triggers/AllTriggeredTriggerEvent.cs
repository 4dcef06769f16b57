/*
 * A composite trigger that fires once, after every sub-event has fired at least once. It keeps one
 * flag per sub-event, matched by index to SubEventsInternal, plus a latch that stops it from
 * firing again.
 */
namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    using System.Collections.Generic;
    using System.Linq;
    using GalsaNia.BW.Game.Core.Game;
    using GalsaNia.BW.Game.Core.EventArguments;

    public class AllTriggeredTriggerEvent : CompositeTriggerEvent
    {
        private readonly List<bool> _triggered;

        private bool _allTriggered;

        public AllTriggeredTriggerEvent()
        {
            _triggered = new List<bool>();
        }

        /// <summary>
        /// Returns the flag list itself, so changes made through it affect the trigger.
        /// </summary>
        internal List<bool> TriggeredList
        {
            get
            {
                return this._triggered;
            }
        }

        /// <summary>
        /// While this is true, sub-event triggers are ignored. Setting it back to false allows
        /// firing again, but flags already set stay set.
        /// </summary>
        public bool AllTriggered
        {
            get
            {
                return this._allTriggered;
            }
            set { this._allTriggered = value; }
        }

        public override void RegisterWithGame(GameInstance game)
        {
            base.RegisterWithGame(game);
            // Pads the flag list with false until every sub-event has a flag. Existing flags are
            // kept, and surplus flags are not removed.
            while (this._triggered.Count < this.SubEventsInternal.Count)
            {
                this._triggered.Add(false);
            }
        }

        public override void RemoveSubEvent(TriggerEvent @event)
        {
            // The sub-event's flag goes with it, so the remaining flags keep their sub-events.
            int index = this.SubEventsInternal.IndexOf(@event);
            // The index has to be looked up before base.RemoveSubEvent runs, because once the
            // sub-event is removed IndexOf returns -1.
            if (index >= 0 && index < this._triggered.Count)
            {
                this._triggered.RemoveAt(index);
            }
            base.RemoveSubEvent(@event);
        }

        protected override void OnSubEventTriggered(TriggerEvent e, IEventContext c)
        {
            if (this._allTriggered == true) return;
            this._triggered[this.SubEventsInternal.IndexOf(e)] = true;
            // For example, with flags [true, false, true] this returns here until the second
            // sub-event fires.
            if (this._triggered.Any(each => each == false)) return;

            this.OnTriggered(new ItemEventArgs<IEventContext>(c));
            // The latch is set only after OnTriggered has returned.
            this._allTriggered = true;
        }
    }
}
