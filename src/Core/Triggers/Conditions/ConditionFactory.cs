/*
 * Turns condition nodes into Condition objects and back. It asks a fixed list of loaders in turn;
 * the list is filled once in the static constructor.
 */
namespace GalsaNia.BW.Game.Core.Triggers.Conditions
{
    using GalsaNia.BW.Game.Core.Resources;
    using GalsaNia.BW.Game.Core.Resources.Serialization;
    using GalsaNia.BW.Game.Core.Utils;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ConditionFactory
    {
        static readonly List<ILoader<Condition>> _loaders;

        static ConditionFactory()
        {
            _loaders = new List<ILoader<Condition>>();
            _loaders.Add(new NoUnitLeftConditionLoader());
            _loaders.Add(new VariableCompareConditionLoader());

        }

        public static Condition FromXml(IGraphSerializer conditionNode)
        {
            if (conditionNode == null) return null;
            // Loaders are tried in the order they were added. The first non-null result wins, and
            // the later loaders are not asked.
            Condition result = _loaders.Select(each => each.Load(conditionNode)).FirstOrDefault(each => !object.Equals(each, null));
            // When no loader recognises the node, a warning is logged and null is returned instead
            // of throwing.
            if (result == null)
                Logger.Log("no condition loader found for condition " + conditionNode.GetAttribute("type", ""), LogLevel.Warning);

            return result;
        }

        public static void Save(Condition condition, IGraphSerializer conditionNode)
        {
            // Any stops at the first loader whose Save returns true, so only that loader writes to
            // the node. If none accepts the condition, an exception is thrown.
            if (!_loaders.Any(each => each.Save(condition, conditionNode)))
                throw new Exception("No loader found for " + condition.GetType());
        }

        public static IEnumerable<ILoader<Condition>> Loaders
        {
            // Returns the factory's own list instance, not a copy.
            get { return _loaders; }
        }


    }
}
