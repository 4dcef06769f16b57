namespace GalsaNia.BW.Game.Core.Units
{
    /// <summary>
    /// The movement points a unit spends per ground and street type (by movecost id).
    /// </summary>
    public interface IMoveCostProvider
    {
        int GetDefaultCost();

        int GetCost(int movecostId);

        bool MayEnter(int movecostId);

        /// <summary>
        /// The extra cost of crossing from one ground to another.
        /// </summary>
        int GetTransitCost(int fromMapId, int toMapId);
    }
}
