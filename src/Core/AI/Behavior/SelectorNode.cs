/*
 * Picks one child behavior node under one of three rules and stands in for it, so Rating,
 * Priority, Act and Simulate each re-run the selection and forward to the chosen child. Plan runs
 * before these so children can compute the priorities and ratings that selection then reads.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.AI.Intel;

namespace GalsaNia.BW.Game.Core.AI.Behavior
{
	public class SelectorNode : IBehaviorTreeNode
    {
		public SelectorNode(SelectorNode.SelectionMethod method, params IBehaviorTreeNode[] children)
		{
			this._selectionMethod = method;
			this._childNodes = new List<IBehaviorTreeNode>(children);
		}

		public float Rating
		{
			get
			{
				IBehaviorTreeNode behaviorTreeNode = this.Select(this._selectionMethod);
				if (behaviorTreeNode != null)
				{
					return behaviorTreeNode.Rating;
				}
				return 0f;
			}
		}

		public int Priority
		{
			get
			{
				IBehaviorTreeNode behaviorTreeNode = this.Select(this._selectionMethod);
				if (behaviorTreeNode != null)
				{
					return behaviorTreeNode.Priority;
				}
				return 0;
			}
		}

		private IBehaviorTreeNode Select(SelectorNode.SelectionMethod method)
		{
			// FirstValid takes the first child in constructor order whose Priority is above zero;
			// for priorities 0, 3, 5 it picks the second child.
			if (method == SelectorNode.SelectionMethod.FirstValid)
			{
				return this._childNodes.FirstOrDefault(node => node.Priority > 0);
			}
			if (method == SelectorNode.SelectionMethod.PriorityThenRating)
			{
				// Equal priorities fall to the higher Rating, and LINQ's stable sort keeps
				// constructor order on full ties; unlike the other rules, this one can return a
				// child whose Priority is zero.
				return this._childNodes
					.OrderByDescending(node => node.Priority)
					.ThenByDescending(node => node.Rating)
					.FirstOrDefault();
			}
			if (method == SelectorNode.SelectionMethod.Rating)
			{
				return this._childNodes
					.OrderByDescending(node => node.Rating)
					.FirstOrDefault(node => node.Priority > 0);
			}
			return null;
		}

		public void Plan()
		{
			foreach (IBehaviorTreeNode obj in this._childNodes)
			{
				obj.Plan();
				// Under FirstValid, planning stops at the first child that reports a positive
				// Priority after its own Plan, which is the child Select will then pick.
				if (this._selectionMethod == SelectorNode.SelectionMethod.FirstValid && obj.Priority > 0)
				{
					break;
				}
			}
		}

		public Orders.Order Act()
		{
			return this.Select(this._selectionMethod).Act();
		}

		public void Simulate(Forecast forecast)
		{
			this.Select(this._selectionMethod).Simulate(forecast);
		}

		private SelectorNode.SelectionMethod _selectionMethod;

		private List<IBehaviorTreeNode> _childNodes;

		public enum SelectionMethod
        {
			FirstValid,
		
			PriorityThenRating,
		
			Rating
		}
	}
}
