/*
 * Describes an order in which one unit hands a set amount of a named resource to another unit, and
 * writes it to a graph node and reads it back.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Orders
{
    public class TransferResourcesOrder : InteractOrder
    {
        /// <summary>
        /// Only the target's id is kept; TargetUnit looks the unit up in the order's context on
        /// every access rather than holding a reference.
        /// </summary>
        protected string _targetUnitId;

        private int _amount;
        private string _resource;

        public int Amount { get { return _amount; } }
        public string ResourceType { get { return _resource; } }
        public Unit TargetUnit { get { return _context.Find<Unit>(_targetUnitId); } }

        /// <summary>
        /// Leaves all fields unset so that Deserialize can fill them from a saved node.
        /// </summary>
        public TransferResourcesOrder()
        {
            
        }

        public TransferResourcesOrder(Unit source, Unit target, string resource, int amount)
            : base(source)
        {
            _targetUnitId = target.UniqueID;
            _resource = resource;
            _amount = amount;
        }

        public override void Serialize(IGraphSerializer orderNode)
        {
            base.Serialize(orderNode);
            // The target id, resource name and amount all go into one targetunit child node rather
            // than onto the order node itself.
            IGraphSerializer triggeringNode = orderNode.CreateChildNode("targetunit");
            triggeringNode.SetAttribute("id", _targetUnitId);
            triggeringNode.SetAttribute("resource", _resource);
            triggeringNode.SetAttribute("amount", _amount);
        }

        /// <summary>
        /// Reads the same targetunit child that Serialize writes; missing attributes fall back to
        /// an empty id, an empty resource name and an amount of zero.
        /// </summary>
        public override void Deserialize(IGraphSerializer orderNode)
        {
            base.Deserialize(orderNode);
            IGraphSerializer unitNode = orderNode.GetChildNode("targetunit");
            this._targetUnitId = unitNode.GetAttribute("id", "");
            this._resource = unitNode.GetAttribute("resource", "");
            this._amount = unitNode.GetAttribute("amount", 0);
        }


    }
}
