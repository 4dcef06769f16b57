/*
 * Holds a named list of property modifiers with a Duration that defaults to -1 unless the
 * two-argument constructor sets it. Every constructor starts with an empty modifier list.
 */
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Units.Properties
{
    public class Aura
    {
        public List<AuraPropertyMod> PropertyMods;
        public int Duration = -1;
        public string Name;
        public bool persistent=false;


        public Aura()
        {
            PropertyMods = new List<AuraPropertyMod>();
        }

        public Aura(string name)
        {
            Name = name;
            PropertyMods = new List<AuraPropertyMod>();
        }

        public Aura(string name, int duration)
        {
            Name = name;
            Duration = duration;
            PropertyMods = new List<AuraPropertyMod>();
        }

    }
}
