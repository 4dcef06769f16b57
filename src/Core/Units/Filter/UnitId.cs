namespace GalsaNia.BW.Game.Core.Units.Filter
{
    /// <summary>
    /// Matches the unit with the given id.
    /// </summary>
    public class UnitId : IUnitFilter
    {
        public int Id { get; set; }

        public bool Match(Unit unit)
        {
            return unit.Id == Id;
        }

        public override string ToString()
        {
            return "Unit " + Id;
        }
    }
}
