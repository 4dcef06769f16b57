/*
 * Trigger action that sets a named game variable to a fixed integer when executed. Its loader
 * reads and writes the name and value as the "variable" and "value" attributes. RegisterWithGame
 * must be called before Execute, because it supplies the variables manager.
 */
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class SetVariable : Triggers.Action
    {
        public string VariableName { get; set; }

        public int Value {get; set;}

        private VariablesManager _variables;
        public override void RegisterWithGame( GameInstance game )
        {
            base.RegisterWithGame( game );
            _variables = game.Variables;
        }

        public override void Execute(IEventContext e)
        {
            // The value is fixed when the action is loaded; nothing from the event context is
            // used.
            var val = Value;
            _variables.SetValue(VariableName, val);
        }

        public override string ToString()
        {
            return string.Format( "Set Variable {0} to value {1}", VariableName, Value);
        }
    }

    public class SetVariableActionLoader : ILoader<Triggers.Action>
    {
        #region ILoader<Action> Members

        public Triggers.Action Load(IGraphSerializer serializer)
        {
            if (serializer.GetAttribute("type", "") == "SetVariable")
            {
                // A missing "value" attribute defaults to 1, and a missing "variable" attribute
                // defaults to an empty string.
                return new SetVariable()
                       {
                           VariableName = serializer.GetAttribute("variable", ""),
                           Value = serializer.GetAttribute("value",1)
                       };
            }
            return null;
        }

        public bool Save(Triggers.Action item, IGraphSerializer serializer)
        {
            // Returns false without writing anything for any other action type.
            var tag = item as SetVariable;
            if( tag != null )
            {
                serializer.SetAttribute("type", "SetVariable");
                serializer.SetAttribute("variable", tag.VariableName);
                serializer.SetAttribute("value", tag.Value);
                return true;
            }
            return false;
        }

        #endregion

        #region ILoader<Action> Members


        public Triggers.Action CreateNew()
        {
            return new SetVariable();
        }

        public string Name
        {
            get { return "Set Variable"; }
        }

        #endregion
    }
}
