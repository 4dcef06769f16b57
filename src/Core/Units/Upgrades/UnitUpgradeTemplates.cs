/*
 * Keyed collection of unit upgrade templates, where AddTemplate registers each template under its
 * own Name.
 */
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Units.Upgrades
{
    public class UnitUpgradeTemplates : Definitions<string, UnitUpgradeTemplate>
    {
        public void AddTemplate(UnitUpgradeTemplate unitTemplate)
        {
            this.AddDefinition(unitTemplate.Name, unitTemplate);
        }
    }

}
