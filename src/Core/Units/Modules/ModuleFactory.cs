/*
 * Builds the module set of a newly created unit from its template. AddModule adds modules in a
 * fixed order. Health, movement and aircraft modules come first, chosen by template tags,
 * properties and names. Next comes one module for each recognised aspect node in the template's
 * module config, and last the action, visualisation and experience modules. Aspect nodes of an
 * unknown type are ignored, and the map and unit manager passed in go on to the movement,
 * mine-layer and experience modules.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Weapons;

namespace GalsaNia.BW.Game.Core.Units.Modules
{
    internal class ModuleFactory
    {
        private readonly Map _map;
        private readonly UnitManager _manager;

        public ModuleFactory(UnitManager manager, Map map)
        {
            _manager = manager;
            _map = map;
        }

        public void AddModule(UnitTemplate template, Unit newUnit, IGraphSerializer aspectsNode)
        {

            var templateName = template.Name;

            // Health (only for non-facilities with hitpoints)
            addHealthModule(template, newUnit);

            // Movement
            addMovementModule(template, newUnit, templateName);

            // Air Transport Module
            addAircraftModule(newUnit, templateName);

            // Now the aspects which are loaded from the module config
            foreach (var aspectNode in template.ModuleConfig.GetChildNodes("aspect"))
            {
                // Each aspect child is dispatched on its type attribute. Several aspects of the
                // same type each add their own module, and a node with no type becomes an empty
                // string that matches no case.
                var aspectType = aspectNode.GetAttribute("type", "");
                switch (aspectType)
                {
                    case "factory":
                        addProductionModule(newUnit, aspectNode);
                        break;
                    case "conquerable":
                        addConquerableModule(template, newUnit, aspectNode);
                        break;
                    case "container":
                        addContainerModule(newUnit, templateName, aspectNode);
                        break;
                    case "mode":
                        addModeModule(newUnit, aspectNode);
                        break;
                    case "sensor":
                        addSensorModule(newUnit, templateName, aspectNode);
                        break;
                    case "minelayer":
                        addMineLayerModule(newUnit, aspectNode);
                        break;
                }
            }

            // Action (based on action list from template)
            addActionModule(template, newUnit);

            // Units need Visualisation by default
            addVisualisationModule(newUnit);

            // Added last, and only when the template defines an upgrade scheme.
            addExperienceModule(template, newUnit);
        }



        private static void addProductionModule(Unit newUnit, IGraphSerializer aspectNode)
        {
            // Each aspect helper rechecks the type, so calling one with a node of another type
            // adds nothing.
            var aspectType = aspectNode.GetAttribute("type", "");
            if (aspectType != "factory")
                return;

            var producables = new System.Collections.Generic.List<string>();
            // Producible unit names are the text contents of the unit children under a producable
            // node, kept in document order.
            var producableNode = aspectNode.GetChildNode("producable");
            foreach (var unitNode in producableNode.GetChildNodes("unit"))
            {
                var unit = unitNode.Text;
                producables.Add(unit);
            }

            var module = new ProductionModule(producables);
            newUnit.Modules.Add(module);
        }

        private static void addConquerableModule(UnitTemplate template, Unit newUnit, IGraphSerializer aspectNode)
        {
            var aspectType = aspectNode.GetAttribute("type", "");
            if (aspectType != "conquerable")
                return;

            // A node without a points attribute defaults to 1.
            int capturePoints = aspectNode.GetAttribute("points", 1);
            newUnit.Modules.Add(new ConquerableModule(capturePoints));
        }

        private static void addHealthModule(UnitTemplate template, Unit newUnit)
        {
            // Facilities never get a health module, even if they list hitpoints; any other
            // template needs a hitpoints property to get one.
            if (!template.Tags.Contains("facility") && template.Properties.ContainsKey("hitpoints"))
            {
                var healthModule = new HealthModule();
                newUnit.Modules.Add(healthModule);
            }
        }

        private static void addSensorModule(Unit newUnit, string templateName, IGraphSerializer aspectNode)
        {
            var aspectType = aspectNode.GetAttribute("type", "");
            if (aspectType != "sensor")
                return;

            // One sensor module gathers every pattern child as a separate event, while mayStepOn
            // applies to the module as a whole.
            bool mayStepOn = aspectNode.GetAttribute("mayStepOn", false);
            var sensorModule = new SensorModule(mayStepOn);
            var patternNodes = aspectNode.GetChildNodes("pattern");
            foreach (var patternNode in patternNodes)
            {
                int radiusOuter = patternNode.GetAttribute("radius", 0);
                // The inner radius is always 0, so each pattern reaches from the unit out to its
                // radius; a missing radius gives 0.
                int radiusInner = 0;
                // A missing affectedFaction attribute is read as all.
                Tool.FactionRelation affectedFaction = Tool.GetAffectedFactionFromString(patternNode.GetAttribute("affectedFaction", "all"));
                var effectOnSelf = patternNode.GetAttribute("effectOnSelf", "");
                var effectOnOpponent = patternNode.GetAttribute("effectOnOpponent", "");
                // The same include_for and exclude_for children feed both the owner and target tag
                // sets, split by their self attribute.
                var includeSelfTags = LoadTags(patternNode, "include_for", true);
                var excludeSelfTags = LoadTags(patternNode, "exclude_for", true);
                var includeTargetTags = LoadTags(patternNode, "include_for", false);
                var excludeTargetTags = LoadTags(patternNode, "exclude_for", false);
                // Missing pruning and sensorType attributes fall back to no pruning and a radius
                // sensor.
                var pruning = patternNode.GetAttribute("pruning", MovementModule.PathPruning.None);
                var sensorType = patternNode.GetAttribute("sensorType", SensorModule.SensorType.Radius);
	            bool selfinduced = patternNode.GetAttribute("selfinduced", false);

                sensorModule.AddEvent(sensorType, radiusInner, radiusOuter, effectOnSelf, effectOnOpponent, includeSelfTags, excludeSelfTags, includeTargetTags, excludeTargetTags, affectedFaction, pruning, selfinduced);

            }
            newUnit.Modules.Add(sensorModule);
        }

        private static void addModeModule(Unit newUnit, IGraphSerializer aspectNode)
        {
            var aspectType = aspectNode.GetAttribute<string>("type", null);
            if (aspectType != "mode")
                return;

            // The initial mode name is taken as given and is not checked against the modes read
            // below.
            var initialMode = aspectNode.GetAttribute("initial", "");
            var modeModule = new ModeModule(initialMode);

            foreach (var modeNode in aspectNode.GetChildNodes("mode"))
            {

                var modeName = modeNode.GetAttribute("name", "");
                var aura = modeNode.GetAttribute("aura", "");
                var animation = modeNode.GetAttribute("animation", "");
                var hidden = modeNode.GetAttribute("hidden", false);
                var mode = new ModeModule.Mode(modeName, aura, animation, hidden);

                // Each modechange child adds a transition from this mode, keyed by its event name,
                // to the mode named in targetmode.
                foreach (var transitionNode in modeNode.GetChildNodes("modechange"))
                {
                    var evt = transitionNode.GetAttribute("event", "");
                    var targetMode = transitionNode.GetAttribute("targetmode", "");
                    mode.AddTransition(evt, targetMode);
                }

                modeModule.AddMode(mode);
                // A mode can carry one skill from a skill child, registered under the mode's name;
                // modes without one get no skill.
                var skillNode = modeNode.GetChildNode("skill");
                if (skillNode != null)
                {
                    string title = skillNode.GetAttribute("title", "");
                    string text = skillNode.GetAttribute("text", "");
                    string icon = skillNode.GetAttribute("icon", "");
                    modeModule.AddSkill(modeName, title, text, icon);
                }
            }
            newUnit.Modules.Add(modeModule);
        }

        private void addMovementModule(UnitTemplate template, Unit newUnit, string templateName)
        {
            // Every template except gunturret gets a movement module, built on the template's
            // move-cost provider and the new unit.
            if (templateName != "gunturret")
            {
                var movementModule = new MovementModule(new MovementCostModifier(template.MoveCostProvider, newUnit), _map);
                newUnit.Modules.Add(movementModule);
            }
        }

        private static void addAircraftModule(Unit newUnit, string templateName)
        {
            // Aircraft handling is tied to these two template names, not to tags or config.
            if (templateName == "bomber" || templateName == "strikefighter")
            {
                newUnit.Modules.Add(new AircraftModule());
            }
        }

        private static void addContainerModule(Unit newUnit, string templateName, IGraphSerializer aspectNode)
        {
            var aspectType = aspectNode.GetAttribute<string>("type", null);
            if (aspectType != "container")
                return;

            ContainerModule containerModule = null;

            // Four passes over the same children split owner and target sets by their self flag.
            TagCollection includeOwnerUnitTags = LoadTags(aspectNode, "include_for", true);
            TagCollection excludeOwnerUnitTags = LoadTags(aspectNode, "exclude_for", true);
            TagCollection includeTargetUnitTags = LoadTags(aspectNode, "include_for", false);
            TagCollection excludeTargetUnitTags = LoadTags(aspectNode, "exclude_for", false);

            // A missing capacity gives a container with capacity 0.
            int capacity = aspectNode.GetAttribute<int>("capacity", 0);
            containerModule = new ContainerModule(capacity, includeOwnerUnitTags, excludeOwnerUnitTags, includeTargetUnitTags, excludeTargetUnitTags);
            containerModule.NoRepair = aspectNode.GetAttribute<bool>("noRepair", false);
            containerModule.NoUnload = aspectNode.GetAttribute<bool>("noUnload", false);
            containerModule.UnloadToContainerAllowed = aspectNode.GetAttribute<bool>("unloadToContainer", false);

            // Unload hexes are optional and given relative to the unit; a hex child missing x or y
            // uses 0 for that coordinate.
            IGraphSerializer unloadTagsNode = aspectNode.GetChildNode("unload");
            if (unloadTagsNode != null)
            {
                foreach (var unloadNode in unloadTagsNode.GetChildNodes("hex"))
                {
                    containerModule.AddUnloadHex(new Hex(unloadNode.GetAttribute<int>("x", 0), unloadNode.GetAttribute<int>("y", 0)));
                }
            }


            if (containerModule != null)
            {
                newUnit.Modules.Add(containerModule);
            }
        }

        private static TagCollection LoadTags(IGraphSerializer toolXml, string tagName, bool self)
        {
            // Stays null until a matching tag is found, so callers get null rather than an empty
            // collection when nothing matches.
            TagCollection tags = null;
            foreach (var tagNode in toolXml.GetChildNodes(tagName))
            {
                var tag = tagNode.GetAttribute("tag", "");
                bool nodeSelf = tagNode.GetAttribute("self", false);
                // Empty tags are skipped, and the self flag must equal the requested side, with a
                // missing flag counting as false. For example, an include_for child with tag naval
                // and self true lands only in the owner set.
                if (!string.IsNullOrEmpty(tag) && nodeSelf == self)
                {
                    if (tags == null)
                        tags = new TagCollection();

                    tags.Add(tag);
                }
            }
            return tags;
        }

        private static void addVisualisationModule(Unit newUnit)
        {
            // Every unit gets a visualisation module.
            newUnit.Modules.Add(new VisualisationModule());
        }

        private void addExperienceModule(UnitTemplate template, Unit newUnit)
        {
            if (template.UpgradeScheme != null)
            {
                // A new scheme is built for each unit; each upgrade is looked up by name among the
                // manager's unit upgrades and placed at its grid position with its prerequisite.
                var scheme = new UpgradeScheme();
                foreach (var entry in template.UpgradeScheme)
                {
                    scheme.Set(entry.GridPosition, new UnitUpgrade(_manager.UnitUpgrades.GetEntry(entry.Name), entry.Prerequisite));
                }
                newUnit.Modules.Add(new ExperienceModule(scheme));
            }
        }

        private static void addActionModule(UnitTemplate template, Unit newUnit)
        {
            // Only templates that list at least one action get an action module.
            if (template.Actions != null && template.Actions.Length > 0)
            {
                var actionModule = new ActionModule(template.Actions);
                newUnit.Modules.Add(actionModule);
            }
        }

        private void addMineLayerModule(Unit newUnit, IGraphSerializer aspectNode)
        {
            // A missing minetype becomes an empty string that the module's constructor then looks
            // up as a unit template.
            var mineType = aspectNode.GetAttribute("minetype", "");
            var module = new MineLayerModule(_manager, mineType);
            // The optional unload hexes are local offsets, which the module later exposes as map
            // hexes through DeployHexes.
            IGraphSerializer unloadTagsNode = aspectNode.GetChildNode("unload");
            if (unloadTagsNode != null)
            {
                foreach (var unloadNode in unloadTagsNode.GetChildNodes("hex"))
                {
                    module.AddUnloadHex(new Hex(unloadNode.GetAttribute<int>("x", 0), unloadNode.GetAttribute<int>("y", 0)));
                }
            }
            newUnit.Modules.Add(module);
        }
    }
}
