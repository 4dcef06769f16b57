/*
 * Pairs a target unit with the attack results dealt and taken.
 */
namespace GalsaNia.BW.Game.Core.AI {
using GalsaNia.BW.Game.Core.Units;
public class AttackOption {
	public Unit Target;
	public AttackResult Dealt;
	public AttackResult Taken;
}
}
