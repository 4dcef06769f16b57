using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Highlights {
    /// <summary>
    /// An overlay that displays colored highlights where units are located that pose
    /// a potential threat to the player (because combat is imminent)
    /// </summary>
    public class ThreatOverlay : Overlay {
        /// <summary>
        /// Maps each threatening unit to its highlight, so a later call can update only what
        /// changed.
        /// </summary>
        Dictionary<Unit, HighlightSet> _threats = new Dictionary<Unit, HighlightSet>();
        public ThreatOverlay(HighlightManager manager)
            : base(manager) {

        }

        public override void Clear(HighlightSet.Behavior style = HighlightSet.Behavior.Instant) {
            _threats.Clear();
            base.Clear(style);
        }

        /// <summary>
        /// Shows all threats that are present in the threatSource list
        /// </summary>
        public void ShowThreats(List<Unit> threatSources) {
            // The sets are computed before the loops, so the dictionary is not changed while it is
            // being enumerated.
            List<Unit> oldSources = new List<Unit>(_threats.Keys.Except(threatSources));
            List<Unit> newSources = new List<Unit>(threatSources.Except(_threats.Keys));

            // Remove all previously highlighted sources
            foreach (Unit unit in oldSources) {
                // Units that are no longer threats fade out, while units that stay keep their
                // highlight untouched.
                Remove(_threats[unit], HighlightSet.Behavior.Vanish);
                _threats.Remove(unit);
            }

            // Highlight all new sources
            foreach (Unit unit in newSources) {
                // Highlights are placed at the position the unit had when it was added; they do
                // not follow a unit that moves later.
                HighlightSet set = Add(unit.Placement.Position, HighlightType.NEUTRAL, Manager.GetUnitColor(unit.GetTeam()));
                _threats[unit] = set;
            }
        }
    }
}
