/*
 * Keeps a per-type cost total and checks or deducts it against a ResourceCollection. AddCost
 * builds the totals and creates the dictionary on first use. Pay runs the CanPay check over every
 * entry first and only then subtracts each cost with ChangeAmount. Clone copies the entries into a
 * new dictionary.
 */
using System;
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Units.Resources
{
    public class ResourceCostCollection
    {
        private Dictionary<string, int> costs;

        public bool CanPay(ResourceCollection resource)
        {
            foreach (string type in this.costs.Keys)
            {
                if (!resource.Has(type, this.costs[type]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// missingResource gets the first key, in dictionary order, that the collection can't
        /// cover; it is left unchanged when every cost can be paid.
        /// </summary>
        public bool CanPay(ResourceCollection resource, ref string missingResource)
        {
            foreach (string type in this.costs.Keys)
            {
                if (!resource.Has(type, this.costs[type]))
                {
                    missingResource = type;
                    return false;
                }
            }
            return true;
        }

        public bool Pay(ResourceCollection resource)
        {
            // The full check runs before any deduction, so an unaffordable cost leaves the
            // collection untouched.
            if (!this.CanPay(resource))
                return false;

            int num;
            foreach (string type in costs.Keys)
            {
                num = resource.ChangeAmount(type, -1 * this.costs[type]);
                // ChangeAmount must report exactly the negated cost (for a cost of 5, -5); any
                // other result throws after earlier types have already been deducted.
                if (num != -1 * this.costs[type])
                    throw new Exception("Payed Wrong amount of unit resources");
            }
            return true;
        }

        public void AddCost(string type, int amount)
        {
            if (this.costs == null)
                this.costs = new Dictionary<string, int>();
            // Duplicate types add up: AddCost("x", 3) then AddCost("x", 2) stores 5.
            if (this.costs.ContainsKey(type))
                this.costs[type] += amount;
            else
                this.costs[type] = amount;
        }

        internal ResourceCostCollection Clone()
        {
            var inst = new ResourceCostCollection();
            inst.costs = new Dictionary<string, int>();
            foreach (string key in this.costs.Keys)
            {
                // The values are ints, so the clone's dictionary is independent of this one.
                inst.costs[key] = this.costs[key];
            }
            return inst;
        }
    }
}
