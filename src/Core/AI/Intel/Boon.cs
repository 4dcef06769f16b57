/*
 * Marks map hexes where an AI unit can gain something. A base marker holds a position and accepts
 * any unit. A generic variant pairs the position with an action object. The heal variant narrows
 * use to damaged units that the paired heal action would accept.
 */
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Units.Modules;

namespace GalsaNia.BW.Game.Core.AI.Intel
{
    public class Boon
    {
        protected Hex _position;
        public Boon(Hex pos)
        {
            _position = pos;
        }
        public Hex Position { get { return _position; } }

        /// <summary>
        /// The base rule accepts every unit; subclasses narrow it.
        /// </summary>
        public virtual bool IsUsableBy(Unit unit) { return true; }

    }

    public class Boon<T> : Boon
    {
        protected T _action;

        public Boon(Hex pos, T action)
            : base(pos)
        {
            _position = pos;
            _action = action;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (!(obj is Boon<T>))
                return false;

            Boon<T> boonObj = (Boon<T>)obj;
            // Equality needs the same hex and the very same action instance, not an equal copy, so
            // two boons on one hex from different actions stay distinct.
            return this.Position == boonObj.Position && ReferenceEquals(this._action, boonObj._action);
        }

        public override int GetHashCode()
        {
            // Only the position feeds the hash, which stays consistent with Equals because equal
            // boons always share a position.
            return this.Position.GetHashCode();
        }
    }

    public class HealBoon : Boon<HealUnit>
    {
        public HealBoon(Hex position, HealUnit action)
            : base(position, action) { }

        public override bool IsUsableBy(Unit unit)
        {
            HealUnit ha = _action;
            // Applies the heal action's own tag filter, so a unit the heal would skip is never
            // offered this boon.
            if (!unit.Tags.AreMatching(ha.IncludeTags, ha.ExcludeTags))
                return false;

            HealthModule hm = unit.Modules.FindFirst<HealthModule>();
            if (hm == null)
                return false;

            // Units without a health module, or with Health at 1 or above, are not offered the
            // boon.
            return hm.Health < 1;
        }
    }

}
