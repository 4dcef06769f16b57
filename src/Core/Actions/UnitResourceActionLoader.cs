/*
 * Serializer bridge for UnitResource actions. Load builds one from the amount, resourcetype and
 * removeonexecute attributes when the type attribute is "UnitResource". Save writes those same
 * attributes back along with the type tag. The attribute names must match in both methods for a
 * saved action to load again.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using Triggers = GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class UnitResourceActionLoader : ILoader<Triggers.Action>
    {
        #region ILoader<Action> Members

        public Triggers.Action Load(IGraphSerializer serializer)
        {
            if (serializer.GetAttribute("type", "") == "UnitResource")
            {
                // Missing attributes fall back to 0, null and false. A bare type tag therefore
                // loads as an action with no resource type, zero amount and no removal.
                return new UnitResource
                {
                    Amount = serializer.GetAttribute("amount", 0),
                    ResourceType = serializer.GetAttribute<string>("resourcetype", null),
                    RemoveOnExecute = serializer.GetAttribute("removeonexecute", false)
                };
            }

            return null;
        }

        public bool Save(Triggers.Action item, IGraphSerializer serializer)
        {
            var action = item as UnitResource;
            if (action != null)
            {
                // Writing the type tag is what lets Load recognise this element later.
                serializer.SetAttribute("type", "UnitResource");
                serializer.SetAttribute("amount", action.Amount);
                serializer.SetAttribute("resourcetype", action.ResourceType);
                serializer.SetAttribute("removeonexecute", action.RemoveOnExecute);
                return true;
            }

            return false;
        }

        public Triggers.Action CreateNew()
        {
            // Gives the same default settings that a bare type tag loads into.
            return new UnitResource();
        }

        public string Name
        {
            get { return "UnitResource"; }
        }

        #endregion
    }
}
