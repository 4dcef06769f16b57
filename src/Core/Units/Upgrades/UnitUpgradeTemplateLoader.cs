/*
 * Reads upgrade definitions from a manifest node and registers each one as a template in the
 * UnitUpgradeTemplates it was given. Every "upgrade" child becomes one template, built from its
 * name, icon, passive flag and "action" children.
 */
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Utils;
using System;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Units.Upgrades
{
    public class UnitUpgradeTemplateLoader : IManifestLoader
    {
        public UnitUpgradeTemplateLoader(UnitUpgradeTemplates unitUpgradeTemplates)
        {
            _unitUpgradeTemplates = unitUpgradeTemplates;
        }

        public void LoadManifest(IGraphSerializer upgradesElement)
        {
            foreach (IGraphSerializer unitsNode in upgradesElement.GetChildNodes("upgrade"))
            {
                string unitType = unitsNode.GetAttribute<string>("name", null);
                // A failure in one upgrade is logged with its name and message, and loading goes
                // on with the next, so one bad entry does not stop the others.
                try
                {
                    UnitUpgradeTemplate unit = LoadUpgradeTemplate(unitsNode);
                    _unitUpgradeTemplates.AddTemplate(unit);
                }
                catch (Exception e)
                {
                    Logger.Log("Error Loading template " + unitType + System.Environment.NewLine + e.Message,
                        LogLevel.Error);
                }
            }
        }

        private UnitUpgradeTemplate LoadUpgradeTemplate(IGraphSerializer upgradeNode)
        {
            string templateIdx = upgradeNode.GetAttribute<string>("name", null);
            string icon = upgradeNode.GetAttribute<string>("icon", null);
            // Upgrades are passive unless the attribute says otherwise.
            bool isPassive = upgradeNode.GetAttribute<bool>("passive", true);
            // The actions come from every "action" child of the node, built by ActionFactory.
            ActionCollection applyActions = ActionFactory.FromXml(upgradeNode.GetChildNodes("action"), true);
            UnitUpgradeTemplate upgradeTemplate = new UnitUpgradeTemplate(templateIdx, icon, applyActions, isPassive);
            return upgradeTemplate;
        }

        private UnitUpgradeTemplates _unitUpgradeTemplates;
    }
}
