namespace GalsaNia.BW.Game.Core.Units.Filter
{
    /// <summary>
    /// Picks units, as triggers, actions and conditions name them.
    /// </summary>
    public interface IUnitFilter
    {
        bool Match(Unit unit);
    }
}
