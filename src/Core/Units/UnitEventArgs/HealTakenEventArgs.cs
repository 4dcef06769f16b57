/*
 * Carries a unit together with the hit points it gained.
 */
namespace GalsaNia.BW.Game.Core.Units.UnitEventArgs
{
    public class HealTakenEventArgs : UnitEventArgs
    {
        public int HPGain;

        public HealTakenEventArgs(Unit unit, int hpGain) : base(unit)
        {
            HPGain = hpGain;
        }
    }
}
