/*
 * Event data for conquering a unit; ConquerPower asks the tool, which must implement IConquerTool,
 * for its power against Unit each time it is read.
 */
using GalsaNia.BW.Game.Core.Units.Weapons;

namespace GalsaNia.BW.Game.Core.Units.UnitEventArgs {
    public class ConquerUnitEventArgs : InteractWithUnitEventArgs {

        public ConquerUnitEventArgs(Unit sourceUnit, Unit targetUnit, Tool tool)
            : base(sourceUnit, targetUnit, tool) {
        }

        public int ConquerPower { get { return (Tool as IConquerTool).GetPower(Unit); } }


    }
}
