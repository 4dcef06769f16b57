/*
 * Accepts a planned sub node only if its Rating is at least the threshold; with a threshold of 0.5
 * and a rating of 0.4 the wrapper reports -1000.
 */
namespace GalsaNia.BW.Game.Core.AI.Behavior.Conditions
{
	internal class RatingThreshold : ConditionNode
	{
		readonly float _ratingThreshold;

		public RatingThreshold(float ratingThreshold, IBehaviorTreeNode subNode)
			: base(subNode)
		{
			_ratingThreshold = ratingThreshold;
		}

		protected override bool EvaluatePostCondition()
		{
			return _subNode.Rating >= _ratingThreshold;
		}

		protected override bool EvaluatePreCondition()
		{
			return true;
		}
	}
}
