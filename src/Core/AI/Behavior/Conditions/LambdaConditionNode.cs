/*
 * Wraps a sub-node behind a check: the precondition is the stored predicate applied to the unit
 * perspective given at construction, and the postcondition always passes, so only the predicate
 * gates the sub-node.
 */
using System;

namespace GalsaNia.BW.Game.Core.AI.Behavior.Conditions
{
    public class LambdaConditionNode : ConditionNode
    {
        private readonly Predicate<UnitPerspective> _condition;
        private readonly UnitPerspective _context;

        public LambdaConditionNode(UnitPerspective context, Predicate<UnitPerspective> condition, IBehaviorTreeNode subNode) : base(subNode)
        {
            _condition = condition;
            _context = context;
        }

        protected override bool EvaluatePostCondition()
        {
            return true;
        }

        protected override bool EvaluatePreCondition()
        {
            return _condition(_context);
        }
    }
}
