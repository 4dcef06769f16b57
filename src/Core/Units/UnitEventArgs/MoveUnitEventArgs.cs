/*
 * Event data for a unit's move, carrying the hexes of its path alongside the unit given to the
 * base.
 */
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Units.UnitEventArgs
{
    public class MoveUnitEventArgs : UnitOrderVisualisationEventArgs
    {
        public IEnumerable<Hex> Path;

        public MoveUnitEventArgs(Unit unit, IEnumerable<Hex> path)
            : base(unit)
        {
            Path = path;
        }
    }
}
