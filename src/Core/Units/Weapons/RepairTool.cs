/*
 * A tool that heals friendly units. Its constructor sets the repair action cost, friendly faction,
 * attack animation and heal interaction type, and using it produces HealUnitEventArgs. CanBeUsedOn
 * runs the base checks first, then refuses a target with no health module, a target at full
 * health, or a source whose modified healingPower is not positive. DetermineHealing turns that
 * power into hit points as a fraction of the target's maximum.
 */
using System;
using GalsaNia.BW.Game.Core.Units.Resources;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;

namespace GalsaNia.BW.Game.Core.Units.Weapons
{
    public class RepairTool : Tool
    {
        public RepairTool()
        {
            ActionCost = ActionType.Repair;
            AffectedFaction = FactionRelation.FRIEND;
            Animation = "attack";
            InteractionTypes = InteractionType.HEAL;
        }

        protected override InteractWithUnitEventArgs internalUse(Unit sourceUnit, Unit targetUnit, InteractContext context)
        {
            return new HealUnitEventArgs(sourceUnit, targetUnit, this);
        }

        public override CanInteractResult CanBeUsedOn(Unit sourceUnit, Hex sourcePosition, Unit targetUnit, Hex targetPosition, ResourceCollection resources)
        {
            CanInteractResult baseResult = base.CanBeUsedOn(sourceUnit, sourcePosition, targetUnit, targetPosition, resources);
            if (!baseResult.Possible)
                return baseResult;

            // A failing base result is returned unchanged, so its reason takes priority over the
            // heal checks.
            return CanHealUnit(targetUnit, sourceUnit);
        }

        private float getHealingPower(Unit sourceUnit)
        {
            return GetModifiedProperty("healingPower", sourceUnit);
        }

        private CanInteractResult CanHealUnit(Unit targetUnit, Unit sourceUnit)
        {
            HealthModule targetHealth = targetUnit.Modules.FindFirst<HealthModule>();
            if (targetHealth == null)
            {
                return new CanInteractResult(false, CannotInteractReason.NOTHING_TO_HEAL, this);
            }
            // Health is a fraction here, so 1.0 or above means there is nothing to heal.
            if (targetHealth.Health >= 1.0f) //100% health
            {
                return new CanInteractResult(false, CannotInteractReason.NOTHING_TO_HEAL, this);
            }
            bool healPower = getHealingPower(sourceUnit) > 0;
            if (!healPower)
            {
                return new CanInteractResult(false, CannotInteractReason.NO_HEAL_POWER, this);
            }
            return new CanInteractResult(true, CannotInteractReason.NONE, this);
        }

        internal int DetermineHealing(Unit sourceUnit, Unit targetUnit)
        {
            HealthModule targetHealth = targetUnit.Modules.FindFirst<HealthModule>();
            if (targetHealth == null)
                return 0;
            // Healing power is a fraction of maximum hit points, rounded up. For example, power
            // 0.25 with 90 MaxHitpoints gives ceil(22.5) = 23. A target with no health module
            // heals 0.
            return (int) Math.Ceiling(getHealingPower(sourceUnit) * targetHealth.MaxHitpoints);
        }
    }
}
