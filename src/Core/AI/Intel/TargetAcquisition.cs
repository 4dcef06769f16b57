/*
 * Collects the enemy units and boons that lie within a radius of a hex, as seen from the player's
 * perspective, and answers attack-planning questions about them. The Find methods add to sets that
 * persist until Clear, so repeated calls accumulate. AdjustBy installs a forecast; until it does,
 * the priority and support checks return false and IsAttackRequired returns true. Tactical value
 * and group position are computed over whatever targets have accumulated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;

namespace GalsaNia.BW.Game.Core.AI.Intel
{
    /// <summary>
    /// Stores information about tactical targets and their priority.
    /// </summary>	
    public class TargetAcquisition
    {
        /// <summary>
        /// A set, so a unit found by several Find calls is stored once.
        /// </summary>
        private HashSet<Unit> _targets = new HashSet<Unit>();
        private HashSet<Boon> _boons = new HashSet<Boon>();
        private Forecast _currentForecast;
        private PlayerPerspective _perspective;

        public IEnumerable<Unit> Targets
        {
            get { return _targets; }
        }

        public IEnumerable<Boon> Boons
        {
            get { return _boons; }
        }

        public TargetAcquisition(PlayerPerspective perspective)
        {
            _perspective = perspective;
        }

        public void AdjustBy(Forecast forecast)
        {
            _currentForecast = forecast;
        }

        public bool IsAdjustedByForecast
        {
            get { return _currentForecast != null; }
        }

        public bool IsTarget(Unit unit)
        {
            return _targets.Contains(unit);
        }

        /// <summary>
        /// True only when the forecast has details for the enemy and lists this attacker among its
        /// attackers.
        /// </summary>
        public bool IsPriorityTarget(Unit attacker, Unit enemy)
        {
            if (_currentForecast != null
            && _currentForecast.HasDetails(enemy)) {
                EnemyState es = _currentForecast.GetDetails(enemy);
                if (es.Attackers.Contains(attacker))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Support is wanted when the planned minimum damage is positive but not lethal: a minimum
        /// of 5 against 12 hitpoints gives true, while a minimum of 0 gives false.
        /// </summary>
        public bool IsSupportRequired(Unit enemy)
        {
            if (_currentForecast != null
            && _currentForecast.HasDetails(enemy)) {
                EnemyState es = _currentForecast.GetDetails(enemy);
                if (es.IsFatal)
                    return false;
                float minDamage = es.IncomingDamage.Min;
                if (minDamage > 0 && minDamage < es.Hitpoints)
                    return true;
            }
            return false;
        }

        public bool IsAttackRequired(Unit enemy)
        {
            if (_currentForecast != null
            && _currentForecast.HasDetails(enemy)) {
                EnemyState es = _currentForecast.GetDetails(enemy);
                if (es.IsFatal)
                    return false;
                // A planned minimum that already reaches the hitpoints, such as 12 against 12,
                // makes another attack unnecessary.
                if (es.IncomingDamage.Min >= es.Hitpoints)
                    return false;
            }
            // Enemies without forecast details, or calls made before any forecast is set, always
            // count as needing an attack.
            return true;
        }

        public EnemyState GetDetails(Unit enemy)
        {
            if (_currentForecast != null
            && _currentForecast.HasDetails(enemy))
                return _currentForecast.GetDetails(enemy);
            return null;
        }

        public void Clear()
        {
            _boons.Clear();
            _targets.Clear();
        }

        public void FindTargets(Hex center, float radius)
        {
            foreach (Unit u in _perspective.Enemies)
            {
                Hex pos = u.Placement.Position;
                if (pos.Distance(center) <= radius)
                    _targets.Add(u);
            }
        }

        public void FindBoons(Hex center, float radius)
        {
            foreach (var b in _perspective.Boons)
            {
                var pos = b.Position;
                if (pos.Distance(center) <= radius)
                    _boons.Add(b);
            }
        }

        public bool IsAttackable(Unit target)
        {
            // Only units carrying a HealthModule count as attackable.
            return target.Modules.FindFirst<HealthModule>() != null;
        }

        public void FindAttackableTargets(Hex center, float combatRadius)
        {
            foreach (Unit u in _perspective.Enemies)
            {
                if (IsAttackable(u))
                {
                    Hex pos = u.Placement.Position;
                    if (pos.Distance(center) <= combatRadius)
                        _targets.Add(u);
                }
            }
        }

        public float GetTacticalValueOfTarget(Unit target)
        {
            // Units outside the target set are worth 0, whatever their threat property says.
            if (_targets.Contains(target))
                return target.Properties.Get("threat");
            return 0;
        }

        public float GetTacticalValue(Hex hex)
        {
            float res = 0;
            if (_targets.Count == 0)
                return 0;
            foreach (Unit u in _targets)
            {
                // Each target adds 1/max(2, sqrt(distance)), so no target adds more than 0.5. A
                // distance of 16 adds 0.25, and any distance up to 4 adds 0.5. Averaging over the
                // targets keeps the result at most 0.5.
                res += 1 / Math.Max(2,
                    (float)Math.Sqrt(hex.Distance(u.Placement.Position)));
            }
            return res / _targets.Count;
        }

        /// <summary>
        /// When there are no targets, this returns false and leaves groupPos unchanged.
        /// </summary>
        public bool GetTargetGroupPosition(ref Hex groupPos)
        {
            if (_targets.Count == 0)
                return false;
            int sumX = 0, sumY = 0;
            foreach (var hex in
                from unit in _targets
                select unit.Placement.Position)
            {
                sumX += hex.X;
                sumY += hex.Y;
            }
            // Integer division truncates, so X values summing to 7 over 2 targets give 3.
            groupPos = new Hex(sumX / _targets.Count, sumY / _targets.Count);
            return true;
        }
    }
}
