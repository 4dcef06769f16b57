/*
 * Keeps registry entries by their UniqueID so they can be looked up by ID string and type.
 */
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Orders
{
    public class ObjectRegistry : IRegistry
    {
        public void Register(IRegistryEntry executer)
        {
            // A second entry with an ID already in use is ignored, so the first registration
            // stays.
            var id = executer.UniqueID;
            if (!_entries.ContainsKey(id))
            {
                _entries[id] = executer;
            }
        }

        public void DeregisterExecuter(IRegistryEntry executer)
        {
            // Removal goes by ID alone, so it drops whichever entry holds that ID.
            var id = executer.UniqueID;
            if (_entries.ContainsKey(id))
            {
                _entries.Remove(id);
            }
        }

        public T Find<T>(string id)
            where T : class
        {
            if (this._entries.ContainsKey(id))
            {
                // Returns null both for unknown IDs and for entries that are not a T.
                return this._entries[id] as T;
            }
            else
            {
                return null;
            }
        }

        private readonly Dictionary<string, IRegistryEntry> _entries = new Dictionary<string, IRegistryEntry>();
    }
}
