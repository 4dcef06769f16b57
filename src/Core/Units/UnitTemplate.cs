using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Resources;
using GalsaNia.BW.Game.Core.Units.Upgrades;
using GalsaNia.BW.Game.Core.Units.Weapons;

namespace GalsaNia.BW.Game.Core.Units
{
    /// <summary>
    /// A unit type as the unit manifest describes it; UnitTemplateLoader fills it and every unit
    /// of the type is built from it.
    /// </summary>
    public class UnitTemplate
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string VisualTemplate { get; set; }

        public string WreckType { get; set; }

        public string ArmorClass { get; set; }

        public string Category { get; set; }

        public string Faction { get; set; }

        public bool ShowInUnitInfo { get; set; }

        public bool BuilderPlaceable { get; set; }

        public Dictionary<string, float> Properties { get; set; }

        public UnitBuildInfo BuildInfo { get; set; }

        public List<string> Tags { get; set; }

        public ResourceCollection Resources { get; set; }

        public IMoveCostProvider MoveCostProvider { get; set; }

        public ActionTemplate[] Actions { get; set; }

        public ToolCollection Tools { get; set; }

        public UpgradeSchemeTemplate UpgradeScheme { get; set; }

        /// <summary>
        /// Hexes around the unit that it occupies too, relative to its position.
        /// </summary>
        public HashSet<Hex> BlockedHexes { get; set; }

        /// <summary>
        /// The manifest's "aspects" node, from which the unit's modules are built.
        /// </summary>
        public IGraphSerializer ModuleConfig { get; set; }
    }
}
