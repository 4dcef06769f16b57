/*
 * Unit filter that matches units whose squad name equals a configured name.
 */
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Units.Filter
{
    public class BelongsToSquad : IUnitFilter
    {
        private string _squadName;

        public BelongsToSquad()
        {
            _squadName = string.Empty;
        }

        public bool Match(Unit unit)
        {
            // An empty name never matches, so a new filter rejects every unit until SquadName is
            // set.
            var signatureMatch = _squadName != string.Empty && unit.SquadName == _squadName;
            return signatureMatch;
        }

        public string SquadName
        {
            get { return _squadName; }
            // Assigning null stores an empty string, which makes the filter match no unit.
            set { _squadName = value ?? string.Empty; }
        }

        public override string ToString()
        {
            return "Belongs to squad " + _squadName;
        }


    }
}
