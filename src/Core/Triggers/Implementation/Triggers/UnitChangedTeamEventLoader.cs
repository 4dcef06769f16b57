/*
 * Loads and saves UnitChangedTeamEvent on a trigger node. The node is tagged with "type"
 * "UnitChangedTeam", and the unit filter goes in a "filter" child built and written through
 * FilterFactory. Load treats the filter child as optional and leaves UnitFilter unset without it.
 * Save always creates that child and passes the event's current filter to FilterFactory.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Filter;
using GalsaNia.BW.Game.Core.Units.Modules;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    class UnitChangedTeamEventLoader : ILoader<TriggerEvent>
    {
        #region Implementation of ILoader<TriggerEvent>

        public TriggerEvent Load(IGraphSerializer triggerNode)
        {
            // Other trigger types return null, so only nodes of this type produce an event.
            if(triggerNode.GetAttribute("type", "") != "UnitChangedTeam")
            {
                return null;
            }

            var trigger = new UnitChangedTeamEvent();

            var filterNode = triggerNode.GetChildNode("filter");
            // Without a "filter" child the event is returned without a filter.
            if (filterNode != null)
            {
                trigger.UnitFilter = FilterFactory.CreateUnitFilter(filterNode);
            }

            return trigger;
        }

        public bool Save(TriggerEvent triggerEvent, IGraphSerializer triggerNode)
        {
            // Any other event type returns false and leaves the node unchanged.
            var unitChangedTeamEvent = triggerEvent as UnitChangedTeamEvent;
            if (unitChangedTeamEvent != null)
            {
                triggerNode.SetAttribute("type", "UnitChangedTeam");
                // The filter child is created even when UnitFilter is null; what FilterFactory
                // writes then is up to it.
                var filterNode = triggerNode.CreateChildNode("filter");
                FilterFactory.SaveIUnitFilter(filterNode, unitChangedTeamEvent.UnitFilter);

                return true;
            }

            return false;
        }

        public TriggerEvent CreateNew()
        {
            return new UnitChangedTeamEvent();
        }

        public string Name
        {
            get
            {
                return "Unit Changed Team";
            }
        }

        #endregion
    }
}
