/*
 * Unit event argument types: DieEventArgs adds the damage source to the visualisation arguments
 * for a unit, and AuraEventArgs pairs a unit with an Aura.
 */
using GalsaNia.BW.Game.Core.Model;
using GalsaNia.BW.Game.Core.Units.Properties;
using GalsaNia.BW.Game.Core.Units.Resources;
using GalsaNia.BW.Game.Core.Units.Weapons;

namespace GalsaNia.BW.Game.Core.Units.UnitEventArgs
{
    public class DieEventArgs : UnitOrderVisualisationEventArgs
    {

        public IDamageSource Source;

        public DieEventArgs( Unit unit, IDamageSource source ) : base( unit )
        {
            Source = source;
        }

    }

    public class AuraEventArgs : UnitEventArgs
    {

        public Aura Aura;

        public AuraEventArgs(Unit unit, Aura aura) : base(unit)
        {
            Aura = aura;
        }

    }
}
