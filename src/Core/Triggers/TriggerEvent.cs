/*
 * Base class for game events that can fire a trigger. A subclass subscribes to game events in
 * RegisterWithGame, detaches in UnregisterFromGame, and calls OnTriggered to raise Triggered with
 * an event context. Dispose calls UnregisterFromGame at most once, and the finalizer path skips
 * it. By default an event has no sub events and ignores calls to add or remove them.
 */
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.EventArguments;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Triggers
{
    public abstract class TriggerEvent : IDisposable
    {
        [NonSerialized]
        private bool _disposed;

        #region Event Registration
        public abstract void RegisterWithGame(GameInstance game);
        public abstract void UnregisterFromGame();
        #endregion

        #region Trigger Event
        public event EventHandler<ItemEventArgs<IEventContext>> Triggered;

        protected virtual void OnTriggered(ItemEventArgs<IEventContext> e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot lead to invoking null.
            var triggered = Triggered;
            if (triggered != null) triggered(this, e);
        }
        #endregion

        #region Sub Events
        public virtual IEnumerable<TriggerEvent> SubEvents
        {
            get { yield break; }
        }

        public virtual void AddSubEvent(TriggerEvent @event) { }
        public virtual void RemoveSubEvent(TriggerEvent @event) { }

        public virtual bool SupportsSubEvents
        {
            get { return false; }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool explicitCall)
        {
            if (_disposed) return;

            // Only an explicit Dispose touches the game, because during finalization other objects
            // may already have been collected.
            if (explicitCall)
            {
                UnregisterFromGame();
            }

            // after disposal do not allow triggered() to be called any more.
            _disposed = true;
        }

        ~TriggerEvent()
        {         
            Dispose(false);
        }
        #endregion
    }
}
