/*
 * Groups planned attacks by target unit. The first attack on a target creates its EnemyState from
 * the target's current hitpoints and shootbacks, and every attack is then added to that state.
 * Lookups return null for units that were never attacked.
 */
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.AI.Intel
{
    public class Forecast
    {
        public IEnumerable<Units.Unit> AttackedEnemies { get { return _damageOnUnits.Keys; } }
        public bool HasDetails(Units.Unit enemy)
        {
            return _damageOnUnits.ContainsKey(enemy);
        }

        public EnemyState GetDetails(Units.Unit enemy)
        {
            if (_damageOnUnits.ContainsKey(enemy))
            {
                return _damageOnUnits[enemy];
            }
            return null;
        }

        Dictionary<Units.Unit, EnemyState> _damageOnUnits = new Dictionary<Units.Unit, EnemyState>();

        public void Add(Units.Unit attacker, AttackOption attackOption)
        {
            if (!_damageOnUnits.ContainsKey(attackOption.Target))
            {
                // Hitpoints come from the target's health module; a target without an interact
                // module gets zero shootbacks.
                var hm = attackOption.Target.Modules.FindFirst<Units.Modules.HealthModule>();
                var hp = hm.Hitpoints;
                var im = attackOption.Target.Modules.FindFirst<Units.Modules.InteractModule>();
                var shootbacks = im != null ? im.CurrentShootbacks : 0;

                _damageOnUnits[attackOption.Target] = new EnemyState(hp, shootbacks);
            }

            _damageOnUnits[attackOption.Target].InflictDamage(attacker, attackOption);
        }
    }
}
