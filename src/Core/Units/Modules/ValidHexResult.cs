/*
 * Holds whether a unit may enter or be placed on a hex, plus an InvalidHexReason explaining a
 * refusal. The third constructor converts a load check's CannotLoadReason into a hex reason, so
 * failed container loads are reported through this same result type.
 */
using GalsaNia.BW.Game.Core.Layers;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
    public class ValidHexResult
    {
        public bool Possible { get; set; }
        public InvalidHexReason Reason { get; set; }

        /// <summary>
        /// Reason is None whatever possible is, so a false result built here carries no reason.
        /// </summary>
        public ValidHexResult(bool possible)
        {
            Possible = possible;
            Reason = InvalidHexReason.None;
        }
        public ValidHexResult(bool possible, InvalidHexReason reason)
        {
            Possible = possible;
            Reason = reason;
        }
        public ValidHexResult(bool possible, CanLoadResult canLoadResult)
        {
            Possible = possible;
            Reason = cannotLoadReasonToInvalidHexReason(canLoadResult.Reason);
        }

        private InvalidHexReason cannotLoadReasonToInvalidHexReason(CannotLoadReason cannotLoadReason)
        {
            switch (cannotLoadReason)
            {
                // Any CannotLoadReason without its own case below falls to this default and is
                // reported as MayNotEnter.
                default: return InvalidHexReason.MayNotEnter;
                case CannotLoadReason.ContainerFull: return InvalidHexReason.ContainerIsFull;
                case CannotLoadReason.UnitNotMatching: return InvalidHexReason.UnitTypeCannotBeLoaded;
            }
        }
    }
}
