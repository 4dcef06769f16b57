/*
 * Accumulates the predicted effect of several planned attacks on one enemy unit: who attacks it,
 * the summed minimum and maximum dealt damage, whether any attack is fatal, and how many of its
 * shootbacks are used by counter-attacks.
 */
using System.Collections.Generic;
using System;
using GalsaNia.BW.Game.Core.Units.Weapons;

namespace GalsaNia.BW.Game.Core.AI.Intel
{
    public class EnemyState
    {
        public EnemyState(int hitPoints, int shootbacks)
        {
            Hitpoints = hitPoints;
            Shootbacks = shootbacks;
        }


        public List<Units.Unit> Attackers = new List<Units.Unit>();
        public int Hitpoints;
        public int Shootbacks;
        public bool IsFatal;
        /// <summary>
        /// Never negative through InflictDamage, which raises the counter only while it is below
        /// Shootbacks.
        /// </summary>
        public int RemainingShootbacks
        {
            get { return Shootbacks - NumberOfCounterAttacks; }
        }

        public Weapon.DamageRange IncomingDamage;
        public int NumberOfAttacks;
        public int NumberOfCounterAttacks;

        public int MaxRemainingHitpoints
        {
            get
            {
                if (!IsFatal)
                {
                    // Example: 10 hitpoints and 3 summed minimum damage give 7; once any attack is
                    // fatal the result is 0.
                    return (int)Math.Ceiling(Hitpoints - this.IncomingDamage.Min);
                }
                return 0;
            }
        }

        public void InflictDamage(Units.Unit attacker, AttackOption attackOption)
        {
            Attackers.Add(attacker);
            NumberOfAttacks++;
            // A counter-attack is counted only when the attacker would take damage on average and
            // the target still has shootbacks left.
            if (attackOption.Taken.Damage.Avg > 0 && Shootbacks > NumberOfCounterAttacks)
            {
                NumberOfCounterAttacks++;
            }
            if (attackOption.Dealt.IsFatal)
            {
                this.IsFatal = true;
            }
            this.IncomingDamage.Min += attackOption.Dealt.Damage.Min;
            this.IncomingDamage.Max += attackOption.Dealt.Damage.Max;
        }
    }
}
