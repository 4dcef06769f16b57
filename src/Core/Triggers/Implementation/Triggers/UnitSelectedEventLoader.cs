/*
 * Works like the fought loader but is keyed on "UnitSelected": Load builds a
 * UnitSelectedTriggerEvent and attaches a unit filter only when a "filter" child exists. Save
 * writes the type and a filter child, and its bool says whether the event was of this kind.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Units.Filter;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    class UnitSelectedEventLoader:ILoader<TriggerEvent>
    {
        public TriggerEvent Load(IGraphSerializer triggerNode)
        {
            if (triggerNode.GetAttribute("type", "") != "UnitSelected")
                return null;

            var trigger = new UnitSelectedTriggerEvent();

            // With no filter child, UnitFilter keeps the value the constructor gave it.
            var filterNode = triggerNode.GetChildNode("filter");
            if(filterNode != null)
                trigger.UnitFilter = FilterFactory.CreateUnitFilter(filterNode);

            return trigger;
        }

        public bool Save(TriggerEvent triggerEvent, IGraphSerializer triggerNode)
        {
            // The as-cast gives null for any other event class, which falls through to false.
            var ev = triggerEvent as UnitSelectedTriggerEvent;
            if (ev != null)
            {
                triggerNode.SetAttribute("type", "UnitSelected");
                var filterNode = triggerNode.CreateChildNode("filter");
                FilterFactory.SaveIUnitFilter(filterNode, ev.UnitFilter);

                return true;
            }
            return false;
        }

        public TriggerEvent CreateNew()
        {
            return new UnitSelectedTriggerEvent();
        }

        public string Name { get { return "Unit Selected"; } }
    }
}
