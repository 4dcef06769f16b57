/*
 * Keeps a list of listeners, and each listener records the feed it joined so StopListening can
 * remove it from that feed.
 */
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.BW.Game.Core.AI
{
	public class EventFeed
	{
		public class FeedListener
		{
			public GameEventFeed Feed;

			public void StopListening()
			{
				if (Feed != null)
				{
					Feed.Remove(this);
					Feed = null;
				}
			}
		}

		private List<FeedListener> _listeners = new List<FeedListener>();

		protected IEnumerable<T> FeedListeners<T>() where T : FeedListener
		{
			// ToArray returns a copy, so listeners added or removed while a caller iterates don't
			// change that iteration.
			return _listeners.OfType<T>().ToArray();
		}

		public void Add(FeedListener listener)
		{
			// Detaches the listener from its previous feed first, so a listener is listed once.
			listener.StopListening();
			listener.Feed = this as GameEventFeed;
			_listeners.Add(listener);
		}

		public void Remove(FeedListener feedListener)
		{
			_listeners.Remove(feedListener);
		}

		public void Clear()
		{
			_listeners.ForEach(l => l.StopListening());
			_listeners.Clear();
		}
	}
}
