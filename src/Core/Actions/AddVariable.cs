using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Actions
{
    /// <summary>
    /// Implements the action to add a given value to a variable.
    /// </summary>
    public class AddVariable : Triggers.Action
    {
        /// <summary>
        /// Caches the variables from Game
        /// </summary>
        private VariablesManager _variables;

        /// <summary>
        /// Gets the variables manager from the given game
        /// </summary>
        /// <param name="game"></param>
        public override void RegisterWithGame(GameInstance game)
        {
            // Execute uses the cached manager, so registration must come before any trigger fires.
            base.RegisterWithGame(game);
            _variables = game.Variables;
        }

        /// <summary>
        /// Adds to the given variable.
        /// </summary>
        /// <param name="e">Event arguments from trigger</param>
        public override void Execute(Triggers.IEventContext e)
        {
            // Value may be negative, which decreases the variable. The sum is unchecked int
            // arithmetic, so it wraps past int.MaxValue.
            int current = _variables.GetValue<int>(VariableName);
            int newValue = current + Value;
            _variables.SetValue(VariableName, newValue);
        }

        /// <summary>
        /// Gets or sets the name of the variable the action works on.
        /// </summary>
        public string VariableName { get; set; }

        /// <summary>
        /// Gets or sets the value that should be added to the variable.
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// Implements the ToString method for an IAction.
        /// </summary>
        /// <returns>
        /// The string representation of this action.
        /// </returns>
        public override string ToString()
        {
            return string.Format("Increase Variable {0} by {1}", VariableName, Value);
        }
    }
}
