/*
 * Order aimed at a second unit. It keeps only the target's UniqueID and looks the Unit up again
 * through the order's context each time TargetUnit is read. Serialize and Deserialize add a
 * "targetunit" child node carrying that id after the base order data. Phase starts at Init in both
 * constructors.
 */
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Orders
{
    public class UnitInteractOrder : InteractOrder
    {
        public enum UnitInteractPhase
        {
            Init,
            Pre,
            Main,
            Post,
            Close
        }

        public UnitInteractOrder.UnitInteractPhase Phase {get;set;}

        /// <summary>
        /// Only the id is stored, so it can be written as a plain attribute and resolved later
        /// against whatever context the order has.
        /// </summary>
        protected string _targetUnitId;

        public UnitInteractOrder()
        {
            Phase = UnitInteractPhase.Init;
        }

        public UnitInteractOrder(Unit executer, Unit targetUnit) : base(executer)
        {
            Phase = UnitInteractPhase.Init;
            _targetUnitId = targetUnit.UniqueID;
        }

        public Unit TargetUnit
        {
            get
            {
                // Looked up on every read, so the result follows the current context rather than
                // the Unit passed to the constructor.
                return _context.Find<Unit>(_targetUnitId);
            }
        }

        public override void Serialize(IGraphSerializer orderNode)
        {
            base.Serialize(orderNode);

            var targetUnitNode = orderNode.CreateChildNode("targetunit");
            targetUnitNode.SetAttribute("id", _targetUnitId);
        }

        public override void Deserialize(IGraphSerializer orderNode)
        {
            base.Deserialize(orderNode);

            var targetUnitNode = orderNode.GetChildNode("targetunit");
            // A missing "id" attribute gives an empty id.
            _targetUnitId = targetUnitNode.GetAttribute("id", "");
        }
    }
}
