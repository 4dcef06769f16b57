/*
 * Generic keyed store of definitions. Subclasses add entries through the protected AddDefinition,
 * and callers check, list or fetch them. Adding a key twice replaces the earlier entry, and
 * fetching an unknown key throws instead of returning a default.
 */
using System;
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Resources
{
    public class Definitions<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _defs = new Dictionary<TKey, TValue>();

        protected void AddDefinition(TKey key, TValue def)
        {
            _defs[key] = def;
        }

        public bool Contains(TKey key)
        {
            return _defs.ContainsKey(key);
        }

        public IEnumerable<TKey> GetKeys()
        {
            // Returns the dictionary's live key collection, so later additions appear in it.
            return _defs.Keys;
        }

        public TValue GetEntry(TKey key)
        {
            if ( _defs.ContainsKey(key) == false)
            {
                throw new Exception("Key " + key + "not found");
            }
            return _defs[key];
        }

        public IEnumerable<TValue> GetEntries()
        {
            return _defs.Values;
        }
    }
}
