/*
 * Holds one child behavior node, set through Set, and forwards each tree call to it, so the root
 * reports whatever its child reports.
 */
using GalsaNia.BW.Game.Core.AI.Intel;
using GalsaNia.BW.Game.Core.Orders;

namespace GalsaNia.BW.Game.Core.AI.Behavior
{
    public class RootNode : IBehaviorTreeNode
    {
        private IBehaviorTreeNode _childNode;

        public RootNode()
        {
        }

        public int Priority
        {
            get { return _childNode == null ? 0 : _childNode.Priority; }
        }

        public float Rating
        {
            get { return _childNode == null ? 0 : _childNode.Rating; }
        }

        public void Set(IBehaviorTreeNode child)
        {
            _childNode = child;
        }

        /// <summary>
        /// Priority and Rating fall back to zero without a child, but Act, Plan and Simulate call
        /// the child directly and need Set first.
        /// </summary>
        public Order Act()
        {
            return _childNode.Act();
        }

        public void Plan()
        {
            _childNode.Plan();
        }

        public void Simulate(Forecast forecast)
        {
            _childNode.Simulate(forecast);
        }
    }
}
