using System;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Layers
{
	/// <summary>
	/// Handles everything regarding triggers.
	/// This layer is based on the HexMap layer and thus has some
	/// standard functionality to save a list of a certain type.
	/// </summary>
	public class TriggerLayer : HexMap<FieldBus>
	{
		/// <summary>
		/// Boolean which tells us if we are currently running
		/// </summary>
		private bool _running;

		/// <summary>
		/// The global FieldBus which exists only once and will forward
		/// any event to every subscriber.
		/// </summary>
		public FieldBus Global;

		/// <summary>
		/// Creates a new TriggerLayer given a GameProcessor in order to hook
		/// up to its events.
		/// </summary>
		/// <param name="processor">GameProcessor this layer should listen to to set itself up/down</param>
		public TriggerLayer(GameProcessor processor)
		{
			// subscribe to events of processor
			processor.GameStarted += new EventHandler<GameProcessorEventArgs>(processor_GameStarted);
			// The layer subscribes to the processor and never unsubscribes, so it stays alive as
			// long as the processor does.
			processor.GameStopped += new EventHandler<EventArgs>(processor_GameStopped);

			// create the global fieldbus
			Global = new FieldBus();
		}

		/// <summary>
		/// Being executed when the game is stopping.
		/// <note>This could be where we deregister events about
		/// specific fields like deregistering ourselvs from
		/// the field changed event of the ColorMapLayer</note>
		/// </summary>
		/// <param name="sender">Sender of this event</param>
		/// <param name="e">Empty event args</param>
		private void processor_GameStopped(object sender, EventArgs e)
		{
			_running = false;
		}

		/// <summary>
		/// Being called when the processor starts the game.
		/// <note>This could be where we register events about
		/// specific fields like the OnFieldChanged event of the
		/// ColorMapLayer</note>
		/// </summary>
		/// <param name="sender">Sender of this event</param>
		/// <param name="e">Empty event args</param>
		private void processor_GameStarted(object sender, EventArgs e)
		{
			_running = true;
		}

		/// <summary>
		/// Returns the field bus for the given hex or null
		/// if the hex is out of bounds.
		/// If the specific hex has no fieldbus yet, a new one will
		/// be created on the fly.
		/// </summary>
		/// <param name="x">x coordinate</param>
		/// <param name="y">y coordinate</param>
		/// <returns>FieldBus for the given hex or null.</returns>
		public override FieldBus GetData(int x, int y)
		{
			// are we even in bounds
			if (x >= 0 && y >= 0 && x < _width && y < _height)
			{
				// then look if we already have a bus here
				var bus = base.GetData(x, y);

				// If not, create a new one on the fly.
				if (bus == null)
				{
					// Reading a field creates its bus; use HasData to test for one without
					// allocating.
					bus = new FieldBus();
					SetData(x, y, bus);
				}

				// return the bus
				return bus;
			}

			// we are out of bounds, return null
			return null;
		}

		/// <summary>
		/// Returns true if the given hex has a FieldBus, false if not.
		/// </summary>
		/// <param name="field">Hex field</param>
		/// <returns>true if the field has a FieldBus, false if not.</returns>
		public bool HasData(Hex field)
		{
			// Unlike GetData, this never creates a bus, so the Fire methods stay free of
			// allocation for fields nobody listens to.
			return HasData(field.X, field.Y);
		}

		/// <summary>
		/// Returns true if the given hex has a FieldBus, false if not.
		/// </summary>
		/// <param name="x">x coordinate</param>
		/// <param name="y">y coordinate</param>
		/// <returns>true if the field has a FieldBus, false if not.</returns>
		public bool HasData(int x, int y)
		{
			// are we even in bounds
			if (x >= 0 && y >= 0 && x < _width && y < _height)
			{
				// then look if we already have a bus here
				var bus = base.GetData(x, y);

				// return if we have one or not
				return bus != null;
			}

			// we are out of bounds, return false
			return false;
		}

		/// <summary>
		/// Fires the OnUnitEntered event for the given hex and unit
		/// </summary>
		/// <param name="field">Hex we fire that event on</param>
		/// <param name="unit">Unit that entered</param>
		public void FireUnitEntered(Hex field, Unit unit)
		{
			// only fire events if we are supposed to be running
			if (_running)
			{
				// are we supposed to have a specific bus?
				if (this.HasData(field))
				{
					// fire the event on the fieldbus
					this[field].FireUnitEntered(field, unit);
				}

				// fire the global event also
				this.Global.FireUnitEntered(field, unit);
			}
		}

		/// <summary>
		/// Fires the OnUnitLeft event for the given hex and unit
		/// </summary>
		/// <param name="field">Hex we fire that event on</param>
		/// <param name="unit">Unit that left</param>
		public void FireUnitLeft(Hex field, Unit unit)
		{
			// only fire events if we are supposed to be running
			if (_running)
			{
				// are we supposed to have a specific bus?
				if (this.HasData(field))
				{
					// fire the event on the fieldbus
					this[field].FireUnitLeft(field, unit);
				}

				// fire the global event also
				this.Global.FireUnitLeft(field, unit);
			}
		}

		/// <summary>
		/// Fires the OnFieldDiscovered event for the given hex and team
		/// </summary>
		/// <param name="field">Hex we fire that event on</param>
		/// <param name="team">Team which discovered it</param>
		public void FireFieldDiscovered(Hex field, int team)
		{
			// only fire events if we are supposed to be running
			if (_running)
			{
				// are we supposed to have a specific bus?
				if (this.HasData(field))
				{
					// fire the event on the fieldbus
					this[field].FireFieldDiscovered(field, team);
				}

				// fire the global event also
				this.Global.FireFieldDiscovered(field, team);
			}
		}
	}
}
