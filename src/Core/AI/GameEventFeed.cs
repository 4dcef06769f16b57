/*
 * Relays game events to registered feed listeners of matching kinds. The constructor subscribes to
 * the unit collection's team change, removal and level-up events and to the order dispatcher. Each
 * handler passes the unit or order to every listener of the matching nested type that
 * FeedListeners returns. While Enabled is false, handlers return without notifying anyone, so
 * events in that time are dropped, not queued.
 */
using System;
using System.Linq;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;

namespace GalsaNia.BW.Game.Core.AI
{
    public class GameEventFeed : EventFeed
    {
        /// <summary>
        /// Public field that can be toggled at any time to pause or resume relaying.
        /// </summary>
        public Boolean Enabled;

        /// <param name="enabled">Whether the event processing is enabled or paused</param>
        public GameEventFeed(GameInstance context, Boolean enabled)
        {
            Enabled = enabled;
            context.Units.OnUnitChangedTeam += new EventHandler<UnitChangedEventArgs>(Units_OnUnitChangedTeam);
            context.Units.OnUnitRemoved += new EventHandler<UnitEventArgs>(Units_OnUnitRemoved);
            context.Units.OnUnitLevelUp += new EventHandler<UnitEventArgs>(Units_OnUnitLevelUp);
            context.OrderDispatcher.OnOrderDispatched += new EventHandler<OrderEventArgs>(OrderDispatcher_OnOrderDispatched);
        }

        private void Units_OnUnitLevelUp(object sender, UnitEventArgs e)
        {
            if (!Enabled) return;

            foreach (UnitLevelUpFeedListener listener in FeedListeners<UnitLevelUpFeedListener>())
            {
                listener.UnitLevelUp(e.Unit);
            }
        }


        private void OrderDispatcher_OnOrderDispatched(object sender, OrderEventArgs e)
        {
            if (!Enabled) return;

            foreach (OrderDispatchedFeedListener listener in FeedListeners<OrderDispatchedFeedListener>())
            {
                // The dispatcher's success flag is forwarded, so listeners also see orders that
                // did not succeed.
                listener.OrderDispatched(e.Order, e.Success);
            }
        }

        private void Units_OnUnitRemoved(object sender, UnitEventArgs e)
        {
            if (!Enabled) return;

            foreach (UnitLostFeedListener listener in FeedListeners<UnitLostFeedListener>())
            {
                listener.UnitLost(e.Unit);
            }
        }

        private void Units_OnUnitChangedTeam(object sender, UnitChangedEventArgs e)
        {
            if (!Enabled) return;

            // A team change is reported as the unit being lost and then received, with the same
            // unit passed to both kinds of listener.
            foreach (UnitLostFeedListener listener in FeedListeners<UnitLostFeedListener>())
            {
                listener.UnitLost(e.Unit);
            }

            foreach (UnitReceivedFeedListener listener in FeedListeners<UnitReceivedFeedListener>())
            {
                listener.UnitReceived(e.Unit);
            }
        }


        /// <summary>
        /// Listener kinds: subclass one of these to receive the matching event; lost also covers
        /// units that changed team.
        /// </summary>
        public abstract class UnitLostFeedListener : FeedListener
        {
            public abstract void UnitLost(Unit unit);
        }

        public abstract class UnitReceivedFeedListener : FeedListener
        {
            public abstract void UnitReceived(Unit unit);
        }

        public abstract class UnitLevelUpFeedListener : FeedListener
        {
            public abstract void UnitLevelUp(Unit unit);
        }

        public abstract class OrderDispatchedFeedListener : FeedListener
        {
            public abstract void OrderDispatched(Order order, Boolean success);
        }
    }
}
