/*
 * Records an order that names an effect together with the unit that triggered it, and stores both
 * directly as attributes of the order node.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Orders
{
    public class UnitEffectOrder : InteractOrder
    {
        /// <summary>
        /// Stored as an id; TriggeringUnit resolves it through the order context on every read.
        /// </summary>
        protected string _triggeringUnitId; 

        public string Effect { get; set; }

        public Unit TriggeringUnit { get { return _context.Find<Unit>(_triggeringUnitId); } }

        public UnitEffectOrder() { }

        public UnitEffectOrder(Unit executer, string effect, Unit triggeringUnit)
            : base(executer)
        {
            Effect = effect;
            _triggeringUnitId = triggeringUnit.UniqueID;
        }

        public override void Serialize(IGraphSerializer orderNode)
        {
            base.Serialize(orderNode);
            orderNode.SetAttribute("effect", Effect);
            orderNode.SetAttribute("triggeringunit", _triggeringUnitId);
        }

        /// <summary>
        /// Reads back the two attributes Serialize writes; when they are absent, both become empty
        /// strings.
        /// </summary>
        public override void Deserialize(IGraphSerializer orderNode)
        {
            base.Deserialize(orderNode);
            Effect = orderNode.GetAttribute("effect", "");
            _triggeringUnitId = orderNode.GetAttribute("triggeringunit", "");
        }


    }
}
