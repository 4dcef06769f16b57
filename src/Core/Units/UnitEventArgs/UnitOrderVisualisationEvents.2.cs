using System;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Units.Weapons;

namespace GalsaNia.BW.Game.Core.Units.UnitEventArgs
{

    /// <summary>
    /// Gives orders to the involved unit's visual representation / -handler.
    /// </summary>
    public class InteractWithUnitEventArgs : UnitOrderVisualisationEventArgs
    {
        public Unit TargetUnit;
        public Tool Tool;
        /// <summary>
        /// The constructor never sets this; callers set it after construction.
        /// </summary>
        public Boolean IsReaction;

        public InteractWithUnitEventArgs(Unit sourceUnit, Unit targetUnit, Tool tool) : base(sourceUnit)
        {
            this.TargetUnit = targetUnit;
            this.Tool = tool;
        }
    }

    public class AttackUnitEventArgs : InteractWithUnitEventArgs
    {
        public AttackResult AttackResult;

        /// <summary>
        /// Takes target and tool from the result, so result must not be null.
        /// </summary>
        public AttackUnitEventArgs(Unit attacker, AttackResult result) : base(attacker, result.Defender, result.Weapon)
        {
            this.AttackResult = result;
        }
    }
}
