/*
 * Defines a trigger action that ends the basic tutorial, together with the loader that turns it
 * into a serialized node and back. The node holds only a "type" attribute equal to
 * "EndBasicTutorial". Load returns null when the node's type is anything else. Save returns false
 * when the action is not an EndBasicTutorial.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Game;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions {
    public class EndBasicTutorial : Action {
        public override void Execute(IEventContext e) {
            // Goes through the global GameApplication instance rather than a registered game, and
            // the event context is not used.
            GameApplication.Instance.HelpManager.EndBasicTutorial();
        }

        public override string ToString() {
            return string.Format("End Basic Tutorial");
        }
    }

    public class EndBasicTutorialActionLoader : ILoader<Action> {

        public Action Load(IGraphSerializer serializer) {
            if (serializer.GetAttribute("type", "") == "EndBasicTutorial") {
                EndBasicTutorial action = new EndBasicTutorial();
                return action;
            }
            return null;
        }

        public bool Save(Action item, IGraphSerializer serializer) {
            EndBasicTutorial action = item as EndBasicTutorial;
            if (action != null) {
                serializer.SetAttribute("type", "EndBasicTutorial");
                return true;
            }
            return false;
        }

        public Action CreateNew() {
            return new EndBasicTutorial();
        }

        public string Name {
            get { return "End Basic Tutorial"; }
        }
    }
}
