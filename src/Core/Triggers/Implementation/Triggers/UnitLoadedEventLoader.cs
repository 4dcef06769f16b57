/*
 * Converts UnitLoadedTriggerEvent to and from a node whose type attribute is "UnitLoaded". It
 * stores two unit filters: the container unit's in "containerunitfilter" and the loaded unit's in
 * "loadedunitfilter".
 */
namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    using GalsaNia.BW.Game.Core.Resources;
    using GalsaNia.BW.Game.Core.Resources.Serialization;
    using GalsaNia.BW.Game.Core.Units.Filter;

    class UnitLoadedEventLoader : ILoader<TriggerEvent>
    {
        public TriggerEvent Load(IGraphSerializer triggerNode)
        {
            // Any other type gives null, so a different loader can take the node.
            if (triggerNode.GetAttribute("type", "") != "UnitLoaded")
                return null;

            UnitLoadedTriggerEvent result = new UnitLoadedTriggerEvent();

            // Each filter is read on its own. A missing child node leaves only that filter at its
            // default.
            IGraphSerializer filterNode = triggerNode.GetChildNode("containerunitfilter");
            if (filterNode != null)
                result.ContainerUnitFilter = FilterFactory.CreateUnitFilter(filterNode);

            filterNode = triggerNode.GetChildNode("loadedunitfilter");
            if (filterNode != null)
                result.LoadedUnitFilter = FilterFactory.CreateUnitFilter(filterNode);

            return result;

        }

        public bool Save(TriggerEvent triggerEvent, IGraphSerializer triggerNode)
        {
            UnitLoadedTriggerEvent send = triggerEvent as UnitLoadedTriggerEvent;
            if (send != null)
            {
                // This is the same type string that Load checks, so a saved event loads back as
                // this type.
                triggerNode.SetAttribute("type", "UnitLoaded");
                // Both filter child nodes are always written, container first and loaded second,
                // even though Load treats either one as optional.
                IGraphSerializer filter = triggerNode.CreateChildNode("containerunitfilter");
                FilterFactory.SaveIUnitFilter(filter, send.ContainerUnitFilter);

                filter = triggerNode.CreateChildNode("loadedunitfilter");
                FilterFactory.SaveIUnitFilter(filter, send.LoadedUnitFilter);
            
                return true;
            }
            // Returning false tells the caller that this loader does not handle this event type.
            return false;

        }


        public TriggerEvent CreateNew()
        {
            return new UnitLoadedTriggerEvent();
        }


        public string Name
        {
            get
            {
                return "Unit Loaded";
            }
        }
    }
}
