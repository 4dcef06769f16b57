using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Filter;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using System.Linq;
using GalsaNia.BW.Game.Core.EventArguments;
using System.ComponentModel;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    /// <summary>
    /// Event fires when one unit approaches another.
    /// </summary>
	public class UnitProximityTriggerEvent : TriggerEvent
	{
        // Which unit is triggering this event.
        private IUnitFilter _triggeringUnitFilter;
        // Which unit is the target.
        private IUnitFilter _targetUnitFilter;
        // Which map do we use for registering for Global trigger events?
        private Map _map;
        // Distance between the two units in this event.
        private int _distance;
        // Which units do we iterate over to search for the target unit?
        private UnitManager _units;

        public UnitProximityTriggerEvent()
        {
            this.Distance = 0;
        }

        /// <summary>
        /// Each call adds one more UnitEntered subscription, so call it once per UnregisterFromGame
        /// or the event fires repeatedly.
        /// </summary>
        public override void RegisterWithGame(GameInstance game)
        {
            _map = game.Map;
            _map.Trigger.Global.UnitEntered += this.OnUnitEnetered;
            _units = game.Units;
        }

        public override void UnregisterFromGame()
        {
            // This guard makes the method harmless before RegisterWithGame and when it is called
            // twice.
            if (_map != null)
            {
                _map.Trigger.Global.UnitEntered -= this.OnUnitEnetered;
                _map = null;
            }
            _units = null;
        }

        /// <summary>
        /// When a unit enters a field, check to see if it matches the filter for what units can fire these events
        /// If so, iterate over all the other units on the map, and see if any of them match the target unit filter
        /// and are within _distance.
        /// </summary>
        private void OnUnitEnetered(object sender, UnitFieldEventArgs e)
        {
            // A null triggering filter matches every unit.
            bool unitMatch = (_triggeringUnitFilter != null && _triggeringUnitFilter.Match(e.Unit)) || (_triggeringUnitFilter == null);
            if (!unitMatch)
            {
                return;
            }

            bool foundTarget = false;
            // We iterate over all the other units, and search for any that match our Target Unit Filter and are closer than distance.
            foreach (Unit targetCheck in _units.GetUnits().Where(each => !ReferenceEquals(each, e.Unit) && (_targetUnitFilter == null || _targetUnitFilter.Match(each))))
            {
                int distance = targetCheck.Placement.GetDistance(e.Unit.Placement.Position);
                // The test is inclusive, so a target exactly Distance away counts.
                if (distance <= Distance)
                {
                    foundTarget = true;
                }
            }
            if (unitMatch)
            {
                if (foundTarget)
                {
                    // Handlers read the unit and the field it entered under the keys "unit" and
                    // "field".
                    this.OnTriggered(new ItemEventArgs<IEventContext>(new EventContext("unit", e.Unit, "field", e.Field)));
                }
            }
        }

        [Browsable(false)]
        public IUnitFilter TriggeringUnitFilter
        {
            get { return _triggeringUnitFilter; }
            set { _triggeringUnitFilter = value; }
        }

        [Browsable(false)]
        public IUnitFilter TargetUnitFilter
        {
            get { return _targetUnitFilter; }
            set { _targetUnitFilter = value; }
        }

        public override string ToString()
        {
            return string.Format("Unit matching {0} approaches unit matching {1}", _triggeringUnitFilter, _targetUnitFilter);
        }

        public int Distance
        {
            get { return _distance; }
            set { _distance = value; }
        }
	}


    /// <summary>
    /// Implementation of the ILoader interface that can load, create and save UnitProximityTriggerEvents.
    /// </summary>
    class UnitProximityEventLoader : ILoader<TriggerEvent>
    {
        public TriggerEvent Load(IGraphSerializer triggerNode)
        {
            // Null means this node is not a UnitProximity trigger.
            if (triggerNode.GetAttribute("type", "") != "UnitProximity")
            {
                return null;
            }

            UnitProximityTriggerEvent unitProximity = new UnitProximityTriggerEvent();
            // An absent "distance" attribute loads as 1, and Save omits it when the value is 1, so
            // the round trip stays exact. A new event from CreateNew starts at 0, which is written
            // out explicitly.
            unitProximity.Distance = triggerNode.GetAttribute<int>("distance", 1);

            IGraphSerializer unitFilter = triggerNode.GetChildNode("triggeringunitfilter");
            // A missing child node leaves the filter null, which matches any unit.
            if (unitFilter != null)
            {
                unitProximity.TriggeringUnitFilter = FilterFactory.CreateUnitFilter(unitFilter);
            }

            unitFilter = triggerNode.GetChildNode("targetunitfilter");
            if (unitFilter != null)
            {
                unitProximity.TargetUnitFilter = FilterFactory.CreateUnitFilter(unitFilter);
            }

            return unitProximity;
        }

        public bool Save(TriggerEvent triggerEvent, IGraphSerializer triggerNode)
        {
            UnitProximityTriggerEvent unitProximityEvent = triggerEvent as UnitProximityTriggerEvent;
            if (unitProximityEvent != null)
            {
                triggerNode.SetAttribute("type", "UnitProximity");
                if (unitProximityEvent.Distance != 1)
                {
                    triggerNode.SetAttribute("distance", unitProximityEvent.Distance);
                }
                // Both filter nodes are always created, even when a filter is null.
                IGraphSerializer unitFilterNode = triggerNode.CreateChildNode("triggeringunitfilter");
                FilterFactory.SaveIUnitFilter(unitFilterNode, unitProximityEvent.TriggeringUnitFilter);
                unitFilterNode = triggerNode.CreateChildNode("targetunitfilter");
                FilterFactory.SaveIUnitFilter(unitFilterNode, unitProximityEvent.TargetUnitFilter);
                return true;
            }
            // Other event types write nothing to the node.
            return false;
        }

        public TriggerEvent CreateNew()
        {
            return new UnitProximityTriggerEvent();
        }

        public string Name
        {
            get { return "Unit Proximity"; }
        }
    }

}
