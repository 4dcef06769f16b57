/*
 * Pairs a unit to interact with and the tool used on it.
 */
namespace GalsaNia.BW.Game.Core.AI {
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Weapons;
public class InteractOption {
	public Unit Target;
	public Tool Device;

	public InteractOption(Unit otherUnit, Tool tool) {
		this.Target = otherUnit;
		this.Device = tool;
	}
}
}
