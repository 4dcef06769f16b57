/*
 * Holds the answer to whether a unit can interact, as Possible, a CannotInteractReason for when it
 * cannot, and optionally the Tool the check was made for. The two further enums give reasons of
 * their own for a unit that cannot be loaded and for a hex that is not a valid target.
 */
using GalsaNia.BW.Game.Core.Units.Weapons;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
    /// <summary>
    /// Result of a check whether a unit can interact, with the reason if it can not and the tool
    /// the check was made for
    /// </summary>
    public class CanInteractResult
    {
        public bool Possible { get; set; }
        public CannotInteractReason Reason { get; set; }
        public Tool Tool { get; set; }

        /// <summary>
        /// Leaves Tool null, so a result built here refers to no tool; the three-argument
        /// constructor below is the one that sets it.
        /// </summary>
        public CanInteractResult(bool possible, CannotInteractReason reason)
        {
            Possible = possible;
            Reason = reason;
        }

        public CanInteractResult(bool possible, CannotInteractReason reason, Tool tool)
            : this(possible, reason)
        {
            Tool = tool;
        }
    }

    public enum CannotInteractReason
    {
        NONE,
        UNIT_NOT_MATCHING,
        NOT_IN_RANGE,
        OUT_OF_AMMO,
        OUT_OF_MATERIAL,
        OUT_OF_UNKNOWN_RESOURCE,
        NO_ATTACK_ACTION,
        NO_MOVE_ACTION,
        NO_JOKER_ACTION,
        NO_FREE_FIELDS,
        NO_FREE_SLOTS,
        NO_HEALTH_MODULE,
        ENEMIES_IN_SENSOR_RANGE,
        NOT_CONQUERABLE,
        WRONG_AC,
        NO_HEAL_POWER,
        NOTHING_TO_HEAL
    }

    public enum CannotLoadReason
    {
        None,
        ContainerFull,
        UnitNotMatching
    }

    public enum InvalidHexReason
    {
        None,
        NotReachable,
        MayNotEnter,
        Occupied,
        ContainerIsFull,
        UnitTypeCannotBeLoaded,
        NoFreeAdjecentFields
    }
}
