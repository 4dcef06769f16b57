using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Units
{
    /// <summary>
    /// Unit templates keyed by Name; a later template with the same name replaces the earlier one.
    /// </summary>
    public class UnitTemplates : Definitions<string, UnitTemplate>
    {
        public void AddTemplate(UnitTemplate unitTemplate)
        {
            this.AddDefinition(unitTemplate.Name, unitTemplate);
        }
    }
}
