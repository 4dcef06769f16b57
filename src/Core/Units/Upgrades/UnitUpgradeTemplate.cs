/*
 * Holds the fixed data for one unit upgrade: its key name, icon, passive flag and the actions it
 * carries. Title and text lookup keys are built from the name.
 */
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Units.Upgrades
{
    public class UnitUpgradeTemplate
    {
        public readonly string Name;
        /// <summary>
        /// Both keys wrap Name, so Name "armor" gives "upgrade_armor_title" and
        /// "upgrade_armor_text".
        /// </summary>
        public string Title{ get { return "upgrade_" + Name + "_title"; } }
        public string Text{ get { return "upgrade_" + Name + "_text"; } }
        public string Icon { get; private set; }
        public bool Passive { get; private set; }
        public ActionCollection Actions { get; private set; }

        public UnitUpgradeTemplate(string name, string icon, ActionCollection actions, bool passive)
        {
            Name = name;
            Icon = icon;
            Passive = passive;
            Actions = actions;
        }
    }
}
