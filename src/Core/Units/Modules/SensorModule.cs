/*
 * Gives a unit sensor-triggered effects. It listens for units entering map fields and queues an
 * effect on the owner and one on the other unit for every configured event whose match test,
 * faction relation and tags fit. When the owner itself enters, it checks the units sensoring it;
 * otherwise it checks the entering unit by its distance from the owner. The same events also
 * supply path pruning for other units' movement.
 */
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Units.Modules.Interfaces;
using static GalsaNia.BW.Game.Core.Units.Weapons.Tool;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
	public class SensorModule : Module, IMapListener, IFieldOccupationProvider
	{
		public enum SensorType
		{
			Radius,
			Sensoring,
			Sensored
		}
		
		/// <summary>
		/// One configured trigger: sensorType picks the match test, and selfinduced must equal
		/// whether the check came from the owner's own entry.
		/// </summary>
		private class SensorEvent
		{
			public int minDistance;
			public int maxDistance;
			public string effectName;
			public string effectOnOpponent;
			public TagCollection selfIncludeTags;
			public TagCollection selfExcludeTags;
			public TagCollection includeTags;
			public TagCollection excludeTags;
			public FactionRelation affectedFaction;
			public MovementModule.PathPruning pruning;
			public SensorType sensorType;
			public bool selfinduced;
		}

		private Map _map;
		private List<SensorEvent> _events;
		private readonly bool _mayStepOn;

		public SensorModule(bool mayStepOn)
		{
			_events = new List<SensorEvent>();
			_mayStepOn = mayStepOn;
		}

		public override void Deinit()
		{
			base.Deinit();
			RemoveListener();
		}

		public void AddEvent(SensorType sensorType, int minDistance, int maxDistance, string effectName, string effectOnOpponent, TagCollection selfIncludeTags, TagCollection selfExcludeTags, TagCollection includeTags, TagCollection excludeTags, FactionRelation affectedFaction, MovementModule.PathPruning pruning, bool selfinduced)
		{
			_events.Add(new SensorEvent() { sensorType = sensorType, minDistance = minDistance, maxDistance = maxDistance, effectName = effectName, effectOnOpponent = effectOnOpponent, includeTags = includeTags, excludeTags = excludeTags, selfIncludeTags = selfIncludeTags, selfExcludeTags = selfExcludeTags, affectedFaction = affectedFaction, pruning = pruning, selfinduced = selfinduced });
		}


		#region Map
		public void AddToMap(Map map, Hex field, SegmentDirection dir)
		{
			// Only the first call subscribes, so repeated AddToMap calls don't forward entries
			// twice; _map also tells RemoveListener whether there is a subscription to drop.
			if (_map == null)
			{
				_map = map;
				_map.Trigger.Global.UnitEntered += OnUnitEntered;
			}
		}

		private void OnUnitEntered(object sender, UnitFieldEventArgs e)
		{
			var owner = Container.Unit;
			var enteringUnit = e.Unit;

			if (enteringUnit == owner)
			{
				// this unit is entering. All units sensoring this unit may be affected.
				foreach (var otherUnit in owner.UnitsSensoringMe())
				{
					// Distance is measured from the owner to the other unit's current position.
					var dist = owner.Placement.GetDistance(otherUnit.Placement.Position);
					CheckUnit(otherUnit, dist, true);
				}
			}
			else
			{
				var dist = owner.Placement.GetDistance(e.Field);
				CheckUnit(enteringUnit, dist, false);
			}
		}

		private void CheckUnit(Unit otherUnit, int distance, bool selfinduced)
		{
			var owner = Container.Unit;
			var relation = owner.GetFactionRelation( otherUnit );
			// thisunit_senseOther holds otherUnit.InSensorRange of the owner's position, and
			// otherunit_senseThis holds the reverse; Sensored and Sensoring below read them in
			// that way.
			var thisunit_senseOther = otherUnit.InSensorRange(owner.Placement.Position);
			var otherunit_senseThis = owner.InSensorRange(otherUnit.Placement.Position);
			foreach( var sensorEvent in _events )
			{
				// Events with neither effect set are skipped, since they would queue nothing.
				if( string.IsNullOrEmpty( sensorEvent.effectName ) && string.IsNullOrEmpty( sensorEvent.effectOnOpponent ) )
					continue;

				var matching = false;
				switch (sensorEvent.sensorType)
				{
					case SensorType.Radius:
						// Radius is inclusive at both ends: min 1 and max 3 match distances 1, 2
						// and 3.
						if (distance >= sensorEvent.minDistance && distance <= sensorEvent.maxDistance)
						{
							matching = true;
						}
					break;
					case SensorType.Sensoring:
						matching = otherunit_senseThis;
					break;
					case SensorType.Sensored:
						matching = thisunit_senseOther;
					break;
				}

				// The faction test needs every bit of relation to be set in affectedFaction, so a
				// mask combining several relations matches each of them.
				if (matching && selfinduced == sensorEvent.selfinduced && (sensorEvent.affectedFaction & relation) == relation && owner.Tags.AreMatching(sensorEvent.selfIncludeTags, sensorEvent.selfExcludeTags) && otherUnit.Tags.AreMatching(sensorEvent.includeTags, sensorEvent.excludeTags))
				{
					owner.QueueUnitEffect(sensorEvent.effectName, otherUnit);
					otherUnit.QueueUnitEffect(sensorEvent.effectOnOpponent, owner);
				}
			}
		}

		public void MoveTo(Hex field, SegmentDirection dir)
		{
		}

		public Unit OtherUnitMovedOnYou(Unit otherUnit)
		{
			if (_mayStepOn)
				return otherUnit;
			return null;
		}

		public void RemoveFromMap()
		{
			RemoveListener();
		}

		private void RemoveListener()
		{
			if (_map != null)
			{
				_map.Trigger.Global.UnitEntered -= OnUnitEntered;
				_map = null;
			}
		}

		public void GetOccupationFlags(Unit unit, Hex field, ref NavLayer.FieldOccupationFlags occupation)
		{
		}
		#endregion

		/// <summary>
		/// The first event with pruning set whose faction and tag filters match decides the result,
		/// so event order matters; distance and sensorType play no part here.
		/// </summary>
		public MovementModule.PathPruning GetPathPruning(Unit unit)
		{
			var owner = Container.Unit;
			var relation = owner.GetFactionRelation( unit );
			foreach (var sensorEvent in _events)
			{
				if (sensorEvent.pruning != MovementModule.PathPruning.None && (sensorEvent.affectedFaction & relation) == relation && owner.Tags.AreMatching(sensorEvent.selfIncludeTags, sensorEvent.selfExcludeTags) && unit.Tags.AreMatching(sensorEvent.includeTags, sensorEvent.excludeTags))
					return sensorEvent.pruning;
			}
			return MovementModule.PathPruning.None;
		}
	}
}
