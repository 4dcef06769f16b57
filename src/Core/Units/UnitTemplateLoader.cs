/*
 * Builds UnitTemplate objects from a manifest tree and adds them to the UnitTemplates collection
 * given to the constructor. LoadManifest passes each "unit" child to LoadUnitTemplate, which fills
 * in attributes, stats, properties, build info, tags, resources, movement costs, actions, tools,
 * upgrade scheme and blocked hexes through the private helpers. If one unit fails, its name and
 * the error message are logged and only that unit is skipped, so the rest of the manifest still
 * loads. Weapons and plain tools both come from aspect nodes and share one tool collection, with
 * weapons added first.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Units.Properties;
using GalsaNia.BW.Game.Core.Units.Resources;
using GalsaNia.BW.Game.Core.Units.Upgrades;
using GalsaNia.BW.Game.Core.Units.Weapons;
using GalsaNia.BW.Game.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.BW.Game.Core.Units
{
    public class UnitTemplateLoader : IManifestLoader
    {
        private UnitTemplates _unitTemplates;

        public UnitTemplateLoader(UnitTemplates templates)
        {
            _unitTemplates = templates;
        }
        #region IManifestLoader Members

        public void LoadManifest(IGraphSerializer unitsElement)
        {
            UnitTemplate newTemplate;

            foreach (IGraphSerializer unitElement in unitsElement.GetChildNodes("unit"))
            {
                try
                {
                    // Building and registering are both inside the try, so an exception from
                    // either one skips only this unit.
                    newTemplate = LoadUnitTemplate(unitElement);
                    _unitTemplates.AddTemplate(newTemplate);
                }
                catch (Exception ex)
                {
                    // The name is read again here because the template under construction is lost
                    // when the exception is thrown.
                    string name = unitElement.GetAttribute<string>("name", null);
                    Logger.Log("Error Loading template " + name +  Environment.NewLine + ex.Message, LogLevel.Error);
                    continue;
                }
            }
        }

        private UnitTemplate LoadUnitTemplate(IGraphSerializer unitElement)
        {
            UnitTemplate result = new UnitTemplate();
            result.Name = unitElement.GetAttribute<string>("name", null);
            result.ShowInUnitInfo = unitElement.GetAttribute<bool>("showInUnitInfo", true);
            // The visual template falls back to the unit name. For example, name "tank" with no
            // visualTemplate attribute gives "tank".
            result.VisualTemplate = unitElement.GetAttribute<string>("visualTemplate", result.Name);
            result.WreckType = unitElement.GetAttribute("wreckType", "wreck");

            // Unlike faction, the stats node, and later the build and movement nodes, are used
            // without a null check.
            result.DisplayName = unitElement.GetChildNode("stats").GetAttribute<string>("name", null);
            result.ArmorClass = unitElement.GetChildNode("stats").GetAttribute<string>("armorclass", null);

            result.Category = unitElement.GetAttribute<string>("category", null);

            result.Properties = LoadProperties(unitElement.GetChildNodes("property"));

            result.BuildInfo = LoadBuildInfo(unitElement.GetChildNode("build"));

            result.Tags = LoadTags(unitElement.GetChildNodes("tag"));

            result.Resources = LoadResourceTable(unitElement.GetChildNode("resourcetable"));

            result.MoveCostProvider = LoadMovementCost(unitElement.GetChildNode("movement"));

            result.Actions = LoadActions(unitElement.GetChildNodes("action"));

            ToolCollection tools = new ToolCollection();
            // Weapons are added to the collection before the plain tools from the same aspects.
            LoadWeapons(tools, unitElement.GetChildNodes("aspects/aspect/weapon"));
            LoadTools(tools, unitElement.GetChildNodes("aspects/aspect/tool"));
            result.Tools = tools;

            result.UpgradeScheme = LoadUpgradeScheme(unitElement.GetChildNode("upgradescheme"));

            result.BlockedHexes = LoadHexSet(unitElement.GetChildNodes("occupation/blockedhex"));

            result.BuilderPlaceable = unitElement.GetAttribute<bool>("placeable", true);

            // The aspects node is stored as-is on the template and is not parsed here.
            result.ModuleConfig = unitElement.GetChildNode("aspects");

            IGraphSerializer factionNode = unitElement.GetChildNode("faction");
            // A missing faction node gives an empty faction name.
            result.Faction = factionNode != null ? factionNode.GetAttribute("name", string.Empty) : string.Empty;

            return result;
        }

        private HashSet<Hex> LoadHexSet(IEnumerable<IGraphSerializer> blockedHexesNodes)
        {
            // Missing x or y attributes default to 0.
            if (blockedHexesNodes == null)
                return null;
            HashSet<Hex> blockedHexes = new HashSet<Hex>();
            foreach (var node in blockedHexesNodes)
            {
                var x = node.GetAttribute<int>("x", 0);
                var y = node.GetAttribute<int>("y", 0);
                blockedHexes.Add(new Hex(x, y));
            }
            return blockedHexes;
        }

        private UpgradeSchemeTemplate LoadUpgradeScheme(IGraphSerializer upgradeSchemeNode)
        {
            if (upgradeSchemeNode == null)
                return null;
            UpgradeSchemeTemplate newUpgradeScheme = new UpgradeSchemeTemplate();

            foreach (IGraphSerializer upgradeElement in upgradeSchemeNode.GetChildNodes("upgrade"))
            {
                string type = upgradeElement.GetAttribute("type", "");
                string gridPos = upgradeElement.GetAttribute("gridPos", "");
                // Prerequisite stays null when there is no prereq child; otherwise it is that
                // node's text.
                string prereq = null;
                IGraphSerializer prereqNode = upgradeElement.GetChildNode("prereq");
                if (prereqNode != null)
                {
                    prereq = prereqNode.Text;
                }
                newUpgradeScheme.Add(new UpgradeScemeEntry() {GridPosition=gridPos, Name=type, Prerequisite=prereq});
            }
            return newUpgradeScheme;
        }

        private void LoadTools(ToolCollection tools, IEnumerable<IGraphSerializer> toolsXml)
        {
            foreach (IGraphSerializer toolXml in toolsXml)
            {
                string type = toolXml.GetAttribute<string>("type", null);
                
                Tool tool = null;
                // The type string picks the subclass: "hacker_weapon" gives ConquerTool,
                // "repair_tool" gives RepairTool, and anything else, including a missing type,
                // gives a plain Tool.
                if (type == "hacker_weapon")
                {
                    tool = new ConquerTool();
                }
                else if (type == "repair_tool")
                {
                    tool = new RepairTool();
                }
                else
                {
                    tool = new Tool();
                }
                tool.Type = type;

                Dictionary<string, float> properties = LoadProperties(toolXml.GetChildNodes("property"));
                // Manifest values are set into the Properties the tool's constructor created, so a
                // name given in the manifest sets that entry to the manifest value.
                foreach (KeyValuePair<string, float> entry in properties)
                {
                    tool.Properties.Set(entry.Key, entry.Value);
                }

                tool.Costs = LoadCosts(toolXml.GetChildNodes("cost"));
                // ActionCost is replaced only when the attribute exists, so a subclass default
                // such as RepairTool's Repair cost stays otherwise. The "attack" fallback is never
                // reached, because the attribute is known to be present.
                if (toolXml.HasAttribute("actioncost"))
                {
                    tool.ActionCost = ActionTemplate.GetTypeFromString(toolXml.GetAttribute("actioncost", "attack"));
                }
                // These are always assigned, so a subclass's constructor values for Animation and
                // AffectedFaction are replaced by the manifest values or by the "attack" and "all"
                // defaults.
                tool.Animation = toolXml.GetAttribute("animation", "attack");
                tool.EffectOnSelf = toolXml.GetAttribute("effectOnSelf", null);
                tool.EffectOnOpponent = toolXml.GetAttribute("effectOnOpponent", null);
                tool.AffectedFaction = Tool.GetAffectedFactionFromString(toolXml.GetAttribute("affectedFaction", "all"));
                LoadTags(tool, toolXml);

                // Tools are active unless the manifest says active="false"; the flag is stored
                // with the tool in the collection.
                bool active = toolXml.GetAttribute<bool>("active", true);
                tools.Add(tool, active);
            }
        }

        private void LoadTags(Tool tool, IGraphSerializer toolXml)
        {
            // Each include_for or exclude_for node with a non-empty tag goes to the self list when
            // self is true, otherwise to the target list. A list is created only when it is null
            // and first needed.
            foreach (IGraphSerializer node in toolXml.GetChildNodes("include_for"))
            {
                string tag = node.GetAttribute("tag", "");
                if (string.IsNullOrEmpty(tag))
                    continue;
                bool self = node.GetAttribute<bool>("self", false);
                if (self)
                {
                    if (tool.SelfIncludeTags == null)
                        tool.SelfIncludeTags = new TagCollection();
                    tool.SelfIncludeTags.Add(tag);
                }
                else
                {
                    if (tool.TargetIncludeTags == null)
                        tool.TargetIncludeTags = new TagCollection();
                    tool.TargetIncludeTags.Add(tag);
                }
            }

            foreach (IGraphSerializer node in toolXml.GetChildNodes("exclude_for"))
            {
                string tag = node.GetAttribute("tag", "");
                if (string.IsNullOrEmpty(tag))
                    continue;
                bool self = node.GetAttribute<bool>("self", false);
                if (self)
                {
                    if (tool.SelfExcludeTags == null)
                        tool.SelfExcludeTags = new TagCollection();
                    tool.SelfExcludeTags.Add(tag);
                }
                else
                {
                    if (tool.TargetExcludeTags == null)
                        tool.TargetExcludeTags = new TagCollection();
                    tool.TargetExcludeTags.Add(tag);
                }
            }
        }

        private void LoadWeapons(ToolCollection tools, IEnumerable<IGraphSerializer> weaponsXml)
        {
            foreach (IGraphSerializer weaponXml in weaponsXml)
            {
                // Weapons always become a plain Weapon whatever their type attribute. ActionCost,
                // Animation and AffectedFaction are not read for them here.
                Weapon weapon = new Weapon();
                weapon.Type = weaponXml.GetAttribute<string>("type", null);

                Dictionary<string, float> properties = LoadProperties(weaponXml.GetChildNodes("property"));
                foreach (KeyValuePair<string, float> entry in properties)
                {
                    weapon.Properties.Set(entry.Key, entry.Value);
                }

                weapon.EffectOnSelf = weaponXml.GetAttribute("effectOnSelf", null);
                weapon.EffectOnOpponent = weaponXml.GetAttribute("effectOnOpponent", null);
                weapon.Costs = LoadCosts(weaponXml.GetChildNodes("cost"));
                // Opportunity attacks are allowed unless the manifest turns them off.
                weapon.AllowsOpportunityAttack = weaponXml.GetAttribute<bool>("allowsOpportunityAttack", true);
                LoadTags(weapon, weaponXml);

                bool active = weaponXml.GetAttribute<bool>("active", true);
                tools.Add(weapon, active);
            }
        }

        private ResourceCollection LoadResourceTable(IGraphSerializer resourceTable)
        {
            // The result is null both for a missing table and for a table with no resource nodes,
            // so callers get null rather than an empty collection.
            ResourceCollection result = null;

            if (resourceTable == null)
                return result;

            foreach (IGraphSerializer resourceNode in resourceTable.GetChildNodes("resource"))
            {
                if (result == null)
                    result = new ResourceCollection();

                var type = resourceNode.GetAttribute<string>("type", null);
                var value = resourceNode.GetAttribute<int>("value", 0);
                var cap = resourceNode.GetAttribute<int>("cap", 0);
                var change = resourceNode.GetAttribute<int>("change", 0);
                var notifyOutOfAmmo = resourceNode.GetAttribute<bool>("notifyOutOfAmmo", false);

                result.InitResource(new Resource(type, value, cap, change, notifyOutOfAmmo));
            }

            return result;
        }

        private ResourceCostCollection LoadCosts(IEnumerable<IGraphSerializer> costsXml)
        {
            // Null when there are no cost nodes, matching LoadResourceTable's behaviour.
            ResourceCostCollection result = null;

            foreach (IGraphSerializer costXml in costsXml)
            {
                if (result == null)
                    result = new ResourceCostCollection();

                string resourceType = costXml.GetAttribute<string>("resourcetype", null);
                int amount = costXml.GetAttribute<int>("amount", 0);

                result.AddCost(resourceType, amount);
            }

            return result;
        }

        private ActionTemplate[] LoadActions(IEnumerable<IGraphSerializer> actionNodes)
        {
            List<ActionTemplate> actions = new List<ActionTemplate>();

            foreach (IGraphSerializer actionNode in actionNodes)
            {
                string type = actionNode.GetAttribute<string>("type", null);
                ActionTemplate action = new ActionTemplate();
                action.Type = ActionTemplate.GetTypeFromString(type);
                actions.Add(action);
            }

            // Actions keep document order, and repeated types produce repeated entries.
            return actions.ToArray();
        }

        private IMoveCostProvider LoadMovementCost(IGraphSerializer movement)
        {
            Dictionary<int, int> moveCosts = new Dictionary<int, int>();

            // Key -1 holds the default cost from the movement node's own cost attribute (-1 if
            // absent), and each movecost child maps its movecostID to a cost. For example,
            // cost="2" with a child movecostID="3" cost="5" gives {-1:2, 3:5}. A repeated ID keeps
            // the last value.
            moveCosts[-1] = movement.GetAttribute<int>("cost", -1);
            foreach (IGraphSerializer moveCost in movement.GetChildNodes("movecost"))
            {
                int id = moveCost.GetAttribute<int>("movecostID", 0);
                moveCosts[id] = moveCost.GetAttribute<int>("cost", 0);
            }

            IMoveCostProvider result = new MovementCost(moveCosts);
            // Each "amphibious" decorator wraps the current provider, so two such nodes wrap it
            // twice. Other decorator types are ignored.
            foreach (IGraphSerializer decorator in movement.GetChildNodes("decorator"))
            {
                string decoratorType = decorator.GetAttribute("type", "");
                if (decoratorType == "amphibious")
                {
                    result = new AmphibiousMovementcostDecorator(result);
                }
            }
            return result;
        }

        private List<string> LoadTags(IEnumerable<IGraphSerializer> tagNodes)
        {
            List<string> result = new List<string>();
            foreach (var tagNode in tagNodes)
            {
                // Tags are the node texts in document order, with duplicates kept.
                result.Add(tagNode.Text);
            }
            return result;
        }

        private UnitBuildInfo LoadBuildInfo(IGraphSerializer buildNode)
        {
            // Missing cost or time attributes read as 0.
            return new UnitBuildInfo
            {
                Cost = buildNode.GetAttribute<int>("cost", 0),
                Time = buildNode.GetAttribute<int>("time", 0)
            };
        }

        private Dictionary<string, float> LoadProperties(IEnumerable<IGraphSerializer> propertyNodes)
        {
            Dictionary<string, float> result = new Dictionary<string, float>();

            foreach (IGraphSerializer propertyNode in propertyNodes)
            {
                string value = propertyNode.GetAttribute("value", "");
                // Properties with an empty or absent value are skipped rather than stored as 0,
                // and a repeated name keeps the last value. For example, value="1.5" stores 1.5,
                // while value="" stores nothing.
                if (!string.IsNullOrEmpty(value))
                {
                    result[propertyNode.GetAttribute<string>("name", null)] = propertyNode.GetAttribute<float>("value", 0);
                }
            }

            return result;
        }
        #endregion
    }

}
