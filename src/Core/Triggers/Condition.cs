/*
 * Base class for trigger conditions: subclasses must implement Evaluate and may override the hooks
 * for registering with a game, unregistering and managing child conditions, all of which do
 * nothing by default. SubConditions yields nothing and SupportsSubConditions is false unless
 * overridden. Disposal follows the standard dispose pattern, with a flag so the body runs once and
 * a finalizer that calls Dispose(false).
 */
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Game;

namespace GalsaNia.BW.Game.Core.Triggers
{
    public abstract class Condition : IDisposable
    {

        /// <summary>
        /// NonSerialized keeps the disposed flag out of runtime serialization.
        /// </summary>
        [NonSerialized]
        private bool _disposed;

        public abstract bool Evaluate(IEventContext iEventContext);

        public virtual void RegisterWithGame(GameInstance game)
        {
            //do nothing by default
        }

        public virtual void UnregisterFrom()
        {
            //do nothing by default
        }

        public virtual IEnumerable<Condition> SubConditions
        {
            get
            {
                //return empty set
                yield break;
            }
        }

        public virtual void AddSubCondition(Condition condition)
        {
            //do nothing by default
        }

        public virtual void RemoveSubCondition(Condition condition)
        {
            //do nothing by default
        }

        public virtual bool SupportsSubConditions
        {
            get { return false; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The finalizer passes false and Dispose() passes true, and overrides can use this to tell
        /// the two cases apart.
        /// </summary>
        protected virtual void Dispose(bool explicitCall)
        {
            if (_disposed)
                return;
            _disposed = true;
        }

        ~Condition()
        {
            Dispose(false);
        }
    }
}
