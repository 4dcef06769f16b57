/*
 * An interact order that holds the unit to be repaired as its unique ID rather than as a
 * reference, and resolves the unit through the order's context whenever TargetUnit is read.
 * Serialization extends the base order node with a "targetunit" child that carries that ID, and
 * deserialization reads it back the same way.
 */
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units.Weapons;
using UnityEngine;
using GalsaNia.BW.Game.Core.Units.Resources;

namespace GalsaNia.BW.Game.Core.Orders
{
    public class RepairUnitOrder : InteractOrder
    {
        protected string _targetUnitId;

        public Unit TargetUnit
        {
            // Looked up on every access, so the result is whatever _context.Find returns for the
            // stored ID at that moment.
            get { return _context.Find<Unit>(_targetUnitId); }
        }

        public RepairUnitOrder()
        {
        }

        public RepairUnitOrder(Unit repairer, Unit repaired)
            : base(repairer)
        {
            _targetUnitId = repaired.UniqueID;
        }

        public override void Serialize(IGraphSerializer orderNode)
        {
            base.Serialize(orderNode);
            IGraphSerializer repairedUnitNode = orderNode.CreateChildNode("targetunit");
            repairedUnitNode.SetAttribute("id", _targetUnitId);
        }

        public override void Deserialize(IGraphSerializer orderNode)
        {
            base.Deserialize(orderNode);
            IGraphSerializer repairedUnitNode = orderNode.GetChildNode("targetunit");
            // If the node has no id attribute, the ID becomes an empty string.
            _targetUnitId = repairedUnitNode.GetAttribute("id", "");
        }
    }
}
