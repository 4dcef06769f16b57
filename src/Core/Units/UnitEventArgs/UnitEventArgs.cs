/*
 * Event data carrying the one unit an event refers to.
 */
using System;

namespace GalsaNia.BW.Game.Core.Units.UnitEventArgs
{
    public class UnitEventArgs:EventArgs
    {
        public Unit Unit;

        public UnitEventArgs(Unit unit)
        {
            this.Unit = unit;
        }
    }
}
