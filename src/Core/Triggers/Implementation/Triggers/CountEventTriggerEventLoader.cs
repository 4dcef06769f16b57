/*
 * Reads and writes the target count and the current count of a count trigger event as integer
 * attributes. It also gives its composite loader base a type name and a fresh event instance.
 */
using GalsaNia.BW.Game.Core.EventArguments;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    internal class CountEventTriggerEventLoader : CompositeTriggerEventLoader<CountEventTriggerEvent>
    {
        private const string KeyTargetCount = "targetCount";
        private const string KeyCount = "count";

        protected override void LoadSubClass(CountEventTriggerEvent @event, IGraphSerializer serializer)
        {
            // If either attribute is missing, that value defaults to 0.
            @event.TargetCount = serializer.GetAttribute<int>(KeyTargetCount, 0);
            @event.Count = serializer.GetAttribute<int>(KeyCount, 0);
        }

        protected override void SaveSubClass(CountEventTriggerEvent item, IGraphSerializer serializer)
        {
            serializer.SetAttribute(KeyTargetCount, item.TargetCount);
            serializer.SetAttribute(KeyCount, item.Count);
        }

        /// <summary>
        /// The type name reuses the "count" key, so it is the same string as the attribute name for
        /// the current count.
        /// </summary>
        protected override string TypeName
        {
            get { return KeyCount; }
        }

        protected override CountEventTriggerEvent CreateNewCompositeEvent()
        {
            return new CountEventTriggerEvent();
        }

        public override string Name
        {
            get { return "count event"; }
        }
    }
}
