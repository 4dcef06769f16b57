/*
 * Defines a trigger condition that compares an integer game variable with a fixed value. A loader
 * turns a node of type CompareVariable into such a condition and writes it back. The condition
 * gets the game's variable store in RegisterWithGame, so that call has to come before Evaluate.
 * The loader reads and writes the same attribute names, so a saved condition loads with the same
 * settings.
 */
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;

namespace GalsaNia.BW.Game.Core.Triggers.Conditions
{
    public class VariableCompareCondition : Condition
    {
        /// <summary>
        /// Set only by RegisterWithGame and null until then.
        /// </summary>
        private VariablesManager _variables;

        public string VariableName { get; set; }

        public enum CompareOperator
        {
            LessThan,
            LessOrEqual,
            Equal,
            GreaterOrEqual,
            Greater,
            NotEqual
        }

        public CompareOperator Operator { get; set; }
        public int Value { get; set; }

        public override void RegisterWithGame(GameInstance game)
        {
            base.RegisterWithGame(game);
            _variables = game.Variables;
        }

        public override bool Evaluate(IEventContext iEventContext)
        {
            // The variable is the left operand and Value the right one: with the variable at 3,
            // LessThan and Value 5, the result is true.
            int value1 = _variables.GetValue<int>(VariableName);
            int value2 = Value;

            bool result = false;

            // An operator value outside the listed cases leaves the result false.
            switch (Operator)
            {
                case CompareOperator.LessThan:
                    result = (value1 < value2);
                    break;
                case CompareOperator.LessOrEqual:
                    result = (value1 <= value2);
                    break;
                case CompareOperator.Equal:
                    result = (value1 == value2);
                    break;
                case CompareOperator.GreaterOrEqual:
                    result = (value1 >= value2);
                    break;
                case CompareOperator.Greater:
                    result = (value1 > value2);
                    break;
                case CompareOperator.NotEqual:
                    result = (value1 != value2);
                    break;
            }

            return result;
        }


    }

    public class VariableCompareConditionLoader : ILoader<Condition> 
    {
        public Condition Load(IGraphSerializer serializer)
        {
            string type = serializer.GetAttribute("type", "");
            if (type == "CompareVariable")
            {
                // Missing attributes give an empty variable name, the Equal operator and a value
                // of 0.
                return new VariableCompareCondition()
                {
                    VariableName = serializer.GetAttribute("variable", ""),
                    Operator = serializer.GetAttribute<VariableCompareCondition.CompareOperator>("operator", VariableCompareCondition.CompareOperator.Equal),
                    Value = serializer.GetAttribute("value", 0)
                };
            }
            // Nodes of any other type yield null.
            return null;
        }

        public bool Save(Condition item, IGraphSerializer serializer)
        {
            // For any other condition type, nothing is written and false is returned.
            var condition = item as VariableCompareCondition;
            if (condition != null)
            {
                serializer.SetAttribute("type", "CompareVariable");
                serializer.SetAttribute("variable", condition.VariableName);
                serializer.SetAttribute("operator", condition.Operator);
                serializer.SetAttribute("value", condition.Value);
                return true;
            }

            return false;
        }

        public Condition CreateNew()
        {
            return new VariableCompareCondition();
        }

        /// <summary>
        /// Display name of this loader, separate from the CompareVariable type string stored in
        /// nodes.
        /// </summary>
        public string Name { get {return "Compare Variable"; } }
    }

  
}
