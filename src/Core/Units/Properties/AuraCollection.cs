/*
 * Tracks the auras on one unit and keeps the shared PropertySet in step: adding an aura pushes
 * each of its property mods into the set, and removing it pulls them back out. TurnEnded counts
 * down timed auras, removes those that reach zero and raises AuraExpired. Save and load write only
 * auras flagged persistent and recreate them by name through an AuraFactory, marking each loaded
 * aura persistent again.
 */
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;

namespace GalsaNia.BW.Game.Core.Units.Properties
{
	public class AuraCollection
	{
        public event EventHandler<AuraEventArgs> AuraExpired = delegate { };

        private PropertySet _properties;
        /// <summary>
        /// Created on the first Add; null means no aura has been added yet, and every reader checks
        /// for that.
        /// </summary>
        private List<Aura> _auras;

        public AuraCollection(PropertySet properties)
        {
            _properties = properties;
        }

        internal Aura GetBySource(string auraName)
        {
            if (_auras == null)
            {
                return null;
            }
            foreach (var aura in _auras)
            {
                if (aura.Name == auraName)
                {
                    return aura;
                }
            }
            return null;
        }

        public void Add(Aura a)
        {
            if (_auras == null)
            {
                _auras = new List<Aura>();
            }
            else
            {
                // A duplicate add returns early, so the same aura's mods are not applied to the
                // PropertySet twice.
                if (_auras.Contains(a))
                {
                    return;
                }
            }

            _auras.Add(a);
            foreach (var mod in a.PropertyMods)
            {
                _properties.AddMod(mod.ValueName, mod.PropertyMod);
            }
        }

        public void Remove(Aura a)
        {
            // Only an aura that is present has its mods removed, so a second Remove cannot
            // subtract them again.
            if (_auras == null || !_auras.Contains(a))
            {
                return;
            }
            _auras.Remove(a);
            foreach (var mod in a.PropertyMods)
            {
                _properties.RemoveMod(mod.ValueName, mod.PropertyMod);
            }
        }

        internal void TurnEnded()
        {
            if (_auras == null)
            {
                return;
            }
            // Iterates over a copy because Remove changes _auras during the loop.
            List<Aura> auras = new List<Aura>(_auras);
            foreach (var aura in auras)
            {
                // Durations of zero or below are never counted down; e.g. an aura with Duration 1
                // drops to 0 here and is removed and reported this turn.
                if (aura.Duration > 0)
                {
                    aura.Duration -= 1;
                    if (aura.Duration == 0)
                    {
                        Remove(aura);
                        // Raised after Remove, so the mods are already gone when handlers run; the
                        // first argument passed to AuraEventArgs is null.
                        AuraExpired(this, new AuraEventArgs(null, aura));
                    }
                }
            }
        }

        internal void LoadGameState(IGraphSerializer unitNode, AuraFactory auraFactory)
        {
            IGraphSerializer aurasNode = unitNode.GetChildNode("auras");
            if (aurasNode != null)
            {
                foreach (IGraphSerializer steppingNode in aurasNode.GetChildNodes("aura"))
                {
                    Aura newAura = auraFactory.CreateAuraByName(steppingNode.GetAttribute("name", ""));
                    newAura.persistent = true;
                    // A missing duration attribute gives -1, which TurnEnded never decrements, so
                    // such an aura stays until removed.
                    newAura.Duration = steppingNode.GetAttribute<int>("duration", -1);
                    Add(newAura);
                }
            }
        }

        internal void SaveGameState(IGraphSerializer unitNode)
        {
            if (_auras == null)
            {
                return;
            }

            var pers = _auras.FindAll(a => a.persistent);

            // The "auras" node is only created when at least one persistent aura exists.
            if (pers != null && pers.Count > 0)
            {
                IGraphSerializer aurasNode = unitNode.CreateChildNode("auras");
                foreach (Aura aura in pers)
                {
                    IGraphSerializer auraNode = aurasNode.CreateChildNode("aura");
                    auraNode.SetAttribute("name", aura.Name);
                    auraNode.SetAttribute("duration", aura.Duration);
                }
            }
        }
	}
}
