/*
 * Map layer of ground ids, each described by an entry in GroundDefinitions. DamageField swaps a
 * field's ground for its definition's DamageSuccessor and broadcasts the change. A successor of
 * zero or less leaves the field unchanged and broadcasts nothing.
 */
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Grounds;

namespace GalsaNia.BW.Game.Core
{
    public class HexFieldMap : HexMapLayer
    {
        private GroundDefinitions _groundDefs = new GroundDefinitions();
        public GroundDefinitions GroundDefinitions { get { return _groundDefs; } }

        public HexFieldMap(GroundDefinitions groundDefs)
        {
            this._groundDefs = groundDefs;
        }

        public void DamageField(Hex hex)
        {
            int actualValue = this[hex];
            GroundDefinition gDef = _groundDefs.GetEntry(actualValue);

            int successor = gDef.DamageSuccessor;
            if (successor > 0)
            {
                this[hex] = successor;
                BroadcastChanges();
            }
        }

        public GroundDefinition GetGroundDefinitionOfField(Hex pos)
        {
            int groundId = this[pos];
            return _groundDefs.GetEntry(groundId);
        }
    }
}
