using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Grounds
{
    /// <summary>
    /// Registers each ground under its own MapID, so a later definition with the same id replaces
    /// the earlier one.
    /// </summary>
    public class GroundDefinitions : Definitions<int, GroundDefinition>
    {
        public void AddDefinition(GroundDefinition def)
        {
            AddDefinition(def.MapID, def);
        }
    }
}
