/*
 * Holds a unit's build cost and build time as two settable integers.
 */
namespace GalsaNia.BW.Game.Core.Units
{
    public class UnitBuildInfo
    {
        public int Cost { get; set; }
        public int Time { get; set; }
    }
}
