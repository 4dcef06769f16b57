using System.Collections.Generic;

using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Actions
{
    /// <summary>
    /// We need to create an event context for unit triggers that do not occure 
    /// in the context of other events, i.e. unit is killed through tower rocket
    /// </summary>
    class UnitActionContext : IEventContext
    {
        private readonly Unit _unit;

        public UnitActionContext(Unit unit)
        {
            _unit = unit;
        }

        /// <summary>
        /// Only the name "unit" resolves. Every other name, and any type that cannot hold a Unit,
        /// yields default(T).
        /// </summary>
        public T GetValue<T>()
        {
            return GetValue<T>("unit");
        }

        public IEnumerable<T> GetValues<T>()
        {
            // Always a one-element sequence, which can be a single default value.
            return new[] { GetValue<T>("unit") };
        }

        public T GetValue<T>(string name)
        {
            if(name == "unit" && typeof(T).IsAssignableFrom( typeof(Unit) ))
                return (T)(object) _unit;

            return default(T);
        }
    }
}
