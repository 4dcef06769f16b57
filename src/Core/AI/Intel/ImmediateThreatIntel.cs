/*
 * Keeps one ValueZone of threat per armor class. Queries for an unknown class give null from
 * ThreatAgainst and 0 from SampleThreat, and Clear drops all classes.
 */
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.AI.Intel
{
    public class ImmediateThreatIntel
    {
        public void Clear()
        {
            _threatByArmorClass.Clear();
        }

        public IEnumerable<string> ArmorClasses
        {
            get { return this._threatByArmorClass.Keys; }
        }

        public void IncreaseThreat(string armorClass, IEnumerable<Hex> fields, float threat)
        {
            if (!_threatByArmorClass.ContainsKey(armorClass))
            {
                // A class gets its zone the first time threat is added for it, so ArmorClasses
                // lists only classes that received threat since the last Clear.
                _threatByArmorClass[armorClass] = new ValueZone();
            }
            ValueZone zone = _threatByArmorClass[armorClass];
            zone.AddValues(fields, threat);
        }

        public ValueZone ThreatAgainst(string armorClass)
        {
            if (!_threatByArmorClass.ContainsKey(armorClass)) return null;
            return _threatByArmorClass[armorClass];
        }

        public float SampleThreat(Hex hex, string armorClass)
        {
            if (!_threatByArmorClass.ContainsKey(armorClass)) return 0f;
            ValueZone zone = _threatByArmorClass[armorClass];
            return zone.GetValue(hex, 0f);
        }

        private Dictionary<string, ValueZone> _threatByArmorClass = new Dictionary<string, ValueZone>();
    }
}
