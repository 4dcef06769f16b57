/*
 * Stores named float properties and layers modifiers over them. Set writes a base value, and Get
 * returns it after applying that name's mod list. Override, Scale and Add create SET, MULTIPLY and
 * ADD mods. Each mod list is re-sorted by the operation's integer value on every change, so mods
 * apply in operation order instead of insertion order.
 */
using System;
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Units.Properties
{
    public class PropertySet
    {
        /// <summary>
        /// Mod list per property name, always kept sorted by CompareMods.
        /// </summary>
        private Dictionary<String, List<PropertyMod>> _propertyMods;
        private Dictionary<String, Single> _properties;

        public PropertySet()
        {
            this._properties = new Dictionary<String, Single>();
            this._propertyMods = new Dictionary<String, List<PropertyMod>>();
        }

        public Boolean Has(String name)
        {
            return this._properties.ContainsKey(name);
        }

        public void Set(String name, Single value)
        {
            this._properties[name] = value;
        }

        /// <summary>
        /// Throws KeyNotFoundException when no base value was set, even if mods exist for the name.
        /// </summary>
        public Single Get(String name)
        {
            return this.ApplyMods(name, this._properties[name]);
        }

        /// <summary>
        /// Applies the mods in list order: SET replaces the running value, ADD adds to it and
        /// MULTIPLY scales it. For base 10 with ADD 5 and MULTIPLY 2, the result is 30 if ADD sorts
        /// first, or 25 if MULTIPLY sorts first.
        /// </summary>
        public Single ApplyMods(String name, Single baseValue)
        {
            if (this._propertyMods.ContainsKey(name))
            {
                foreach (PropertyMod mod in this._propertyMods[name])
                {
                    switch (mod.Operation)
                    {
                        case PropertyModifierOperation.SET:
                            baseValue = mod.Value;
                            break;
                        case PropertyModifierOperation.ADD:
                            baseValue += mod.Value;
                            break;
                        case PropertyModifierOperation.MULTIPLY:
                            baseValue *= mod.Value;
                            break;
                    }
                }
            }

            return baseValue;
        }

        /// <summary>
        /// Returns the mod so the caller can later pass that same object to RemoveMod.
        /// </summary>
        public PropertyMod Override(String valueName, Single value)
        {
            PropertyMod mod = new PropertyMod(PropertyModifierOperation.SET, value);

            this.AddMod(valueName, mod);

            return mod;
        }

        public PropertyMod Scale(String valueName, Single value)
        {
            PropertyMod mod = new PropertyMod(PropertyModifierOperation.MULTIPLY, value);
            
            this.AddMod(valueName, mod);

            return mod;
        }

        public PropertyMod Add(String valueName, Single value)
        {
            PropertyMod mod = new PropertyMod(PropertyModifierOperation.ADD, value);
            
            this.AddMod(valueName, mod);

            return mod;
        }

        public void AddMod(String valueName, PropertyMod mod)
        {
            if (!this._propertyMods.ContainsKey(valueName))
            {
                this._propertyMods[valueName] = new List<PropertyMod>();
            }

            this._propertyMods[valueName].Add(mod);
            // Sorting after each insert keeps the operation order that ApplyMods relies on.
            this._propertyMods[valueName].Sort(CompareMods);
        }

        /// <summary>
        /// An unknown name is ignored.
        /// </summary>
        public void RemoveMod(String valueName, PropertyMod mod)
        {
            if (this._propertyMods.ContainsKey(valueName))
            {
                this._propertyMods[valueName].Remove(mod);
                this._propertyMods[valueName].Sort(CompareMods);
            }
        }

        /// <summary>
        /// Nulls sort before any mod; otherwise mods are ordered by the operation's integer value.
        /// </summary>
        private static Int32 CompareMods(PropertyMod a, PropertyMod b)
        {
            if (a == null)
            {
                return (b == null) ? 0 : -1;
            }
            else if (b == null)
            {
                return 1;
            }
            
            return (Int32)a.Operation - (Int32)b.Operation;
        }
    }
}
