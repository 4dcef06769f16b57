/*
 * Event data carrying a single maximum might value set at construction.
 */
using System;

namespace GalsaNia.BW.Game.Core.Units
{
    public class PlaceInventoryUnitEventArgs : EventArgs
    {
        public int MaxMight;

        public PlaceInventoryUnitEventArgs(int might)
        {
            MaxMight = might;
        }
    }
}
