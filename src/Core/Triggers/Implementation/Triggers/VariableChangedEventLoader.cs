/*
 * Loads and saves VariableChanged trigger events, which hold a variable name and a value. A node
 * matches only when its "type" is "VariableChanged", and Save returns false for other event
 * classes. Both sides use -1 as the no-value marker: a missing value attribute loads as -1, and a
 * value of -1 is not written.
 */
using GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    internal class VariableChangedEventLoader : ILoader<TriggerEvent>
    {
        public TriggerEvent Load(IGraphSerializer triggerNode)
        {
            string triggerType = triggerNode.GetAttribute("type", "");

            if (triggerType != "VariableChanged")
                return null;

            var trigger = new VariableChangedTriggerEvent();
            // A missing variable attribute loads as an empty string.
            trigger.Variable = triggerNode.GetAttribute("variable", "");
            trigger.Value = triggerNode.GetAttribute<int>("value", -1);
            return trigger;
        }

        public bool Save(TriggerEvent triggerEvent, IGraphSerializer triggerNode)
        {
            var trigger = triggerEvent as VariableChangedTriggerEvent;
            if (trigger != null)
            {
                triggerNode.SetAttribute("type", "VariableChanged");
                // For example, Value 5 writes value="5", while Value -1 writes nothing and reloads
                // as -1.
                if(trigger.Value != -1)
                    triggerNode.SetAttribute("value", trigger.Value);
                triggerNode.SetAttribute("variable", trigger.Variable);
                return true;
            }

            return false;
        }

        public TriggerEvent CreateNew()
        {
            return new VariableChangedTriggerEvent();
        }

        public string Name
        {
            get { return "Variable Changed"; }
        }
    }
}
