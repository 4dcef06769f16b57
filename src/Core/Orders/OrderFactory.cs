/*
 * Serializes orders polymorphically. The concrete type is stored in a "type" attribute, and on
 * load that name is resolved with Type.GetType, the type is created through its parameterless
 * constructor, and the order fills itself through its own Deserialize.
 */
using System;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Orders
{
    public class OrderFactory
    {

        public static Order DeserializeOrder(IGraphSerializer orderNode)
        {
            string orderType = orderNode.GetAttribute("type", "");
            Type type = Type.GetType(orderType);
            // An empty, unresolvable or non-Order type name throws FormatException rather than
            // returning null.
            if (type == null || !typeof(Order).IsAssignableFrom(type))
                throw new FormatException("Unknown order type: " + orderType);
            Order order = Activator.CreateInstance(type) as Order;
            order.Deserialize(orderNode);
            return order;
        }

        public static void SerializeOrder(Order order, IGraphSerializer orderNode)
        {
            orderNode.SetAttribute("type", order.GetType());
            order.Serialize(orderNode);
        }
    }
}
