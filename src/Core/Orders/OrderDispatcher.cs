/*
 * Runs queued orders one at a time, letting an order that stays pending keep running across calls.
 * Queue gives each order a consecutive id; Dispatch, called with the elapsed time, dequeues and
 * executes orders until one stays pending, then waits PENDING_ORDER_MARGIN, in the same units as
 * deltaTime, before dispatching it again. QueueSuborder adds orders to the current order, and
 * Reset drops all work and sets the next id.
 */
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Orders
{
    public class OrderEventArgs : EventArgs
    {
        public OrderEventArgs()
        {
        }

        public OrderEventArgs(Order order, bool success)
        {
            Order = order;
            Success = success;
        }

        public Order Order { get; set; }
        public bool Success { get; set; }
    }

    public class OrderDispatcher
    {
        /// <summary>
        /// After an order stays pending, Dispatch skips calls until this much time has been
        /// subtracted; at 0.016 per call the 38th call goes through.
        /// </summary>
        public const float PENDING_ORDER_MARGIN = 0.6f;
        public event EventHandler<OrderEventArgs> OnOrderDispatched;
        public event EventHandler<OrderEventArgs> OnOrderDequeued;
        readonly Queue<Order> _orderQueue = new Queue<Order>();
        int _nextOrderId;
        ObjectRegistry _executionContext;
        Order _currentOrder;
        private float _delayCountDown;

        public OrderDispatcher(ObjectRegistry executionContext)
        {
            _executionContext = executionContext;
        }

        public int NextOrderId
        {
            get { return _nextOrderId; }
            set { _nextOrderId = value; }
        }

        public void Dispatch(float deltaTime)
        {
            // The countdown is set only when an order stays pending, so otherwise it drifts below
            // zero and this check passes on every call.
            _delayCountDown -= deltaTime;
            if (_delayCountDown > 0)
            {
                return;
            }
            // Loops so orders that finish at once all run in one call; leaves when the queue is
            // empty or an order stays pending.
            while (true)
            {
                if (_currentOrder != null)
                {
                    // A freshly executed order reaches this on the next pass, so it is dispatched
                    // in the same call it was executed in.
                    if (_currentOrder.Pending)
                    {
                        _currentOrder.Dispatch(_executionContext);
                    }
                    if (!_currentOrder.Pending)
                    {
                        _currentOrder = null;
                    }
                }
                if (_currentOrder != null)
                {
                    Logger.Log("Pending Order Margin applied!", LogLevel.Log);
                    _delayCountDown = PENDING_ORDER_MARGIN;
                    return;
                }
                if (_orderQueue.Count == 0)
                    return;
                _currentOrder = _orderQueue.Dequeue();
                // The dequeue event always reports success true; the dispatch event reports what
                // Execute returned.
                if (OnOrderDequeued != null)
                    OnOrderDequeued(this, new OrderEventArgs(_currentOrder, true));
                var success = _currentOrder.Execute(_executionContext);

                if (OnOrderDispatched != null)
                    OnOrderDispatched(this, new OrderEventArgs(_currentOrder, success));
            }
        }

        /// <summary>
        /// Valid only while an order is current; the suborder is given to that order, not put in
        /// the queue.
        /// </summary>
        public void QueueSuborder(Order o)
        {
            if (_currentOrder == null)
                throw new Exception("Cannot queue suborders if no order is pending");
            _currentOrder.QueueSuborder(o);
        }

        public void Queue(Order o)
        {
            // An id of 0 or less is accepted as unassigned; a positive id must match the next id.
            // With next id 5, an order with id 5 or 0 gets 5 and next becomes 6; id 7 throws.
            if (o.Id > 0 && o.Id != _nextOrderId)
            {
                throw new Exception("Order with ID '" + o.Id + " received where ID '" + _nextOrderId + "' was expected!");
            }
            o.Id = _nextOrderId++;
            _orderQueue.Enqueue(o);
        }
        /// <summary>
        /// Drops the current order without dispatching it again.
        /// </summary>
        public void Reset(int nextOrderId)
        {
            Logger.Log("Resetting order dispatcher to " + nextOrderId, LogLevel.Log);
            _nextOrderId = nextOrderId;
            _currentOrder = null;
            _orderQueue.Clear();
        }

        /// <summary>
        /// An order that is still current but no longer pending counts as finished.
        /// </summary>
        public bool IsEmpty
        {
            get { return _orderQueue.Count == 0 && (_currentOrder == null || !_currentOrder.Pending); }
        }
    }
}
