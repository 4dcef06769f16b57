/*
 * Order to unload a carried unit onto a field. The unit is kept only as its unique id string and
 * is looked up through the order's context each time UnitToUnload is read. The id is written to
 * the "unitid" attribute of an "unload" child node, after the base order data.
 */
using System.Linq;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Orders {
    /// <summary>
    /// Unload a unit from another unit to a field
    /// </summary>
    public class UnloadUnitOrder : FieldInteractOrder {
        protected string _unitToUnload;
        public Unit UnitToUnload {
            get {
                return _context.Find<Unit>(_unitToUnload);
            }
        }

        public UnloadUnitOrder()
            : base() {
            // Placeholder id used until Deserialize sets a real one.
            _unitToUnload = "undefined";
        }

        public UnloadUnitOrder(Unit executer, Unit unitToUnload, Hex targetField) : base(executer, targetField) {
            _unitToUnload = unitToUnload.UniqueID;
        }

        public override void Serialize(IGraphSerializer orderNode) {
            base.Serialize(orderNode);
            IGraphSerializer target = orderNode.CreateChildNode("unload");
            target.SetAttribute("unitid", _unitToUnload);
        }

        public override void Deserialize(IGraphSerializer orderNode) {
            base.Deserialize(orderNode);
            IGraphSerializer target = orderNode.GetChildNode("unload");
            // A missing attribute gives "", so the context lookup then runs with an empty id.
            _unitToUnload = target.GetAttribute<string>("unitid", "");
        }
    }
}
