/*
 * Tracks which inventory unit types each unit name has unlocked, as a map from unit name to a list
 * of type strings. When the game's mission ends, each team-1 unit on the map with at least two
 * active upgrades unlocks one type chosen from the prerequisites of those upgrades. Every unlock
 * also saves the profile through GameApplication.Instance when it and its Profiles exist. Save
 * writes one "unit" node per name/type pair, and Load rebuilds the map from those nodes.
 * PlaceInventoryUnits only raises an event carrying the might limit, for a listener to act on.
 */
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Missions;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Modules;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaNia.BW.Game.Core.Units
{
    public class InventoryManager
    {
        private GameApplication _app;

        public event EventHandler<PlaceInventoryUnitEventArgs> PlaceInventoryUnitsRequested;

        public Dictionary<string, List<string>> InventoryUnits
        {
            get { return _inventoryUnits; }
        }
        private Dictionary<string, List<string>> _inventoryUnits = new Dictionary<string, List<string>>();

        public InventoryManager(GameApplication app)
        {
            _app = app;
            // The subscription happens in the constructor, so _app.Game.Mission must already exist
            // when the manager is created. The handler stays attached to that mission object.
            _app.Game.Mission.MissionEnded += OnMissionEnded;
        }

        private void OnMissionEnded(object target, MissionEndEventArgs e)
        {
            var units = _app.Game.Units.GetUnitsOnMap();
            foreach (var unit in units)
            {
                if (unit.Team != 1)
                    continue;
                ExperienceModule exp = unit.Modules.FindFirst<ExperienceModule>();
                // The Count check runs before the selection loop, so units with fewer than two
                // active upgrades unlock nothing at all.
                if (exp != null && exp.UpgradeScheme.Upgrades.Where(u => u.Active).Count() >= 2)
                {

                    {
                        bool found = false;
                        // The first active upgrade whose prerequisite is "a1" or "b1" decides the
                        // type. For example, prerequisites null, "b1", "a1" in that order give
                        // "BB". If neither value appears, "AB" is unlocked.
                        foreach (var upgrade in exp.UpgradeScheme.Upgrades.Where(u => u.Active))
                        {
                            if (upgrade.Prerequisite == "a1")
                            {
                                UnlockInventoryUnit(unit.Name, "AA");
                                found = true;
                                break;
                            }
                            else if (upgrade.Prerequisite == "b1")
                            {
                                UnlockInventoryUnit(unit.Name, "BB");
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            UnlockInventoryUnit(unit.Name, "AB");
                        }
                    }
                    
                }
            }
        }

        public void PlaceInventoryUnits(int maxMight)
        {
            // With no subscriber, nothing happens.
            if (PlaceInventoryUnitsRequested != null)
                PlaceInventoryUnitsRequested(this, new PlaceInventoryUnitEventArgs(maxMight));
        }

        public void UnlockInventoryUnit(string unitName, string unitType)
        {
            UnityEngine.Debug.Log("Unlocking unit " + unitName + " with upgrade scheme " + unitType);
            if (!_inventoryUnits.ContainsKey(unitName))
                _inventoryUnits.Add(unitName, new List<string>());
            // A duplicate type is not added again, but the profile is still saved on every call.
            if(!_inventoryUnits[unitName].Contains(unitType))
                _inventoryUnits[unitName].Add(unitType);
            if (GameApplication.Instance != null && GameApplication.Instance.Profiles != null)
                GameApplication.Instance.Profiles.SaveProfile();
            
        }

        public void Save(IGraphSerializer rootNode)
        {
            // Writes one flat node per type, so a name with three types produces three "unit"
            // nodes that repeat the name.
            foreach (var item in _inventoryUnits)
            {
                foreach (var type in item.Value)
                {
                    IGraphSerializer unitNode = rootNode.CreateChildNode("unit");
                    unitNode.SetAttribute("name", item.Key);
                    unitNode.SetAttribute("type", type);
                }
                
            }
        }

        public void Load(IGraphSerializer rootNode)
        {
            // Replaces the map instead of merging into it, so unlocks made before Load are
            // discarded. A dictionary obtained earlier from InventoryUnits still refers to the old
            // map.
            _inventoryUnits = new Dictionary<string, List<string>>();
            foreach (IGraphSerializer unitNode in rootNode.GetChildNodes("unit"))
            {
                string name = unitNode.GetAttribute<string>("name", null);
                string type = unitNode.GetAttribute<string>("type", null);
                if (!_inventoryUnits.ContainsKey(name))
                    _inventoryUnits.Add(name, new List<string>());
                if (!_inventoryUnits[name].Contains(type))
                    _inventoryUnits[name].Add(type);
            }
        }

        
    }
}
