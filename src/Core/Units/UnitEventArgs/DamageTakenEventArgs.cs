/*
 * Event data for a unit taking damage, carrying the hit points lost and the damage source
 * alongside the unit given to the base.
 */
using GalsaNia.BW.Game.Core.Actions;

namespace GalsaNia.BW.Game.Core.Units.UnitEventArgs {
    public class DamageTakenEventArgs : UnitOrderVisualisationEventArgs {
        public int HPLoss;
        public IDamageSource Source;

        public DamageTakenEventArgs(Unit unit, int hpLoss, IDamageSource source) : base(unit) {
            this.Source = source;
            this.HPLoss = hpLoss;
        }
    }
}
