/*
 * Describes an order in which a unit produces a unit of a named type. The type name is stored in a
 * "template" child node, alongside the base order's own data.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Orders
{
    /// <summary>
    /// Order for producing a unit from a production module.
    /// </summary>
    public class ProduceUnitOrder : InteractOrder
    {
        protected string _unitType;

        public string UnitType
        {
            get
            {
                return _unitType;
            }
        }

        /// <summary>
        /// The parameterless constructor leaves the unit type null until Deserialize fills it in.
        /// </summary>
        public ProduceUnitOrder()
        {
        }

        public ProduceUnitOrder(Unit executer, string unittype)
            : base(executer)
        {
            _unitType = unittype;
        }

        //Save to the ordernode.
        public override void Serialize(IGraphSerializer orderNode)
        {
            base.Serialize(orderNode);

            IGraphSerializer unittypenode = orderNode.CreateChildNode("template");
            unittypenode.SetAttribute("type", _unitType);
        }

        //Load from the ordernode.
        public override void Deserialize(IGraphSerializer orderNode)
        {
            base.Deserialize(orderNode);

            IGraphSerializer unittypenode = orderNode.GetChildNode("template");
            // A missing type attribute reads back as an empty string rather than null.
            _unitType = unittypenode.GetAttribute("type", "");
        }
    }
}
