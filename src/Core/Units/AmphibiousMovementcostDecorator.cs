using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Units
{
    /// <summary>
    /// Decorates MoveCostProvider in order to allow units to enter Water,
    /// while land tiles are passable.
    /// </summary>
    public class AmphibiousMovementcostDecorator : IMoveCostProvider
    {
        private IMoveCostProvider _innerProvider;

        /// <summary>
        /// The id lists are fixed. Only transits between these ids differ from the inner provider.
        /// </summary>
        private static List<int> waterIds = new List<int>{5, 10, 15, 20, 25};

        private static List<int> lowlandIds = new List<int> { 100, 105 };

        public AmphibiousMovementcostDecorator(IMoveCostProvider innerProvider)
        {
            _innerProvider = innerProvider;
        }

        /// <summary>
        /// Gets the default cost for an empty movecost area.
        /// </summary>
        /// <returns>Default cost.</returns>
        public int GetDefaultCost()
        {
            return _innerProvider.GetDefaultCost();
        }

        /// <summary>
        /// Gets the cost for a single movecost area.
        /// </summary>
        /// <param name="moveCostId">MoveCost id to calculate.</param>
        /// <returns>Movecost to enter area.</returns>
        public int GetCost(int moveCostId)
        {
            return _innerProvider.GetCost(moveCostId);
        }

        /// <summary>
        /// Determines if a Movecost area can be entered at all.
        /// </summary>
        /// <param name="moveCostId">MoveCost id to check.</param>
        /// <returns>True if unit can enter the area.</returns>
        public bool MayEnter(int moveCostId)
        {
            return _innerProvider.MayEnter(moveCostId);
        }

        /// <summary>
        /// Gets the cost to pass from one map area into another.
        /// </summary>
        /// <param name="fromMapId">Map area the unit passes from.</param>
        /// <param name="toMapId">Map area the unit passes to.</param>
        /// <returns>Penalty to enter. -1 if not passable.</returns>
        public int GetTransitCost(int fromMapId, int toMapId)
        {
            if (fromMapId != toMapId)
            {
                // A crossing between a water id and a non-water id costs 0 if either side is a
                // lowland id, otherwise -1 (impassable). For example, 5 to 100 gives 0 and 5 to 30
                // gives -1.
                if (waterIds.Contains(fromMapId) && !waterIds.Contains(toMapId) || waterIds.Contains(toMapId) && !waterIds.Contains(fromMapId))
                {
                    if (lowlandIds.Contains(fromMapId) || lowlandIds.Contains(toMapId))
                        return 0;
                    return -1;
                }
            }
            // Same id, water to water and non-water to non-water all use the inner provider.
            return _innerProvider.GetTransitCost(fromMapId, toMapId);
        }


    }
}
