using System;

namespace GalsaNia.BW.Game.Core.Units.UnitEventArgs
{
    /// <summary>
    /// Asks the unit's visual to play a named animation.
    /// </summary>
    public class SpecialAnimationEventArgs : UnitOrderVisualisationEventArgs
    {
        public SpecialAnimationEventArgs(string animationName, Unit unit, bool playInstantly) : base(unit)
        {
            AnimationName = animationName;
            PlayInstantly = playInstantly;
        }

        public string AnimationName { get; private set; }

        /// <summary>
        /// True to play at once instead of after the animations already queued.
        /// </summary>
        public bool PlayInstantly { get; private set; }
    }

    /// <summary>
    /// Shows the expected result of an attack on the defender; null clears the preview.
    /// </summary>
    public class PreviewAttackResultOrder : EventArgs
    {
        public PreviewAttackResultOrder(AttackResult attackResult)
        {
            AttackResult = attackResult;
        }

        public AttackResult AttackResult { get; private set; }
    }
}
