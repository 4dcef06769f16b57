/*
 * Enlists a newly received unit into the nearest squad of its team's AI player. Nothing happens if
 * the team has no AI player, the unit already has an agent, the player has no squads, or
 * BehaviorFactory knows no behavior for the unit.
 */
using GalsaNia.BW.Game.Core.AI.Behavior;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Missions;
using System.Linq;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.AI
{
    public class UnitReceivedHandler : GameEventFeed.UnitReceivedFeedListener
    {
        AiManager _aiManager;


        public UnitReceivedHandler(AiManager aiManager) 
            : base()
        {
            this._aiManager = aiManager;
        }

        public override void UnitReceived(Unit unit)
        {
            PlayerAgent player = _aiManager.GetPlayerAgent(unit.Team);

            if (player == null)
                return;

            UnitAgent uAgent = player.GetUnitAgent(unit);
            if (uAgent != null)
                return;

            // Squads are ordered by the distance from their squad position to the unit's hex.
            // FirstOrDefault takes the nearest, and the stable ordering keeps the first listed
            // squad on ties.
            Squad closestSquad = (
                    from sq in player.Squads
                    orderby sq.SquadPosition.Distance(unit.Placement.Position)
                    select sq
                ).FirstOrDefault();

            if (closestSquad == null)
                return;
            if (BehaviorFactory.HasKnownBehavior(unit))
                _aiManager.EnlistUnit(player, closestSquad, unit);
        }
    }
}
