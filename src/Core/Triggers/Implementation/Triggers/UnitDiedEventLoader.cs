/*
 * Converts UnitDiedTriggerEvent to and from a node whose type attribute is "UnitDied". The unit
 * filter is kept in a "filter" child node.
 */
namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    using GalsaNia.BW.Game.Core.Resources;
    using GalsaNia.BW.Game.Core.Resources.Serialization;
    using GalsaNia.BW.Game.Core.Units.Filter;


    class UnitDiedEventLoader : ILoader<TriggerEvent>
    {
        public TriggerEvent Load(IGraphSerializer triggerNode)
        {
            // Any other type gives null, so a different loader can take the node.
            if (triggerNode.GetAttribute("type", "") != "UnitDied")
                return null;

            UnitDiedTriggerEvent result = new UnitDiedTriggerEvent();
            IGraphSerializer filterNode = triggerNode.GetChildNode("filter");
            // Without a filter child node, the new event keeps its default filter.
            if (filterNode != null)
                result.UnitFilter = FilterFactory.CreateUnitFilter(filterNode);

            return result;

        }

        public bool Save(TriggerEvent triggerEvent, IGraphSerializer triggerNode)
        {
            UnitDiedTriggerEvent send = triggerEvent as UnitDiedTriggerEvent;
            if (send != null)
            {
                triggerNode.SetAttribute("type", "UnitDied");
                // Unlike Load, which accepts a missing filter node, Save always creates one and
                // passes UnitFilter to SaveIUnitFilter whatever its value.
                IGraphSerializer filter = triggerNode.CreateChildNode("filter");
                FilterFactory.SaveIUnitFilter(filter, send.UnitFilter);
                return true;
            }

            // Returning false tells the caller that this loader does not handle this event type.
            return false;

        }


        public TriggerEvent CreateNew()
        {
            return new UnitDiedTriggerEvent();
        }


        public string Name
        {
            get
            {
                return "Unit Died";
            }
        }
    }
}
