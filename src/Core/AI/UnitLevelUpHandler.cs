/*
 * Answers a unit's level-up by queuing an UpgradeOrder with its team's AI player. Units with no AI
 * player, or lacking an experience or health module, are ignored. The candidates are upgrades not
 * yet active whose prerequisite is empty or already active, taken as keys from the upgrade scheme.
 */
using GalsaNia.BW.Game.Core.Missions;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Utils;
using System.Linq;

namespace GalsaNia.BW.Game.Core.AI
{
    public class UnitLevelUpHandler : GameEventFeed.UnitLevelUpFeedListener
    {
        AiManager _aiManager;
        IRandomSource _randomSrc;

        public UnitLevelUpHandler(AiManager aiManager, IRandomSource rndSrc)
            : base()
        {
            this._aiManager = aiManager;
            this._randomSrc = rndSrc;
        }

        public override void UnitLevelUp(Unit unit)
        {
            PlayerAgent player = _aiManager.GetPlayerAgent(unit.Team);
            if (player == null)
                return;

            ExperienceModule expModule = unit.Modules.FindFirst<ExperienceModule>();
            HealthModule healthModule = unit.Modules.FindFirst<HealthModule>();
            if (expModule == null || healthModule == null)
                return;

            var options = (from upgrade in expModule.UpgradeScheme.Upgrades
                          where !upgrade.Active
                          where string.IsNullOrEmpty(upgrade.Prerequisite) ||
                                expModule.UpgradeScheme.Get(upgrade.Prerequisite).Active
                          select expModule.UpgradeScheme.GetKey(upgrade)).ToList();

            // if many upgrades, chose randomly
            string upgradeChoice = "heal";
            // The default "heal" is kept when no upgrade is unlocked or health is 0.5 or lower.
            // For example, health 0.4 with three unlocked options still yields "heal".
            if (options.Count() > 0 && healthModule.Health > .5)
                upgradeChoice = _randomSrc.GetItem(options);

            // target order to AI
            player.QueueOrder(new UpgradeOrder(unit, upgradeChoice));
        }
    }
}
