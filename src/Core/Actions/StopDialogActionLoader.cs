/*
 * Reads and writes StopDialog trigger actions. An element whose "type" attribute is "StopDialog"
 * loads as a new action, and saving writes only that type tag because the action has no settings.
 * Other types make Load return null and Save return false.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using Triggers = GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class StopDialogActionLoader : ILoader<Triggers.Action>
    {
        #region ILoader<Action> Members

        public Triggers.Action Load(IGraphSerializer serializer)
        {
            // The empty default means an element with no type attribute does not match.
            if (serializer.GetAttribute("type", "") == "StopDialog")
            {
                var action = new StopDialog();
                return action;
            }

            return null;
        }

        public bool Save(Triggers.Action item, IGraphSerializer serializer)
        {
            var action = item as StopDialog;
            if (action != null)
            {
                serializer.SetAttribute("type", "StopDialog");
                return true;
            }

            return false;
        }

        public Triggers.Action CreateNew()
        {
            return new StopDialog();
        }

        public string Name
        {
            get { return "Stop Dialog"; }
        }
        #endregion
    }
}
