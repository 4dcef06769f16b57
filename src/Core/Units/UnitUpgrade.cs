/*
 * Exposes an upgrade template as a unit skill. The title, text, icon, passive flag and actions
 * come from the template, while the active flag and prerequisite belong to each instance.
 */
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units.Upgrades;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Units;

public class UnitUpgrade: IUnitSkill
{
    private UnitUpgradeTemplate template;

    public string Title => template.Title;

    public string Text => template.Text;

    public string Icon => template.Icon;

    public bool Passive => template.Passive;

    public bool Active { get; set; }

    public ActionCollection Actions => template.Actions;

    public string? Prerequisite { get; private set; }

    public UnitUpgrade(UnitUpgradeTemplate template, string? prerequisite)
    {
        this.template = template;
        // Each upgrade starts inactive, whatever its template says.
        Active = false;

        Prerequisite = prerequisite;
    }

    /// <summary>
    /// Running an upgrade produces no order.
    /// </summary>
    public Order? Execute() => null;
}
