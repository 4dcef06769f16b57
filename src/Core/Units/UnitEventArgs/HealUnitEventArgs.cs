/*
 * Event data for one unit repairing another. The RepairTool is kept typed so the heal amount can
 * be computed on request.
 */
using GalsaNia.BW.Game.Core.Units.Weapons;

namespace GalsaNia.BW.Game.Core.Units.UnitEventArgs
{
    public class HealUnitEventArgs : InteractWithUnitEventArgs
    {
        private RepairTool _repairTool;
        
        public HealUnitEventArgs(Unit healer, Unit healed, RepairTool tool) : base(healer, healed, tool)
        {
            _repairTool = tool;
        }

        internal int GetHealAmount()
        {
            // Computed anew on each call from the healer and target.
            return _repairTool.DetermineHealing(Unit, TargetUnit);
        }
    }
}
