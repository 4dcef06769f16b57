/*
 * Stores a unit's upgrades by string key and exposes the active ones as skills. Serialize writes
 * each active upgrade as a boolean attribute on an "upgradescheme" child node. That node is
 * created only when at least one upgrade is active. Deserialize updates only keys already
 * registered through Set, so upgrades must be set before loading.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Units
{
    public class UpgradeScheme
    {
        private Dictionary<string, UnitUpgrade> _upgrades;

        public UpgradeScheme()
        {
            _upgrades = new Dictionary<string, UnitUpgrade>();
        }

        internal void CollectSkills(List<IUnitSkill> result)
        {
            foreach (var upgrade in _upgrades.Values)
            {
                if (upgrade.Active)
                {
                    result.Add(upgrade);
                }
            }
        }

        #region Serialization
        public void Serialize(IGraphSerializer parentNode)
        {
            // Created lazily, so a scheme with no active upgrades writes no node at all.
            IGraphSerializer node = null;
            foreach (KeyValuePair<string, UnitUpgrade> pair in _upgrades)
            {
                if (pair.Value.Active)
                {
                    if (node == null)
                    {
                        node = parentNode.CreateChildNode("upgradescheme");
                    }
                    node.SetAttribute(pair.Key, pair.Value.Active);
                }
            }
        }

        public void Deserialize(IGraphSerializer parentNode)
        {
            var upgradesScheme = parentNode.GetChildNode("upgradescheme");
            if (upgradesScheme == null)
            {
                return;
            }
            // Only the stored UnitUpgrade objects change, not the dictionary, so the key
            // enumeration is not disturbed. Attributes for unregistered keys are ignored, and
            // registered keys without an attribute keep their state.
            foreach (string key in _upgrades.Keys)
            {
                if (upgradesScheme.HasAttribute(key))
                {
                    _upgrades[key].Active = upgradesScheme.GetAttribute(key, false);
                }
            }
        }
        #endregion

        #region Accessors
        public IEnumerable<UnitUpgrade> Upgrades
        {
            get { return _upgrades.Values; }
        }

        public void Set(string upgradeKey, UnitUpgrade unitUpgrade)
        {
            _upgrades[upgradeKey] = unitUpgrade;
        }

        public UnitUpgrade Get(string upgradeKey)
        {
            // Throws KeyNotFoundException for a key that was never set.
            return _upgrades[upgradeKey];
        }

        public string GetKey(UnitUpgrade upgrade)
        {
            // Linear search comparing values with ==; throws InvalidOperationException when the
            // upgrade is not stored.
            return _upgrades.First(entry => entry.Value == upgrade).Key;
        }
        #endregion
    }
}
