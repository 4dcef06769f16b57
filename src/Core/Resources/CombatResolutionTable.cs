/*
 * Keeps, for each weapon name, a dictionary that maps names to damage ranges.
 */
namespace GalsaNia.BW.Game.Core.Resources
{
    using System.Collections.Generic;
    using GalsaNia.BW.Game.Core.Units.Weapons;

    public class CombatResolutionTable
    {
        private Dictionary<string, Dictionary<string, Weapon.DamageRange>> _table = new Dictionary<string, Dictionary<string, Weapon.DamageRange>>();

        public void AddToResolutionTable(string weapon, Dictionary<string, Weapon.DamageRange> table)
        {
            // Setting through the indexer replaces any table already stored for this weapon
            // instead of throwing on a duplicate key.
            this._table[weapon] = table;   
        }
    }
}
