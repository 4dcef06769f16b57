/*
 * Combines a list of unit filters with AND: a unit passes only if every contained filter's Match
 * returns true, and an empty list accepts every unit. ToString renders the same conjunction for
 * display.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.BW.Game.Core.Units.Filter
{
    public class MatchAll : IUnitFilter
    {
        public List<IUnitFilter> Filters { get; set; }

        public MatchAll()
        {
            Filters = new List<IUnitFilter>();

        }

        public bool Match(Unit unit)
        {

            foreach (IUnitFilter filter in Filters)
            {
                if (!filter.Match(unit))
                {
                    return false;
                }
            }
            return true;
        }

        public override string ToString()
        {
            if (Filters.Count == 0)
            {
                return "All on map";
            }

            string filtersString = Filters.Aggregate(string.Empty, (soFar, each) =>
            {
                return soFar + each + " AND ";
            });

            // Strips the trailing " AND " (five characters) left by the fold; e.g. filters A and B
            // fold to "A AND B AND " and become "A AND B".
            filtersString = filtersString.Substring(0, filtersString.Length - 5);

            return String.Format("All of {{{0}}}", filtersString);
        }
    }
}
