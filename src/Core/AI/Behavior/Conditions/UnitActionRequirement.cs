/*
 * Gates a behavior-tree subnode on the perspective's VerifyActionsAvailable reporting the listed
 * action types as available. The post-condition always passes, so only the pre-condition can block
 * the subnode.
 */
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.AI.Behavior.Conditions
{
    class UnitActionRequirement : ConditionNode
    {
        private readonly UnitPerspective _perspective;
        private readonly ActionType[] _requiredActions;

        public UnitActionRequirement(UnitPerspective perspective, ActionType[] requiredActions, IBehaviorTreeNode subNode)
            : base(subNode)
        {
            this._perspective = perspective;
            this._requiredActions = requiredActions;
        }

        protected override bool EvaluatePostCondition()
        {
            return true;
        }

        protected override bool EvaluatePreCondition()
        {
            return _perspective.VerifyActionsAvailable(_requiredActions);
        }
    }
}
