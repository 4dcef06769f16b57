/*
 * Keeps game components in a pending list and an initialized list, and drives them on each Update.
 * Update first keeps only entries that are GameComponent instances, then moves pending components
 * across, then sorts the initialized ones and updates those that ask for it. At most one component
 * is initialized per Update, in registration order. A component whose InitializeComponent returns
 * false blocks all later ones until it succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Unity.Components;

namespace GalsaNia.BW.Game.Core.Components
{
	public class ComponentRegistry
	{
		private List<IGameComponent> _pendingInitialization = new List<IGameComponent>();
		private List<IGameComponent> _initializedComponents = new List<IGameComponent>();

		public IEnumerable<IGameComponent> Pending
		{
			get { return _pendingInitialization; }
		}

		public IEnumerable<IGameComponent> Initialized
		{
			get { return _initializedComponents; }
		}

		/// <summary>
		/// Lazily yields initialized components that still report loading as incomplete; it is
		/// re-evaluated on each enumeration.
		/// </summary>
		public IEnumerable<IGameComponent> Loading
		{
			get
			{
				foreach( var component in _initializedComponents )
				{
					if( !component.IsLoadingComplete )
					{
						yield return component;
					}
				}
			}
		}

		public void Register( IGameComponent gameComponent )
		{
			_pendingInitialization.Add( gameComponent );
		}


		public void Update( float deltaTime )
		{
			_initializedComponents = _initializedComponents.Where(each => each as GameComponent != null).ToList();
			InitializePendingComponents();
			UpdateComponents( deltaTime );
		}

		private void UpdateComponents( float deltaTime )
		{
			// Sorting uses the components' default comparer, so their own comparison decides the
			// update order.
			_initializedComponents.Sort();
			foreach( var component in _initializedComponents )
			{
				if( component.IsUpdateRequired )
				{
					component.UpdateComponent( deltaTime );
				}
			}
		}

		private void InitializePendingComponents()
		{
			if( _pendingInitialization.Count == 0 ) return;
			var initialized = new List<IGameComponent>();
			foreach( var component in _pendingInitialization )
			{
				var result = component.InitializeComponent();

				if( result )
				{
					component.Initialized = true;
					initialized.Add( component );
					// Both branches break, so only the first pending component is tried per call.
					// For example, with A and B pending, one Update initializes A and the next one
					// B; if A fails, B keeps waiting.
					break;
				}
				else
				{
					break;
				}
			}
			foreach( var component in initialized )
			{
				_pendingInitialization.Remove( component );
				_initializedComponents.Add( component );
			}
		}

		/// <summary>
		/// Only initialized components get DeinitializeComponent; pending ones are simply dropped.
		/// </summary>
		public void DeinitializeComponents()
		{
			foreach( var component in _initializedComponents )
			{
				component.DeinitializeComponent();
				component.Initialized = false;
			}
			_initializedComponents.Clear();
			_pendingInitialization.Clear();
		}

		public T Find<T>() where T : class , IGameComponent
		{
			_initializedComponents = _initializedComponents.Where(each => each as GameComponent != null).ToList();
			_pendingInitialization = _pendingInitialization.Where(each => each as GameComponent != null).ToList();
			// Pending components are searched first, so a T still awaiting initialization is
			// returned ahead of an initialized one; the result is null when neither list has a T.
			var result = _pendingInitialization.Find(c => c is T) as T;
			if( result == null )
				result = _initializedComponents.Find(c => c is T) as T;
			return result;
		}
	}
}
