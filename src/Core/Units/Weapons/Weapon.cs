/*
 * Tool preset for attacks: it targets non-friends, uses the attack action and plays the "attack"
 * animation. On top of the base checks it requires the target to have a HealthModule and the
 * weapon to deal positive damage to the target's armor class. Damage per armor class comes from
 * the property "dmg" plus the class name, adjusted by the source unit and widened to ±5%.
 * internalUse packs this into an AttackResult wrapped in AttackUnitEventArgs.
 */
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Units.Properties;
using GalsaNia.BW.Game.Core.Units.Resources;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;

namespace GalsaNia.BW.Game.Core.Units.Weapons
{
    public class Weapon : Tool
    {
        public Weapon()
        {
            ActionCost = ActionType.Attack;
            AffectedFaction = FactionRelation.NOTFRIEND;
            Animation = "attack";
            InteractionTypes = InteractionType.ATTACK;
        }

        public override CanInteractResult CanBeUsedOn(Unit sourceUnit, Hex sourcePosition, Unit targetUnit, Hex targetPosition, ResourceCollection resources)
        {
            // A base failure is returned as is, so its reason takes precedence over the weapon
            // checks.
            var baseAttack = base.CanBeUsedOn(sourceUnit, sourcePosition, targetUnit, targetPosition, resources);
            if (!baseAttack.Possible)
            {
                return baseAttack;
            }

            if (!HasHealthModule(targetUnit))
            {
                return new CanInteractResult(false, CannotInteractReason.NO_HEALTH_MODULE, this);
            }

            var validAc = CanDamageAc(targetUnit.ArmorClass, sourceUnit);
            if (!validAc)
            {
                return new CanInteractResult(false, CannotInteractReason.WRONG_AC, this);
            }

            return new CanInteractResult(true, CannotInteractReason.NONE, this);
        }

        public override bool CanGenerallyBeUsedOn(Unit sourceUnit, Unit targetUnit, ResourceCollection resources)
        {
            return base.CanGenerallyBeUsedOn(sourceUnit, targetUnit, resources)
                   && HasHealthModule(targetUnit)
                   && CanDamageAc(targetUnit.ArmorClass, sourceUnit);
        }

	    private bool HasHealthModule(Unit targetUnit)
        {
            return null != targetUnit.Modules.FindFirst<HealthModule>();
        }

        public void EvalAttackResult(AttackResult result)
        {
            // A result is only filled in when the attack is possible; otherwise it is left
            // untouched.
            if (CanBeUsedOn(result.Attacker, result.AttackPosition, result.Defender, result.DefendPosition, result.Attacker.Resources).Possible)
            {
                result.Weapon = this;
                result.DamageRange = GetDamageRangeAgainstAC(result.Defender.ArmorClass, result.Attacker);
                result.Possible = true;
            }
        }

        protected override InteractWithUnitEventArgs internalUse(Unit sourceUnit, Unit targetUnit, InteractContext context)
        {
            // A source without a HealthModule counts as health 1.
            float sourceHealth = 1;
            if (HasHealthModule(sourceUnit))
            {
                sourceHealth = sourceUnit.Modules.FindFirst<HealthModule>().Health;
            }
            var attack = new AttackResult(sourceUnit, sourceHealth, targetUnit)
            {
                AttackPosition = sourceUnit.Placement.Position,
                DefendPosition = targetUnit.Placement.Position,
                Weapon = this,
                DamageRange = GetDamageRangeAgainstAC(targetUnit.ArmorClass, sourceUnit),
                Possible = true
            };
            return new AttackUnitEventArgs(sourceUnit, attack);
        }

        public DamageRange GetDamageRangeAgainstAC(string ac, Unit sourceUnit)
        {
            float baseDamage = GetBaseDamage(ac, sourceUnit);
            // A base damage of 100 gives a range of 95 to 105.
            return new DamageRange(baseDamage * 0.95f, baseDamage * 1.05f);
        }

        private float GetBaseDamage(string ac, Unit sourceUnit)
        {
            // Armor class X reads property "dmgX"; if that property is absent, damage is 0 and the
            // weapon cannot harm that class.
            var acProperty = "dmg" + ac;
            if (Properties.Has(acProperty))
            {
                return GetModifiedProperty(acProperty, sourceUnit);
            }
            return 0;
        }

        private bool CanDamageAc(string ac, Unit sourceUnit)
        {
            float baseDamage = GetBaseDamage(ac, sourceUnit);
            // Scaled by the source's raw "attackpower" property, so zero attackpower also blocks
            // the attack.
            baseDamage *= sourceUnit.Properties.Get("attackpower");
            return baseDamage > 0;
        }

        public struct DamageRange
        {
            public float Min;
            public float Max;
            /// <summary>
            /// Midpoint of Min and Max.
            /// </summary>
            public float Avg { get { return .5f*(Min + Max); } }
            public DamageRange(float min, float max)
            {
                Min = min;
                Max = max;
            }
            public override string ToString()
            {
                // Zero maximum damage shows as "-"; otherwise both ends are truncated, so 95.2 and
                // 105.7 show as "95-105".
                if (Max == 0)
                {
                    return "-";
                }
                return (int)Min + "-" + (int)Max;
            }
        }
    }
}
