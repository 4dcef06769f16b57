/*
 * Watches dispatched unit-interact orders and sets every WakeOnAttack squad of the target's team
 * agent that holds the target unit to Active. The success flag is ignored, so an order that failed
 * still wakes the squad.
 */
using System.Linq;
using GalsaNia.BW.Game.Core.Orders;

namespace GalsaNia.BW.Game.Core.AI
{
	public class WakeOnAttackHandler : GameEventFeed.OrderDispatchedFeedListener
	{
		private AiManager _aiManager;

		public WakeOnAttackHandler(AiManager aiManager)
		{
			_aiManager = aiManager;
		}

		public override void OrderDispatched(Order order, bool success)
		{
			if (!(order is UnitInteractOrder))
				return;
			
			var target = (order as UnitInteractOrder).TargetUnit;
			if (target == null)
				return;

			var playerAgent = _aiManager.GetPlayerAgent(target.Team);
			if (playerAgent == null)
				return;

			foreach (var squad in playerAgent.Squads)
				if (squad.State == Squad.SquadState.WakeOnAttack)
				{
					if (squad.Members.FirstOrDefault(ua => ua.Unit == target) != null)
						squad.State = Squad.SquadState.Active;
				}
		}
	}
}
