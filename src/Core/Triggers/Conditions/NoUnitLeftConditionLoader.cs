/*
 * Reads and writes NoUnitLeftCondition for the condition factory. It matches on the type attribute
 * "NoUniLeft" and keeps an optional unit filter in a "filter" child node.
 */
namespace GalsaNia.BW.Game.Core.Triggers.Conditions
{
    using GalsaNia.BW.Game.Core.Resources;
    using GalsaNia.BW.Game.Core.Resources.Serialization;
    using GalsaNia.BW.Game.Core.Units.Filter;

    public class NoUnitLeftConditionLoader : ILoader<Condition>
    {

        public Condition Load(IGraphSerializer serializer)
        {
            // Any other type gives null, so ConditionFactory moves on to its next loader.
            if (serializer.GetAttribute("type", "") == "NoUniLeft")
            {
                NoUnitLeftCondition result = new NoUnitLeftCondition();
                IGraphSerializer filterNode = serializer.GetChildNode("filter");
                // Without a filter child node, UnitFilter is left at its default.
                if (filterNode != null)
                    result.UnitFilter = FilterFactory.CreateUnitFilter(filterNode);
                return result;
            }

            return null;
        }

        public bool Save(Condition item, IGraphSerializer serializer)
        {
            // For any other condition type this method returns false. That tells
            // ConditionFactory.Save to try the next loader.
            NoUnitLeftCondition c = item as NoUnitLeftCondition;
            if (c != null)
            {
                // This writes the same type string that Load checks, so a saved condition loads
                // back as this type.
                serializer.SetAttribute("type", "NoUniLeft");
                // A null filter writes no child node, which matches how Load handles a missing
                // one.
                if (c.UnitFilter != null)
                {
                    IGraphSerializer filterNode = serializer.CreateChildNode("filter");
                    FilterFactory.SaveIUnitFilter(filterNode, c.UnitFilter);
                }
                return true;
            }
            return false;
        }


        public Condition CreateNew()
        {
            return new NoUnitLeftCondition();
        }

        public string Name
        {
            get
            {
                return "No Unit Left";
            }
        }
    }
}
