/*
 * Holds one attack of an attacker unit on a defender unit, and works out its damage through a
 * damage modifier. The modifier is built from the attacker, an attack modifier and the defender,
 * or from the defender alone when there is no attacker. MinDamage and MaxDamage give the modified
 * range as a fraction of the defender's maximum hit points. Determine rolls the actual damage once
 * and keeps it.
 */
using System;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Units.Weapons;

namespace GalsaNia.BW.Game.Core.Units;

public class AttackResult
{

    private DamageMod _damageMod;
    /// <summary>
    /// Defender's maximum hit points, read once from its first HealthModule and used as the divisor
    /// for the fractional damage values.
    /// </summary>
    private int _defenerMaxHP;

    public Unit Attacker { get; set; }

    public Unit Defender { get; set; }

    public Hex AttackPosition { get; set; }

    public Hex DefendPosition { get; set; }

    public Weapon.DamageRange DamageRange { get; set; }

    public bool Determined { get; private set; }

    public int Damage { get; set; }

    public bool Possible { get; set; }

    public Weapon Weapon { get; set; }

    /// <summary>
    /// Example: if the modified minimum is 30 and the defender's maximum is 120, MinDamage is 0.25.
    /// </summary>
    public float MinDamage => CalculateDamage(DamageRange.Min) / _defenerMaxHP;

    public float MaxDamage => CalculateDamage(DamageRange.Max) / _defenerMaxHP;

    private float CalculateDamage(float weaponDamage)
    {
        return _damageMod.Modify(weaponDamage);
    }

    public AttackResult(Unit attacker, float attackModifier, Unit defender)
    {
        Attacker = attacker;
        // The attacker may be null; the position then stays at its default value.
        AttackPosition = attacker != null ? attacker.Placement.Position : default;
        Defender = defender;
        DefendPosition = defender.Placement.Position;
        Determined = false;

        _damageMod = Attacker != null ?
            new DamageMod(Attacker, attackModifier, Defender) :
            new DamageMod(Defender);

        _defenerMaxHP = Defender.Modules.FindFirst<HealthModule>()!.MaxHitpoints;
    }

    /// <summary>
    /// The first call draws a value within DamageRange, applies the modifier and rounds up. For
    /// example, a roll modified to 14.2 gives a Damage of 15. Later calls return the stored Damage
    /// without drawing again. DamageRange is not set by the constructor, so it must be assigned
    /// before this call.
    /// </summary>
    public int Determine(IRandomSource rnd)
    {
        if (!Determined)
        {
            Determined = true;
            float weaponDamage = (float)rnd.NextDouble(DamageRange.Min, DamageRange.Max);

            Damage = (int)Math.Ceiling(CalculateDamage(weaponDamage));
        }

        return Damage;
    }
}
