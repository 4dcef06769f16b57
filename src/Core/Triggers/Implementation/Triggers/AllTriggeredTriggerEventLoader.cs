/*
 * Loader for the "allTriggered" composite event. The base loader handles the type check and the
 * sub-events. This class adds the event's AllTriggered flag and its list of booleans. The list is
 * stored as one "triggerFlag" child per entry under a "triggerFlags" node.
 */
using GalsaNia.BW.Game.Core.Resources;
namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    class AllTriggeredTriggerEventLoader : CompositeTriggerEventLoader<AllTriggeredTriggerEvent>
    {
        /// <summary>
        /// Serves both as the type name and as the key of the AllTriggered attribute.
        /// </summary>
        private const string KeyAllTriggered = "allTriggered";
        private const string KeyTriggerFlags = "triggerFlags";
		private const string KeyTriggerFlag = "triggerFlag";
        private const string KeyTriggered = "triggered";

        protected override void LoadSubClass(AllTriggeredTriggerEvent @event, IGraphSerializer serializer)
        {
            // Cleared first so the list holds only the flags read from this node, in file order.
            @event.TriggeredList.Clear();
            @event.AllTriggered = serializer.GetAttribute<bool>(KeyAllTriggered,false);
            IGraphSerializer triggerFlags = serializer.GetChildNode(KeyTriggerFlags);
            // A missing "triggered" attribute reads as false.
            foreach (IGraphSerializer trigger in triggerFlags.GetChildNodes(KeyTriggerFlag))
            {
                @event.TriggeredList.Add(trigger.GetAttribute<bool>(KeyTriggered,false));
            }

        }

        protected override void SaveSubClass(AllTriggeredTriggerEvent item, IGraphSerializer serializer)
        {
            serializer.SetAttribute(KeyAllTriggered,item.AllTriggered);
            IGraphSerializer triggerFlags = serializer.CreateChildNode(KeyTriggerFlags);
            // One child per list entry, in order, so Load rebuilds the same list. Example: [true,
            // false] gives two "triggerFlag" children with triggered=true and triggered=false.
            foreach (bool flag in item.TriggeredList)
            {
                IGraphSerializer triggerSerializer= triggerFlags.CreateChildNode(KeyTriggerFlag);
                triggerSerializer.SetAttribute(KeyTriggered,flag);
            }
        }

        protected override string TypeName
        {
            get { return KeyAllTriggered; }
        }

        protected override AllTriggeredTriggerEvent CreateNewCompositeEvent()
        {
            return new AllTriggeredTriggerEvent();
        }

        public override string Name
        {
            get { return "All triggered"; }
        }
    }
}
