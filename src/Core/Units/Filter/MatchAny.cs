/*
 * Filter that combines its Filters with OR, matching a unit as soon as any inner filter matches.
 * An empty list matches nothing.
 */
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.BW.Game.Core.Units.Filter
{
    public class MatchAny : IUnitFilter
    {
        public List<IUnitFilter> Filters { get; set; }

        public MatchAny()
        {
            Filters = new List<IUnitFilter>();
        }

        public bool Match(Unit unit)
        {
            foreach(var filter in Filters)
            {
                // Stops at the first match, so later filters are not evaluated.
                if (filter.Match(unit))
                {
                    return true;
                }
            }
            
            return false;
        }

        public override string ToString()
        {
            // Returns an empty string for an empty list; otherwise the substring below would get a
            // negative length.
            if (Filters.Count == 0)
            {
                return string.Empty;
            }

            // Filters A and B build "A OR B OR "; trimming 4 characters gives "A OR B", formatted
            // as "Any of {A OR B}" (doubled braces are literal).
            var str = Filters.Aggregate(string.Empty,(soFar, each) => soFar + each + " OR ");
            str = str.Substring(0, str.Length - 4);
            return string.Format("Any of {{{0}}}", str);
        }
    }
}
