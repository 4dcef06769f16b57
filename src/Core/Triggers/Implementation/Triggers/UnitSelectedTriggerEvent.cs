/*
 * Holds a trigger event that fires when a unit is selected, plus two loaders that turn trigger
 * events into serializer nodes and back. UnitSelectedTriggerEvent subscribes to the game's unit
 * manager on registration, filters each selected unit, and raises its trigger with the unit in an
 * event context under the key "unit". AllDestroyedEventLoader reads only nodes whose type
 * attribute is "AllDestroyed", and writes the type and a filter child only for an
 * AllDestroyedTriggerEvent.
 */
using System.ComponentModel;
using GalsaNia.BW.Game.Core.EventArguments;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Filter;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    public class UnitSelectedTriggerEvent : TriggerEvent
    {
        private IUnitFilter _unitFilter;
        private UnitManager _units;

        /// <summary>
        /// Keeps the manager so UnregisterFromGame can detach the same handler later.
        /// </summary>
        public override void RegisterWithGame(GameInstance game)
        {
            _units = game.Units;
            _units.OnUnitSelected += OnUnitSelected;
        }

        /// <summary>
        /// Returns early if never registered; clearing the reference makes a second call do
        /// nothing.
        /// </summary>
        public override void UnregisterFromGame()
        {
            if (_units == null) return;
            _units.OnUnitSelected -= OnUnitSelected;
            _units = null;
        }

        private void OnUnitSelected(object sender, UnitEventArgs e)
        {
            if (e.Unit == null) return;
            // A null filter matches every unit; otherwise Match decides.
            if ((UnitFilter != null && UnitFilter.Match(e.Unit)) || (UnitFilter == null))
            {
                OnTriggered(new ItemEventArgs<IEventContext>(new EventContext("unit", e.Unit)));
            }
        }

        [Browsable(false)]
        public IUnitFilter UnitFilter
        {
            get { return _unitFilter; }
            set { _unitFilter = value; }
        }

        public override string ToString()
        {
            // string.Format prints a null filter as an empty string.
            return string.Format("Unit matching {0} was selected", UnitFilter);
        }
    }

    /// <summary>
    /// Composite event with no data of its own: its load and save overrides read and write nothing.
    /// </summary>
    class OneTriggeredEventLoader : CompositeTriggerEventLoader<OneTriggeredEvent>
    {
        protected override void LoadSubClass(OneTriggeredEvent @event, IGraphSerializer serializer)
        {
        }

        protected override void SaveSubClass(OneTriggeredEvent item, IGraphSerializer serializer)
        {
        }

        protected override string TypeName
        {
            get { return "one triggered"; }
        }

        protected override OneTriggeredEvent CreateNewCompositeEvent()
        {
            return new OneTriggeredEvent();
        }

        public override string Name
        {
            get { return "One triggered"; }
        }
    }

    class AllDestroyedEventLoader : ILoader<TriggerEvent>
    {
        public TriggerEvent Load(IGraphSerializer triggerNode)
        {
            // Returns null for any other type, so a caller can tell this loader does not handle
            // the node.
            var type = triggerNode.GetAttribute("type", "");
            if (type != "AllDestroyed")
                return null;
            AllDestroyedTriggerEvent e = new AllDestroyedTriggerEvent();
            // The filter is optional; without a filter node the event keeps its default filter.
            IGraphSerializer filterNode = triggerNode.GetChildNode("filter");
            if (filterNode != null)
            {
                e.UnitFilter = FilterFactory.CreateUnitFilter(filterNode);
            }
            return e;
        }

        /// <summary>
        /// Returns false for any other event type and writes nothing; otherwise it always creates a
        /// filter child.
        /// </summary>
        public bool Save(TriggerEvent triggerEvent, IGraphSerializer triggerNode)
        {
            AllDestroyedTriggerEvent t = triggerEvent as AllDestroyedTriggerEvent;
            if (t != null)
            {
                triggerNode.SetAttribute("type", "AllDestroyed");
                var filterNode = triggerNode.CreateChildNode("filter");
                FilterFactory.SaveIUnitFilter(filterNode, t.UnitFilter);
                return true;
            }
            return false;
        }

        public TriggerEvent CreateNew()
        {
            return new AllDestroyedTriggerEvent();
        }

        public string Name
        {
            get { return "All Destroyed"; }
        }
    }
}
