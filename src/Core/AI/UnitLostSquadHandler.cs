/*
 * When a unit is lost, drops its agent from the watched squad if it was a member. It also
 * refreshes the squad's targets if the lost unit was one of them. Both checks run independently,
 * so one lost unit can trigger either or both.
 */
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.AI.Behavior;
using GalsaNia.BW.Game.Core.Orders;
using System.Linq;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.AI
{
    public class UnitLostSquadHandler : GameEventFeed.UnitLostFeedListener
    {
        private Squad _squad;
        private PlayerAgent _squadOwner;

        public UnitLostSquadHandler(PlayerAgent squadOwner, Squad squad)
        {
            this._squad = squad;
            _squadOwner = squadOwner;
        }

        public override void UnitLost(Unit unit)
        {
            UnitAgent ua = _squad.Members.FirstOrDefault(agent => agent.Unit == unit);
            if (ua != null)
                _squad.Remove(ua);

            if (_squad.Targets.Targets.Contains(unit))
                _squad.UpdateTargets();
        }
    }
}
