/*
 * An interact order that also names one target hex. That hex is written after the base order's
 * data as a "targetfield" child node with x and y attributes, and Deserialize reads it back with
 * missing coordinates as 0.
 */
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Orders
{
    public class FieldInteractOrder : InteractOrder
    {
        public Hex TargetField { get; set; }

        /// <summary>
        /// OrderFactory needs this parameterless constructor to create the order through
        /// Activator.CreateInstance.
        /// </summary>
        public FieldInteractOrder() { }

        public FieldInteractOrder(Unit executer, Hex targetField) : base(executer)
        {

            TargetField = targetField;
        }

        public override void Serialize(IGraphSerializer orderNode)
        {
            base.Serialize(orderNode);
            IGraphSerializer targetFieldNode = orderNode.CreateChildNode("targetfield");
            targetFieldNode.SetAttribute("x", TargetField.X);
            targetFieldNode.SetAttribute("y", TargetField.Y);
        }

        public override void Deserialize(IGraphSerializer orderNode)
        {
            base.Deserialize(orderNode);
            // Expects the "targetfield" node that Serialize writes.
            IGraphSerializer targetFieldNode = orderNode.GetChildNode("targetfield");
            TargetField = new Hex(targetFieldNode.GetAttribute<int>("x", 0), targetFieldNode.GetAttribute<int>("y", 0));
        }
    }
}
