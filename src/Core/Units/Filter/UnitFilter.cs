/*
 * Matches units against an optional template name and an optional team, and ToString describes the
 * same criteria. A null or empty name and a null team each match everything, so a filter with
 * neither set matches all units.
 */
using GalsaNia.BW.Game.Core.Components;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Units.Filter
{
    public class UnitFilter : IUnitFilter
    {
        public string TemplateName { get; set; }
        public int? TeamId { get; set; }

        public bool Match(Unit unit)
        {
            var result = true;

            if (!string.IsNullOrEmpty(TemplateName))
                result = unit.Template.Name == TemplateName;

            // The team test is combined with the template result, so both criteria must hold when
            // both are set.
            if (TeamId != null)
                result = result && unit.Team == TeamId.Value;

            return result;
        }

        public override string ToString()
        {
            string result = null;
            if (!string.IsNullOrEmpty(TemplateName))
                result = "Template " + TemplateName;

            if (result == null && TeamId == null)
                return "All on map";

            if (result == null)
                return "Team " + TeamId.Value;

            if (TeamId == null)
                return result;
            
            // With both set, for example template "tank" and team 2, this gives "Template tank of
            // team 2".
            return string.Format("{0} of team {1}", result, TeamId.Value);
        }
    }
}
