/*
 * Binds a list of actions to an event. When the assigned TriggerEvent raises Triggered, the
 * handler checks the remaining fire count and the optional Condition against the event context,
 * then runs every action with that context. Setting TriggerEvent moves the handler subscription
 * from the old event to the new one. RegisterWith and UnregisterFrom pass game registration on to
 * the condition, actions and event, and an explicit Dispose disposes all three.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.EventArguments;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Triggers
{
	/// <summary>
	/// A <see cref="Trigger"/> evaluates a certain <see cref="TriggerEvent"/> and executes an action
	/// if it's triggered and the condition evaluates true.
	/// </summary>
	public class Trigger : IDisposable
	{

		#region variables

		private readonly ActionCollection _actions;
		private TriggerEvent _triggerEvent;
		Condition _condition;

		[NonSerialized]
		private bool _disposed;

		#endregion

        #region properties

        private int _triggerCount;
        public int TriggerCount
        {
            get { return _triggerCount; }
            set { _triggerCount = value; }
        }

        private string _name;

		#endregion

		public Trigger()
		{
			_actions = new ActionCollection();
            _name = string.Empty;
            // -1 means unlimited, because the handler decrements only positive counts, and 0 means
            // the trigger no longer fires.
            _triggerCount = -1;
		}

        public Trigger(IEnumerable<Action> actions)
            :this()
        {
            // A null sequence gives a trigger with no actions.
            if (actions == null)
                actions = new ActionCollection();
            foreach (var item in actions)
            {
                _actions.Add(item);
            }
        }

		#region public methods

		/// <summary>
		/// The condition to be met to execute the trigger's action.
		/// </summary>
		public Condition Condition
		{
			get { return _condition; }
			set { _condition = value; }
		}

		/// <summary>
		/// The actions to be executed when the condition is met and a trigger is fired.
		/// </summary>
		public ActionCollection Actions
		{
			get
			{
				return _actions;
			}
		}

		/// <summary>
		/// The event which may trigger this instance.
		/// </summary>
		public TriggerEvent TriggerEvent
		{
			get { return _triggerEvent; }
			set
			{
				// Assigning the same event again does nothing. Otherwise the handler is removed
				// from the previous event first, so that event no longer fires this trigger.
				if ( value == _triggerEvent ) return;
				UnregisterTrigger();
				_triggerEvent = value;
				RegisterTrigger();
			}
		}

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
		
		#endregion

		#region private methods

		private void RegisterTrigger()
		{
			if ( _triggerEvent != null ) _triggerEvent.Triggered += OnTriggerEventTriggered;
		}

		private void OnTriggerEventTriggered( object sender, ItemEventArgs<IEventContext> e )
		{
            // An exhausted count blocks firing. For example, TriggerCount 2 runs the actions twice
            // (2, then 1, then 0), and later events are ignored.
            if (TriggerCount == 0)
                return;

			if ( _actions == null )		// no action - no execution
				return;

			if ( _condition != null && !_condition.Evaluate( e.Value ) )	// if condition isn't met, don't execute
				return;

			_actions.ExecuteAll( e.Value );
            // The count drops only after the actions have run, so an event whose condition fails
            // uses up nothing, and -1 stays unlimited.
            if (TriggerCount > 0)
            {
                _triggerCount--;
            }
        }

		private void UnregisterTrigger()
		{
			if ( _triggerEvent != null ) _triggerEvent.Triggered -= OnTriggerEventTriggered;
		}


		public void RegisterWith( GameInstance game )
		{
			if ( _condition != null ) _condition.RegisterWithGame( game );
			_actions.RegisterWithGame( game );
			if ( _triggerEvent != null ) _triggerEvent.RegisterWithGame( game );
		}

		internal void UnregisterFrom()
		{
			if ( _condition != null ) _condition.UnregisterFrom();
			if ( _triggerEvent != null ) _triggerEvent.UnregisterFromGame();
			_actions.UnregisterFromGame();
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// A call from the finalizer (explicitCall false) only marks the trigger as disposed and
		/// leaves the owned actions, condition and event alone.
		/// </summary>
		protected virtual void Dispose( bool explicitCall )
		{
			if ( _disposed ) return;
			if ( explicitCall )
			{
				_actions.Dispose();
				if ( _condition != null ) _condition.Dispose();
				if ( _triggerEvent != null ) _triggerEvent.Dispose();
			}
			_disposed = true;
		}

		~Trigger()
		{
			Dispose( false );
		}

		#endregion

	}

}
