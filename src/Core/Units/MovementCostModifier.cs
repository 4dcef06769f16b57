/*
 * Each cost passes through the unit's property modifiers under the key "movecostID_" plus the id,
 * then is rounded up, so 2.5 becomes 3. The default cost and transit costs come from the inner
 * provider unchanged.
 */
using System;

using GalsaNia.BW.Game.Core.Units.Modules;

namespace GalsaNia.BW.Game.Core.Units
{

    /// <summary>
    /// IMoveCostProvider that wraps another IMoveCostProvider and modifies costs using a unit's movecostID_ properties
    /// </summary>
    public class MovementCostModifier : IMoveCostProvider
    {
        private IMoveCostProvider _innerProvider;
        private Unit _unit;

        public MovementCostModifier(IMoveCostProvider innerProvider, Unit unit)
        {
            _innerProvider = innerProvider;
            _unit = unit;
        }

        public int GetDefaultCost()
        {
            return _innerProvider.GetDefaultCost();
        }

        public int GetCost(int moveCostId)
        {
            var result = _unit.ModifyProperty(null, "movecostID_" + moveCostId, _innerProvider.GetCost(moveCostId));
            return (int)Math.Ceiling(result);
        }

        public bool MayEnter(int moveCostId)
        {
            // A modified cost of zero or below makes the id impassable, while 0.2 rounds up to 1
            // and stays enterable.
            return GetCost(moveCostId) > 0;
        }

        public int GetTransitCost(int fromMapId, int toMapId)
        {
            return _innerProvider.GetTransitCost(fromMapId, toMapId);
        }
    }
}
