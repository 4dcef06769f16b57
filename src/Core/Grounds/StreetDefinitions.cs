/*
 * Registry of street definitions keyed by StreetId; adding an existing id replaces the earlier
 * definition.
 */
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Grounds
{
    public class StreetDefinitions : Definitions<int, StreetDefinition>
    {
        public void AddDefinition(StreetDefinition def)
        {
            AddDefinition(def.StreetId, def);
        }
    }
}
