/*
 * Draws weapon reach as map highlights, for one unit at a time or for many units grouped by team.
 * The single-unit calls keep their set in _activeAttackRange so the next call or Clear can remove
 * it. The multi-unit call adds one instant set per team and does not keep them. Each range comes
 * from the unit's first active weapon, centred on a given hex or the unit's own position.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Units.Weapons;
using static GalsaNia.BW.Game.Core.Units.Weapons.Tool;

namespace GalsaNia.BW.Game.Core.Highlights
{
    public class AttackRangeOverlay : Overlay
    {
        /// <summary>
        /// Set from the last single-unit call; removed with a vanish effect before any new range is
        /// shown.
        /// </summary>
        private HighlightSet _activeAttackRange;
        private VisibilityLayerCollection _visibilityLayers;

        public AttackRangeOverlay(HighlightManager manager, VisibilityLayerCollection visibilityLayers) : base(manager)
        {
            _visibilityLayers = visibilityLayers;
        }

        public override void Clear(HighlightSet.Behavior style = HighlightSet.Behavior.Instant)
        {
            base.Clear(style);
            _activeAttackRange = null;
        }

        public void ShowAttackRanges(IEnumerable<Unit> units)
        {
            RemoveActive();
            // Hexes are grouped by team so each team gets one highlight set in its colour; ranges
            // of the same team are concatenated, keeping any duplicates.
            Dictionary<int, IEnumerable<Hex>> tiles = new Dictionary<int, IEnumerable<Hex>>();
            VisibilityLayer playerLayer = _visibilityLayers.CurrentLayer;
            foreach (Unit unit in units)
            {
                if (!unit.Placement.IsOnMap)
                {
                    continue;
                }
                Hex pos = unit.Placement.Position;
                // Units standing on hexes the current player cannot see, or hidden from that
                // player's team, contribute no range.
                if (!playerLayer[pos].Visible || unit.IsHiddenFor(playerLayer.Team))
                {
                    continue;
                }
                int team = unit.GetTeam();
                if (tiles.ContainsKey(team))
                {
                    tiles[team] = Enumerable.Concat(tiles[team], GetFieldsInRange(unit, unit.Placement.Position));
                }
                else
                {
                    tiles[team] = GetFieldsInRange(unit, unit.Placement.Position);
                }
            }

            // These per-team sets are not tracked, so RemoveActive leaves them in place.
            foreach (int team in tiles.Keys)
            {
                Pixelpracht.Drawing.Color c = Manager.GetUnitColor(team);
                Add(tiles[team], HighlightType.ATTACK_RANGE_INSTANT, Hex.ORIGIN, c);
            }
        }

        public void ShowAttackRange(Unit unit)
        {
            RemoveActive();
            if (unit != null)
            {
                _activeAttackRange = Add(GetFieldsInRange(unit, unit.Placement.Position), HighlightType.ATTACK_RANGE,
                                         unit.Placement.Position, Manager.GetUnitColor(unit.GetTeam()));
            }
        }

        private void RemoveActive()
        {
            if (_activeAttackRange != null)
            {
                Remove(_activeAttackRange, HighlightSet.Behavior.Vanish);
                _activeAttackRange = null;
            }
        }

        /// <summary>
        /// Same as the single-unit overload, but the range is centred on referencePos instead of
        /// the unit's current hex.
        /// </summary>
        public void ShowAttackRange(Unit unit, Hex referencePos)
        {
            RemoveActive();
            if (unit != null)
            {
                _activeAttackRange = Add(GetFieldsInRange(unit, referencePos), HighlightType.ATTACK_RANGE,
                                         referencePos, Manager.GetUnitColor(unit.GetTeam()));
            }
        }

        private IEnumerable<Hex> GetFieldsInRange(Unit unit)
        {
            return GetFieldsInRange(unit, unit.Placement.Position);
        }

        /// <summary>
        /// An iterator, so the range is computed only when the caller enumerates it; a unit whose
        /// interaction module has no active weapon yields no hexes.
        /// </summary>
        private IEnumerable<Hex> GetFieldsInRange(Unit unit, Hex referencePos)
        {
            InteractModule module = unit.Modules.FindFirst<InteractModule>();
            Weapon weapon = module.Tools.GetActiveToolOfType<Weapon>(InteractionType.ANY).FirstOrDefault();
            if (weapon != null)
            {
                SpatialRange weaponRange = weapon.GetRange(unit);
                foreach (Hex field in weaponRange.RelativeTo(referencePos))
                {
                    yield return field;
                }
            }
        }
    }
}
