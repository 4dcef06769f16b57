/*
 * After any dispatched MoveOrder, whether or not it succeeded, finds the executer's AI player. It
 * then recomputes the distribution zone of every squad of that player that counts the moved unit
 * among its members. Other order types, and units whose team has no AI player, are ignored.
 */
using System.Linq;
using GalsaNia.BW.Game.Core.AI.Behavior;
using GalsaNia.BW.Game.Core.Missions;
using GalsaNia.BW.Game.Core.Orders;

namespace GalsaNia.BW.Game.Core.AI
{
    public class UpdateSquadDistributionAfterMoveOrder : GameEventFeed.OrderDispatchedFeedListener
    {
        AiManager _aiManager;

        public UpdateSquadDistributionAfterMoveOrder(AiManager aiManager)
        {
            this._aiManager = aiManager;
        }

        public override void OrderDispatched(Order order, bool success)
        {
            if (order is MoveOrder)
            {
                Units.Unit unit = (order as MoveOrder).Executer as Units.Unit;
                var player = _aiManager.GetPlayerAgent(unit.Team);
                if (player == null)
                    return;

                foreach (var squad in player.Squads)
                {
                    var m = squad.Members;
                    if (m.FirstOrDefault(ua => ua.Unit == unit) != null)
                    {
                        squad.UpdateDistributionZone();
                    }
                }
            }
        }
    }
}
