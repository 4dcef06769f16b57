/*
 * Records which unit occupies each hex and reports changes. Each placement or removal marks the
 * cell dirty and tells the trigger layer that a unit entered or left. Multi-hex variants handle
 * units that block several cells. When a hex is already taken, the occupant's OtherUnitMovedOnYou
 * decides the outcome, and the newcomer replaces it only if that call returns the newcomer.
 */
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Layers
{
    public class UnitLayer : HexMap<Unit>
    {
        private TriggerLayer _triggerLayer;

        public UnitLayer(TriggerLayer triggerLayer)
        {
            _triggerLayer = triggerLayer;
        }

        /// <summary>
        /// Every cell is set to null after resizing, so the layer starts empty.
        /// </summary>
        public override void SetSize(int width, int height)
        {
            base.SetSize(width, height);

            for (int x = 0; x < width; ++x)
            {
                for (int y = 0; y < height; ++y)
                {
                    this[x, y] = null;
                }
            }
        }

        /// <summary>
        /// Only clears the hex if the given unit is the one on it, so a stale position cannot
        /// remove another unit.
        /// </summary>
        internal void Remove(Unit unit, Hex field)
        {
            if (this[field] != unit)
            {
                return;
            }
            this[field] = null;
            FlagDirty(field.X, field.Y);
            _triggerLayer.FireUnitLeft(field, unit);
        }

        /// <summary>
        /// All or nothing: if any on-map hex holds a different unit, the method returns without
        /// clearing any hex.
        /// </summary>
        internal void RemoveMultiple(Unit unit, IEnumerable<Hex> blockedHexes)
        {
            foreach (Hex field in blockedHexes)
            {
                if (field.X >= 0 && field.Y >= 0 &&
                    field.X < _width && field.Y < _height &&
                    this[field] != unit)
                {
                    return;
                }
            }

            foreach (Hex field in blockedHexes)
            {
                this[field] = null;
                FlagDirty(field.X, field.Y);
                _triggerLayer.FireUnitLeft(field, unit);
            }
        }

        internal void Add(Unit unit, Hex field)
        {
            Unit prevUnit = this[field];
            if (prevUnit != null)
            {
                // Any result other than the incoming unit leaves the hex unchanged and fires no
                // triggers; on replacement Entered fires before Left.
                Unit newUnit = prevUnit.OtherUnitMovedOnYou(unit);
                if (newUnit == unit)
                {
                    this[field] = newUnit;
                    FlagDirty(field.X, field.Y);
                    _triggerLayer.FireUnitEntered(field, unit);
                    _triggerLayer.FireUnitLeft(field, prevUnit);
                }
            }
            else
            {
                this[field] = unit;
                FlagDirty(field.X, field.Y);
                _triggerLayer.FireUnitEntered(field, unit);
            }
        }

        internal void AddMultiple(Unit unit, IEnumerable<Hex> blockedHexes)
        {
            // Only the first occupied hex found is consulted; its occupant alone decides for the
            // whole footprint.
            Unit prevUnit = null;
            foreach (Hex field in blockedHexes)
            {
                prevUnit = this[field];
                if (prevUnit != null)
                {
                    break;
                }
            }

            if (prevUnit != null)
            {
                Unit newUnit = prevUnit.OtherUnitMovedOnYou(unit);
                if (newUnit == unit)
                {
                    // Left fires for each hex's own previous occupant, which may differ from the
                    // unit consulted above.
                    foreach (Hex field in blockedHexes)
                    {
                        Unit oldUnit = this[field];
                        this[field] = newUnit;
                        FlagDirty(field.X, field.Y);
                        _triggerLayer.FireUnitEntered(field, unit);
                        if (oldUnit != null)
                        {
                            _triggerLayer.FireUnitLeft(field, oldUnit);
                        }
                    }
                }
            }
            else
            {
                foreach (Hex field in blockedHexes)
                {
                    this[field] = unit;
                    FlagDirty(field.X, field.Y);
                    _triggerLayer.FireUnitEntered(field, unit);
                }
            }
        }
    }
}
