/*
 * Base for behavior tree unit activities. Each holds the acting unit's perspective, Plan computes
 * a rating and priority, and Act then returns the resulting order. Simulate does nothing unless
 * overridden.
 */
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.AI.Intel;

namespace GalsaNia.BW.Game.Core.AI.Behavior.Activities
{
    internal abstract class UnitActivity : IBehaviorTreeNode
    {
        public enum Priorities
        {
            /// <summary>
            /// Never is the first member, so its numeric value is 0, which Priority getters use to
            /// mean no action.
            /// </summary>
            Never,
            RetreatToSafety,
            Conquer,
            Attack,
            SupportAttack,
            MoveToAttack,
            Takeover,
            SelfInteract
        }

        UnitPerspective _unitPerspective;

        protected UnitPerspective Actor
        {
            get { return _unitPerspective; }
        }

        public UnitActivity(UnitPerspective perspective)
        {
            _unitPerspective = perspective;
        }

        public abstract Order Act();
        public abstract void Plan();
        public abstract float Rating { get; }
        public abstract int Priority { get; }

        public virtual void Simulate(Forecast forecast) { }
    }
}
