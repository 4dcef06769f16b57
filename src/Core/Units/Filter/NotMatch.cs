/*
 * Inverts another unit filter; UnitFilter must be set before Match is called, and ToString renders
 * it as "NOT {inner}".
 */
namespace GalsaNia.BW.Game.Core.Units.Filter {
    public class NotMatch : IUnitFilter {

        public IUnitFilter UnitFilter { get; set; }

        public bool Match(Unit unit) {
            return !UnitFilter.Match(unit);
        }

        public override string ToString() {
            return string.Format("NOT {{{0}}}", UnitFilter);
        }
    }
}
