/*
 * Sends a hash of the game state as an order: Serialize writes it as the attribute "hash" after
 * the base order's data, and Deserialize reads it back in the same order.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Orders
{
    /// <summary>
    /// Order die einen Hash des Spielzustands überträgt.
    /// </summary>
    public class StateHashOrder : Order
    {
        public int StateHash
        {
            get { return _stateHash; }
        }
        private int _stateHash;

        public StateHashOrder(IOrderExecuter executer, int hash) : 
            base(executer)
        {
            _stateHash = hash;
        }

        public override void Serialize(Resources.IGraphSerializer orderNode)
        {
            base.Serialize(orderNode);
            orderNode.SetAttribute("hash", _stateHash);
        }
        public override void Deserialize(Resources.IGraphSerializer orderNode)
        {
            base.Deserialize(orderNode);
            // If the node has no "hash" attribute, the result is 0, the same value a
            // default-constructed order holds.
            _stateHash = orderNode.GetAttribute("hash", 0);
        }

        public StateHashOrder() { }
    }
}
