/*
 * Holds a unit's resources keyed by type name and reports amount changes through the
 * ResourceChanged event. Queries and setters for a type never added through InitResource return 0
 * or false, or do nothing. ChangeAmount is the only path that fires the event, and ApplyChange
 * uses it to add each resource's per-turn change. SetAmount, SetCap, SetChange and LoadGameState
 * change values without firing it. Saving and loading write and read the type, amount and change
 * of each resource under a "resources" child node.
 */
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Modules.Interfaces;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Units.Resources
{
    public class ResourceEventArgs : EventArgs
    {
        public string Type { get; set; }
        /// <summary>
        /// Amount after the change.
        /// </summary>
        public int Value { get; set; }
        /// <summary>
        /// The delta Resource.Add reported, which can differ from the requested one.
        /// </summary>
        public int DeltaValue { get; set; }
    }
    
    public class ResourceCollection : IGamestateListener
    {
        public event EventHandler<ResourceEventArgs> ResourceChanged;

        public ResourceCollection()
        {
            _resources = new Dictionary<string, Resource>();
        }

        public IEnumerable<string> Types { get { return _resources.Keys; } }
        private Dictionary<string,Resource> _resources;
        
        
        public void InitResource(Resource resource)
        {
            // Replaces any resource already registered under the same type.
            _resources[resource.Type] = resource;
        }

        public int GetValue(string type)
        {
            if (!_resources.ContainsKey(type))
                return 0;
            return _resources[type].Amount;
        }

        public int GetChange(string type)
        {
            if (!_resources.ContainsKey(type))
                return 0;
            return _resources[type].Change;
        }

        public int GetCap(string type)
        {
            if (!_resources.ContainsKey(type))
                return 0;
            return _resources[type].Cap;
        }

        public bool IsOutOfAmmo()
        {
            foreach (var type in _resources.Keys)
            {
                Resource r = _resources[type];
                // True as soon as any resource flagged for out-of-ammo notice is empty while its
                // cap is positive; a resource with cap 0 never counts.
                if (r.NotifyOutOfAmmo && r.Amount == 0 && r.Cap >0)
                    return true;
            }
            return false;
        }

        public bool Has(string type, int amount)
        {
            if (!_resources.ContainsKey(type))
                return false;
            return _resources[type].Amount >= amount;
        }

        public int ChangeAmount(string type, int deltaAmount)
        {
            if (!_resources.ContainsKey(type))
                return 0;
            // The delta passed to the event and returned to the caller is whatever Resource.Add
            // returns, not the value that was asked for.
            deltaAmount = _resources[type].Add(deltaAmount);
            FireResourcesChanged(type, _resources[type].Amount, deltaAmount);
            return deltaAmount;
        }

        private void FireResourcesChanged(string type, int newValue, int delta)
        {
            if (ResourceChanged != null)
                ResourceChanged(this, new ResourceEventArgs() { Type = type, Value = newValue, DeltaValue = delta });
        }

        internal void ApplyChange()
        {
            // Example: a resource with Change 3 gains 3 through ChangeAmount, and each resource
            // fires its own event.
            foreach (string type in _resources.Keys)
                ChangeAmount(type, _resources[type].Change);
        }

        internal ResourceCollection Clone()
        {
            // Created inside the loop, so a collection with no resources clones to null. Each
            // Resource is rebuilt from its fields, and ResourceChanged subscribers are not carried
            // over.
            ResourceCollection clone = null;
            foreach(string type in _resources.Keys)
            {
                if (clone == null)
                    clone = new ResourceCollection();
                Resource existing = _resources[type];
                clone.InitResource(new Resource(existing.Type,existing.Amount,existing.Cap,existing.Change,existing.NotifyOutOfAmmo));
            }
            return clone;
        }

        public void LoadGameState(IGraphSerializer unitNode)
        {
            IGraphSerializer resourcesNode = unitNode.GetChildNode("resources");
            if (resourcesNode != null)
            {
                foreach(IGraphSerializer resNode in resourcesNode.GetChildNodes("resource"))
                {
                    string type = resNode.GetAttribute("type", "");
                    int amount = resNode.GetAttribute<int>("amount", 0);                    

                    // Saved types that were never initialized are skipped, and the change value is
                    // kept as it was when the attribute is absent.
                    if (_resources.ContainsKey(type))
                    {
                        _resources[type].Set(amount);
                        if (resNode.HasAttribute("change"))
                            _resources[type].Change = resNode.GetAttribute<int>("change", 0);
                    }
                }
            }
        }

        public void SaveGameState(IGraphSerializer unitNode)
        {
            IGraphSerializer resourcesNode = unitNode.CreateChildNode("resources");
            foreach(string type in _resources.Keys)
            {
                Resource r = _resources[type];
                IGraphSerializer resNode = resourcesNode.CreateChildNode("resource");
                resNode.SetAttribute("type", type);
                resNode.SetAttribute("amount", r.Amount);
                // Cap is not written, so after loading it keeps whatever value InitResource gave
                // it.
                resNode.SetAttribute("change", r.Change);
            }
        }

        public void SetChange(string resourceName, int newValue)
        {
            if (!_resources.ContainsKey(resourceName))
                return;
            _resources[resourceName].Change = newValue;
        }

        public void SetAmount(string resourceName, int newValue)
        {
            if (!_resources.ContainsKey(resourceName))
                return;
            _resources[resourceName].Set(newValue);
        }

        public void SetCap(string resourceName, int newValue)
        {
            if (!_resources.ContainsKey(resourceName))
                return;
            _resources[resourceName].Cap = newValue;            
        }
    }

}
