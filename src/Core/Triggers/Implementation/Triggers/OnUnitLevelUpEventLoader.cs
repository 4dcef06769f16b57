/*
 * Loads and saves UnitLevelUp trigger events. Load returns null for a node whose "type" is
 * anything else, and Save returns false for other event classes, so each side signals that the
 * input is not this loader's. The only payload is an optional unit filter, kept in a "filter"
 * child node that FilterFactory reads and writes. Name and CreateNew give the label and a blank
 * event.
 */
using GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Filter;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    internal class OnUnitLevelUpEventLoader : ILoader<TriggerEvent>
    {
        public TriggerEvent Load(IGraphSerializer triggerNode)
        {
            string triggerType = triggerNode.GetAttribute("type", "");

            if (triggerType != "UnitLevelUp")
                return null;

            var trigger = new UnitLevelUpTriggerEvent();
            var filterNode = triggerNode.GetChildNode("filter");
            // Without a filter child, UnitFilter keeps whatever default the event's constructor
            // gives it.
            if (filterNode != null)
            {
                trigger.UnitFilter = FilterFactory.CreateUnitFilter(filterNode);
            }
            return trigger;
        }

        public bool Save(TriggerEvent triggerEvent, IGraphSerializer triggerNode)
        {
            var trigger = triggerEvent as UnitLevelUpTriggerEvent;
            if (trigger != null)
            {
                triggerNode.SetAttribute("type", "UnitLevelUp");
                // Save always creates the "filter" child, even when UnitFilter is null.
                var filterNode = triggerNode.CreateChildNode("filter");
                FilterFactory.SaveIUnitFilter(filterNode, trigger.UnitFilter);
                return true;
            }

            return false;
        }

        public TriggerEvent CreateNew()
        {
            return new UnitLevelUpTriggerEvent();
        }

        public string Name
        {
            get { return "Unit Levelup"; }
        }
    }
}
