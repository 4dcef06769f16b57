using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Gamestate
{
    /// <summary>
    /// A recorded game: the state at its start and the orders dispatched since, kept in one data
    /// tree that is saved and loaded as a whole.
    /// </summary>
    public class Replay
    {
        private readonly List<IGraphSerializer> _orders;

        /// <summary>
        /// Takes a new root, or one read from a file, and creates the parts it lacks.
        /// </summary>
        public Replay(IGraphSerializer root)
        {
            Data = root;
            StartGameState = root.GetChildNode("startstate") ?? root.CreateChildNode("startstate");
            _orders = (root.GetChildNode("orders") ?? root.CreateChildNode("orders")).GetChildNodes("order").ToList();
        }

        public IGraphSerializer Data { get; private set; }

        /// <summary>
        /// The node that the game state at the start is saved into.
        /// </summary>
        public IGraphSerializer StartGameState { get; private set; }

        public void AppendOrder(Order order)
        {
            IGraphSerializer orderNode = Data.GetChildNode("orders").CreateChildNode("order");
            OrderFactory.SerializeOrder(order, orderNode);
            _orders.Add(orderNode);
        }

        public Order GetOrder(int index)
        {
            return OrderFactory.DeserializeOrder(_orders[index]);
        }

        public int GetNumOrders()
        {
            return _orders.Count;
        }
    }
}
