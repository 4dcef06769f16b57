using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Triggers
{
    /// <summary>
    /// A list of actions.
    /// </summary>
    public class ActionCollection : List<Action>, IDisposable
    {
        /// <summary>
        /// True if Disposed had already been called once.
        /// </summary>
        [NonSerialized]
        private bool _disposed;

        /// <summary>
        /// Executes all actions.
        /// Do not use directly!
        /// </summary>
        /// <param name="context">The event descriptor.</param>
        internal void ExecuteAll(Triggers.IEventContext context)
        {
            // Runs actions in list order. Adding or removing actions while this loop runs makes
            // the List enumerator throw.
            foreach (Action action in this)
            {
                action.Execute(context);
            }
        }

        /// <summary>
        /// Disposes all held actions.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The held actions are already disposed, so the finalizer need not run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the actions held in this Actionlist.
        /// Should only be called once. Subsequent calls will be ignored.
        /// </summary>
        /// <param name="explicitCall">True if disposed explicitly.</param>
        protected virtual void Dispose(bool explicitCall)
        {
            if (_disposed)
            {
                return; // ignore subsequent calls
            }

            // Only an explicit Dispose touches the held actions. From the finalizer they may
            // already be finalized and must not be used.
            if (explicitCall)
            {
                foreach (var action in this)
                {
                    action.Dispose();
                }
            }

            // Set on both paths, so a second call does nothing.
            _disposed = true;
        }

        /// <summary>
        /// Finalizes this instance.
        /// </summary>
        ~ActionCollection()
        {
            Dispose(false);
        }

        /// <summary>
        /// Register all contained actions with the given game.
        /// </summary>
        /// <param name="game">Game to register with.</param>
        public void RegisterWithGame(GameInstance game)
        {
            foreach (var act in this)
            {
                act.RegisterWithGame(game);
            }
        }

        /// <summary>
        /// Unregister all contained actions
        /// </summary>
        public void UnregisterFromGame()
        {
            foreach (var act in this)
            {
                act.UnregisterFromGame();
            }
        }
    }
}
