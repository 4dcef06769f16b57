/*
 * Gathers the game's definition and template collections into one object. Each field is created
 * empty when the object is built, so none of them starts out null.
 */
namespace GalsaNia.BW.Game.Core.Resources
{
    using GalsaNia.BW.Game.Core.Grounds;
    using GalsaNia.BW.Game.Core.MapObjects;
    using GalsaNia.BW.Game.Core.Units;
    using GalsaNia.BW.Game.Core.Units.Upgrades;

    /// <summary>
    /// The different available types of objects we use in the game.
    /// </summary>
    public class ManifestData
    {
        public GroundDefinitions GroundDefs = new GroundDefinitions();
        public StreetDefinitions StreetDefs = new StreetDefinitions();
        public UnitTemplates UnitTemplates = new UnitTemplates();
        public MapObjectTemplates MapObjectTemplates = new MapObjectTemplates();
        /// <summary>
        /// Per-weapon damage tables are added to this through
        /// CombatResolutionTable.AddToResolutionTable.
        /// </summary>
        public CombatResolutionTable CombatTable = new CombatResolutionTable();
        public UnitUpgradeTemplates UnitUpgradeTemplates = new UnitUpgradeTemplates();
    }
}
