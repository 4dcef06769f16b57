/*
 * Looks up a movement cost by type id in a dictionary where key -1 holds the default. A type
 * without its own entry costs the default, a cost of zero or less blocks entry, and transit
 * between maps always costs 0.
 */
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Units
{
    public class MovementCost : IMoveCostProvider
    {
        public MovementCost(Dictionary<int, int> costs)
        {
            _costs = costs;
        }

        public int GetDefaultCost()
        {
            return _costs[-1];
        }

        public int GetCost(int type)
        {
            if(_costs.ContainsKey(type))
                return _costs[type];
            return GetDefaultCost();
        }

        public bool MayEnter(int moveCostId)
        {
            return (GetCost(moveCostId) > 0);
        }

        public int GetTransitCost(int fromMapId, int toMapId)
        {
            return 0;
        }

        private Dictionary<int, int> _costs;
    }
}
