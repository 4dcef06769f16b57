/*
 * Gates a behavior-tree subnode on a squad's mission. The precondition holds only while the
 * squad's current mission is in the allowed set, which is read again on every check. The
 * postcondition always holds.
 */
using System.Linq;

namespace GalsaNia.BW.Game.Core.AI.Behavior.Conditions
{
	class SquadMissionRequirement : ConditionNode
	{
		private readonly Squad _squad;
		private readonly Squad.SquadMission[] _validMissions;

		public SquadMissionRequirement( Squad squad, Squad.SquadMission validMission, IBehaviorTreeNode subNode )
			: base( subNode )
		{
			_squad = squad;
			_validMissions = new[] { validMission };
		}

		public SquadMissionRequirement(Squad squad, Squad.SquadMission[] validMissions, IBehaviorTreeNode subNode)
			: base(subNode)
		{
			_squad = squad;
			_validMissions = validMissions;
		}

		protected override bool EvaluatePostCondition()
		{
			return true;
		}

		protected override bool EvaluatePreCondition()
		{
			return _validMissions.Contains(_squad.Mission);
		}
	}
}
