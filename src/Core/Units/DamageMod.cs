using GalsaNia.BW.Game.Core.Units.Weapons;

namespace GalsaNia.BW.Game.Core.Units
{
    /// <summary>
    /// Turns a weapon's raw damage into the damage one attack deals: the attacker's attackpower
    /// multiplies it, the attacker's health (0 to 1) scales it, and the defender's armor takes
    /// away its fraction, times BlockModifier.
    /// </summary>
    public class DamageMod
    {
        private readonly float _attackFactor;
        private readonly float _armor;

        public DamageMod(Unit attacker, float attackerHealth, Unit defender)
            : this(defender)
        {
            float attackPower = attacker.Properties.Has("attackpower") ? attacker.Properties.Get("attackpower") : 1f;
            _attackFactor = attackPower * attackerHealth;
        }

        /// <summary>
        /// Without an attacker only the defender's armor counts.
        /// </summary>
        public DamageMod(Unit defender)
        {
            _attackFactor = 1f;
            _armor = defender.Properties.Has("armor") ? defender.Properties.Get("armor") : 0f;
            BlockModifier = 1f;
        }

        /// <summary>
        /// How much of the defender's armor applies: 1 for a frontal attack.
        /// </summary>
        public float BlockModifier { get; set; }

        public float Modify(float damage)
        {
            float armorFactor = 1f - System.Math.Min(1f, System.Math.Max(0f, _armor * BlockModifier));
            return damage * _attackFactor * armorFactor;
        }

        public Weapon.DamageRange Modify(Weapon.DamageRange damage)
        {
            return new Weapon.DamageRange(Modify(damage.Min), Modify(damage.Max));
        }
    }
}
