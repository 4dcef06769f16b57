/*
 * Represents a command for an executer, found by its unique id in an IRegistry, that can also hold
 * a queue of sub-orders run one after another. Execute stores the registry and hands the order to
 * its executer. Dispatch then walks the sub-order queue and executes the next one only when the
 * current one is no longer pending. Pending ties these together: an order stays pending while its
 * own flag is set, while sub-orders wait in the queue, or while the running sub-order is itself
 * pending. MoveOrder adds a hex path, written and read as child nodes next to the base attributes.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Utils;
using System;
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Orders
{
    public class Order
    {
        /// <summary>
        /// Unique id of the executer, looked up through _context every time Executer is read.
        /// </summary>
        protected string _targetExecuter;
        private bool _pending;
        protected IRegistry _context;
        /// <summary>
        /// Sub-order being dispatched right now; while it is set, newly queued sub-orders are
        /// nested into it instead of into this order's queue.
        /// </summary>
        private Order _currentSubOrder;

        public IOrderExecuter Executer { get { return _context.Find<IOrderExecuter>(_targetExecuter); } }

        public int Id { get; set; }

        public bool Pending { get { return _pending || _subOrderQueue.Count > 0 || (_currentSubOrder!=null && _currentSubOrder.Pending); } set { _pending = value; } }      

        private readonly Queue<Order> _subOrderQueue = new Queue<Order>();

        public Order()
        {            
            _targetExecuter = "undefined";
            Hash = 0;
        }

        public Order(IOrderExecuter executer)
        {            
            _targetExecuter = executer.UniqueID;
            Hash = 0;
        }

        public virtual void Serialize(IGraphSerializer orderNode)
        {   
            orderNode.SetAttribute("id", Id);
            orderNode.SetAttribute("executer", _targetExecuter);
            // Hash is left out when it is 0, and Deserialize defaults it to 0, so a zero hash
            // survives a round trip.
            if (Hash != 0)
                orderNode.SetAttribute("hash", Hash);
        }

        public virtual void Deserialize(IGraphSerializer orderNode)
        {   
            Id = orderNode.GetAttribute<int>("id", 0);
            _targetExecuter = orderNode.GetAttribute<string>("executer", "");
            Hash = orderNode.GetAttribute<int>("hash", 0);
        }
       
        public bool Execute(IRegistry registry)
        {
            // Stored before resolving, because Executer looks the id up in _context; when no
            // executer is found, the order returns false and is not executed.
            _context = registry;
            IOrderExecuter executer = Executer;
            if (executer == null)
                return false;
            return executer.ExecuteOrder(this);
        }

        public void QueueSuborder(Order o)
        {
            // The new order goes into the deepest running sub-order, so it runs as part of that
            // one, before the rest of this order's queue.
            if (_currentSubOrder != null)
                _currentSubOrder.QueueSuborder(o);
            else
            {
                if (o as UnitEffectOrder != null)
                    Logger.Log("queue suborder, Effect: " + (o as UnitEffectOrder).Effect, LogLevel.Log);
                o.ParentOrder = this;
                _subOrderQueue.Enqueue(o);
            }
        }

        public int TurnId { get; set; }

        public int Hash { get; set; }

        internal void Dispatch(ObjectRegistry _executionContext)
        {
            Logger.Log("Pending Order: " + this, LogLevel.Log);
            // An order whose own flag is set does not advance its sub-orders until Pending is set
            // back to false.
            if (_pending)
                return;

            while (true)
            {
                // Example: the queue holds A and B. A is dequeued and executed. If A is not
                // pending afterwards, it is cleared on the next pass and B starts in the same
                // call. If A is still pending after its own Dispatch, the loop breaks and B waits
                // for a later Dispatch.
                if (_currentSubOrder != null)
                {
                    if (_currentSubOrder.Pending)
                        _currentSubOrder.Dispatch(_executionContext);
                    if (!_currentSubOrder.Pending)
                        _currentSubOrder = null;
                }
                if (_currentSubOrder != null)
                    break;
                if (_subOrderQueue.Count == 0)
                    return;

                _currentSubOrder = _subOrderQueue.Dequeue();
                _currentSubOrder.Execute(_executionContext);
            }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})| pending {2} | {3} suborders", base.ToString(), Id, _pending, _subOrderQueue.Count);
        }

        public Order ParentOrder { get; private set; }
    }

    public class MoveOrder : Order
    {
        public MoveOrder()
        {
            
        }

        /// <summary>
        /// The given list is stored as is and replaces the empty default list.
        /// </summary>
        public MoveOrder(Unit executer, List<Hex> movePath) : base(executer)
        {
            MovePath = movePath;
        }
        public readonly List<Hex> MovePath = new List<Hex>();
        public override void Serialize(IGraphSerializer orderNode)
        {
            base.Serialize(orderNode);
            foreach (Hex hex in MovePath)
            {
                IGraphSerializer hexNode = orderNode.CreateChildNode("hex");
                hexNode.SetAttribute("x",hex.X);
                hexNode.SetAttribute("y",hex.Y);
            }
        }

        public override void Deserialize(IGraphSerializer orderNode)
        {
            // Cleared first, so deserializing into a reused order does not append to an old path.
            MovePath.Clear();
            base.Deserialize(orderNode);

            foreach (IGraphSerializer hexNode in orderNode.GetChildNodes("hex"))
            {
                int x = hexNode.GetAttribute<int>("x",0);
                int y = hexNode.GetAttribute<int>("y", 0);
                MovePath.Add(new Hex(x,y));
            }
        }
    }
}
