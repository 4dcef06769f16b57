/*
 * Wraps another behavior-tree node behind a precondition and a postcondition that Plan checks. Act
 * and Simulate always pass straight through. Priority and Rating report the sub node's values only
 * when the last Plan left it valid, and otherwise report 0 and -1000.
 */
using GalsaNia.BW.Game.Core.AI.Intel;
using GalsaNia.BW.Game.Core.Orders;

namespace GalsaNia.BW.Game.Core.AI.Behavior
{
	public abstract class ConditionNode : IBehaviorTreeNode
	{
		protected IBehaviorTreeNode _subNode;
		/// <summary>
		/// False until Plan runs, so an unplanned node reports the fallback values.
		/// </summary>
		private bool _subNodeValid;

		public ConditionNode(IBehaviorTreeNode subNode)
		{
			_subNode = subNode;
		}

		#region IBehaviorTreeNode Members
		public Order Act()
		{
			return _subNode.Act();
		}

		public void Simulate(Forecast forecast)
		{
			_subNode.Simulate(forecast);
		}

		protected abstract bool EvaluatePreCondition();
		protected abstract bool EvaluatePostCondition();

		public void Plan()
		{
			if (EvaluatePreCondition())
			{
				_subNode.Plan();
				_subNodeValid = EvaluatePostCondition();
			}
			else
			{
				_subNodeValid = false;
			}
		}

		public int Priority
		{
			get {
				if (!_subNodeValid)
				{
					return 0;
				}

				return _subNode.Priority; 
			}
		}

		public float Rating
		{
			get 
			{
                if (!_subNodeValid)
                {
                    return -1000;
                }

				return _subNode.Rating; 
			}
		}
		#endregion
	}
}
