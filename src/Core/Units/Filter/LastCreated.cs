namespace GalsaNia.BW.Game.Core.Units.Filter
{
    /// <summary>
    /// IUnitFilter that returns true if the unit is the last one created.
    /// </summary>
    public class LastCreated : IUnitFilter
    {
        /// <summary>
        /// True if this is the last created unit.
        /// </summary>
        /// <param name="unit">Unit to match.</param>
        /// <returns>True if unit is last created unit.</returns>
        public bool Match(Unit unit)
        {
            // Reference comparison with a static value that changes as units are created, so the
            // result depends on when the filter runs.
            return Unit.LastCreated == unit;
        }

        public override string ToString()
        {
            return "Last unit created";
        }
    }
}
