/*
 * Listens to the game's variable manager and fires its trigger when a change matches.
 * RegisterWithGame subscribes and keeps the manager, so that UnregisterFromGame can detach the
 * same handler. Unregistering twice, or before registering, does nothing.
 */
using System;
using GalsaNia.BW.Game.Core.EventArguments;
using GalsaNia.BW.Game.Core.Game;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    /// <summary>
    /// Fires when the named variable changes, to Value or, with Value -1, to anything.
    /// </summary>
    public class VariableChangedTriggerEvent : TriggerEvent
    {
        private VariablesManager _variables;

        public VariableChangedTriggerEvent()
        {
            Value = -1;
        }

        public string Variable { get; set; }

        public int Value { get; set; }

        public override void RegisterWithGame(GameInstance game)
        {
            _variables = game.Variables;
            _variables.OnValueChanged += OnValueChanged;
        }

        public override void UnregisterFromGame()
        {
            if (_variables != null)
            {
                _variables.OnValueChanged -= OnValueChanged;
                _variables = null;
            }
        }

        private void OnValueChanged(object sender, VariableEventArgs e)
        {
            if (e.name != Variable)
                return;
            // e.value is converted to int before the comparison, so a change to 3 matches Value 3.
            // -1 can't be waited for as an exact value, because it means any change.
            if (Value == -1 || Convert.ToInt32(e.value) == Value)
                OnTriggered(new ItemEventArgs<IEventContext>(new EventContext()));
        }

        public override string ToString()
        {
            return string.Format("Variable {0} changed to {1}", Variable, Value == -1 ? "any value" : Value.ToString());
        }
    }
}
