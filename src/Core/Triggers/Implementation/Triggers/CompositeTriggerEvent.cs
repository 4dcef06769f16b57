/*
 * Builds a trigger event out of child events. Each child added is kept in a list and has its
 * Triggered event subscribed, and each child removed is unsubscribed. Game registration and
 * unregistration are passed on to every child. Subclasses react when a child fires by overriding
 * the protected OnSubEventTriggered, which receives the firing child and its event context.
 */
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.EventArguments;
using GalsaNia.BW.Game.Core.Game;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    public abstract class CompositeTriggerEvent : TriggerEvent
    {
        private readonly List<TriggerEvent> _subEvents;

        protected CompositeTriggerEvent()
        {
            _subEvents = new List<TriggerEvent>();
        }

        #region TriggerEvent other overrides

        public sealed override bool SupportsSubEvents
        {
            get { return true; }
        }

        /// <summary>
        /// Registration goes only to the children; the composite hooks nothing into the game
        /// itself.
        /// </summary>
        public override void RegisterWithGame(GameInstance game)
        {
            foreach (var subEvent in _subEvents)
            {
                subEvent.RegisterWithGame(game);
            }
        }

        public override void UnregisterFromGame()
        {
            foreach (var subEvent in _subEvents)
            {
                subEvent.UnregisterFromGame();
            }
        }

        #endregion

        #region sub events

        public override void AddSubEvent(TriggerEvent @event)
        {
            _subEvents.Add(@event);
            RegisterEvent(@event);
        }

        private void RegisterEvent(TriggerEvent @event)
        {
            @event.Triggered += OnSubEventTriggered;
        }

        public override void RemoveSubEvent(TriggerEvent @event)
        {
            _subEvents.Remove(@event);
            UnregisterEvent(@event);
        }

        private void UnregisterEvent(TriggerEvent @event)
        {
            @event.Triggered -= OnSubEventTriggered;
        }

        /// <summary>
        /// Casts the sender to TriggerEvent, so a Triggered event raised with any other sender
        /// throws here.
        /// </summary>
        private void OnSubEventTriggered(object sender, ItemEventArgs<IEventContext> e)
        {
            OnSubEventTriggered((TriggerEvent) sender, e.Value);
        }

        protected virtual void OnSubEventTriggered(TriggerEvent e, IEventContext c)
        {
        }

        public sealed override IEnumerable<TriggerEvent> SubEvents
        {
            get { return _subEvents; }
        }

        /// <summary>
        /// This is a mutable view of the same list, but items added through it do not get the
        /// Triggered subscription that AddSubEvent sets up.
        /// </summary>
        protected IList<TriggerEvent> SubEventsInternal
        {
            get { return _subEvents; }
        }

        #endregion
    }
}
