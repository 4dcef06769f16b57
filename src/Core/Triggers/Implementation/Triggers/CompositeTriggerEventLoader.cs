/*
 * Base for loaders of composite trigger events. Load checks the "type" attribute against TypeName
 * and creates the event through the subclass factory. It then loads each "event" child under
 * "subEvents" through the game's event loader registry and adds it, and finally lets the subclass
 * read its own data. Save mirrors these steps. Both rely on GameApplication.Instance.Game being
 * available.
 */
using System;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
	public abstract class CompositeTriggerEventLoader<T> : ILoader<TriggerEvent> where T : CompositeTriggerEvent
	{
		private const string KeySubEvents = "subEvents";
		private const string KeyEvent = "event";
		private const string KeyType = "type";

	    public TriggerEvent Load(IGraphSerializer serializer)
	    {
            // Any other type yields null, and nothing is read.
            if (serializer.GetAttribute(KeyType, String.Empty) != TypeName)
			{
				return null;
			}

			T result = CreateNewCompositeEvent();

			IGraphSerializer subContainer = serializer.GetChildNode(KeySubEvents);
			foreach (IGraphSerializer subSerializer in subContainer.GetChildNodes(KeyEvent))
			{
				// Sub-events go through the shared registry, so nested composites are loaded by
				// this same path.
				result.AddSubEvent(GameApplication.Instance.Game.EventLoaders.Load(subSerializer));
			}

			// Runs after all sub-events are added, so the subclass hook already sees them.
			LoadSubClass(result, serializer);

			return result;
		}
        public bool Save(TriggerEvent item, IGraphSerializer serializer)
		{
			T anEvent = item as T;
			if (anEvent == null) return false;

			serializer.SetAttribute(KeyType, TypeName);

			IGraphSerializer subContainer = serializer.CreateChildNode(KeySubEvents);
            foreach (TriggerEvent subEvent in item.SubEvents)
			{
				IGraphSerializer subSerializer = subContainer.CreateChildNode(KeyEvent);
				GameApplication.Instance.Game.EventLoaders.Save(subEvent, subSerializer);
			}
			           
			// Sub-events are written before subclass data, matching the order Load reads them.
			SaveSubClass(anEvent, serializer);
			return true;
		}


		protected abstract void LoadSubClass(T @event, IGraphSerializer serializer);
		protected abstract void SaveSubClass(T item, IGraphSerializer serializer);
	    protected abstract string TypeName { get; }
        public TriggerEvent CreateNew()
        {
            // Delegates to the subclass factory, so new events come out untyped as TriggerEvent.
            return CreateNewCompositeEvent();
        }
	    protected abstract T CreateNewCompositeEvent();
        public abstract string Name { get; }
	}
}
