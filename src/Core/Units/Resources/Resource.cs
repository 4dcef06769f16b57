using System;

namespace GalsaNia.BW.Game.Core.Units.Resources
{
    /// <summary>
    /// One stock of a unit (ammo, material, ...): the amount, its cap (0 for none) and the change
    /// it gets each turn.
    /// </summary>
    public class Resource
    {
        public Resource(string type, int amount, int cap, int change, bool notifyOutOfAmmo)
        {
            Type = type;
            Cap = cap;
            Change = change;
            NotifyOutOfAmmo = notifyOutOfAmmo;
            Set(amount);
        }

        public string Type { get; private set; }

        public int Amount { get; private set; }

        public int Cap { get; set; }

        public int Change { get; set; }

        public bool NotifyOutOfAmmo { get; private set; }

        /// <summary>
        /// Adds delta, keeping the amount from 0 to Cap (when there is a cap); gives the delta
        /// that was applied.
        /// </summary>
        public int Add(int delta)
        {
            int old = Amount;
            Set(Amount + delta);
            return Amount - old;
        }

        public void Set(int amount)
        {
            amount = Math.Max(0, amount);
            Amount = Cap > 0 ? Math.Min(Cap, amount) : amount;
        }
    }
}
