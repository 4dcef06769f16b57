namespace GalsaNia.BW.Game.Core.Units.Modules.Interfaces
{
    /// <summary>
    /// A part of a unit that follows the unit onto, across and off the map.
    /// </summary>
    public interface IMapListener
    {
        void AddToMap(Map map, Hex field, SegmentDirection dir);

        void MoveTo(Hex field, SegmentDirection dir);

        void RemoveFromMap();

        /// <summary>
        /// Another unit moved onto this unit's field; gives the unit that stays there.
        /// </summary>
        Unit OtherUnitMovedOnYou(Unit otherUnit);
    }
}
