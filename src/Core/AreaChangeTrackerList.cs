/*
 * Holds a list of area-change trackers and re-raises each tracker's OnAreaChanged through its own
 * event, keeping the original sender, so a listener can subscribe once for the whole list. Every
 * path that adds or places an item subscribes to it, and every path that removes or replaces one
 * unsubscribes. This keeps the forwarded events in step with the list contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pixelpracht.Geometry2D;

namespace GalsaNia.BW.Game.Core
{
	public class AreaChangeEventArgs : EventArgs
	{
		public Rectangle2D DirtyRect;

		public AreaChangeEventArgs(Rectangle2D dirtyRect)
		{
			DirtyRect = dirtyRect;
		}
	}

	public class AreaChangeTrackerList : IList<AreaChangeTracker>, IAreaChangeTracker
	{
		private IList<AreaChangeTracker> _trackers = new List<AreaChangeTracker>();

		private void RegisterItem(AreaChangeTracker item)
		{
			item.OnAreaChanged += OnItemAreaChanged;
		}

		private void UnregisterItem(AreaChangeTracker item)
		{
			item.OnAreaChanged -= OnItemAreaChanged;
		}

		private void OnItemAreaChanged(object sender, AreaChangeEventArgs e)
		{
			if (OnAreaChanged != null)
			{
				OnAreaChanged(sender, e);
			}
		}

		public event EventHandler<AreaChangeEventArgs> OnAreaChanged;

		public IEnumerator<AreaChangeTracker> GetEnumerator()
		{
			return _trackers.GetEnumerator();
		}

		public void Add(AreaChangeTracker item)
		{
			// Adding the same tracker twice subscribes it twice, so each of its changes is then
			// forwarded twice until it is removed once more.
			RegisterItem(item);
			_trackers.Add(item);
		}

		public void Clear()
		{
			foreach (var tracker in _trackers)
			{
				// Each tracker is detached before the list is emptied, so cleared trackers no
				// longer reach OnAreaChanged listeners.
				UnregisterItem(tracker);
			}
			_trackers.Clear();
		}

		public bool Contains(AreaChangeTracker item)
		{
			return _trackers.Contains(item);
		}

		public void CopyTo(AreaChangeTracker[] array, int arrayIndex)
		{
			_trackers.CopyTo(array, arrayIndex);
		}

		public bool Remove(AreaChangeTracker item)
		{
			// Unsubscribes even when the item is not in the list; removing a handler that was
			// never attached does nothing, and Remove then returns false.
			UnregisterItem(item);
			return _trackers.Remove(item);
		}

		public int Count
		{
			get { return _trackers.Count; }
		}

		public bool IsReadOnly
		{
			get { return _trackers.IsReadOnly; }
		}

		public int IndexOf(AreaChangeTracker item)
		{
			return _trackers.IndexOf(item);
		}

		public void Insert(int index, AreaChangeTracker item)
		{
			RegisterItem(item);
			_trackers.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			// The item is fetched before RemoveAt, because after removal the same index would
			// point at the next item.
			UnregisterItem(_trackers[index]);
			_trackers.RemoveAt(index);
		}

		public AreaChangeTracker this[int index]
		{
			get { return _trackers[index]; }
			// The indexer setter moves the subscription from the replaced item to the new one.
			set
			{
				UnregisterItem(_trackers[index]);
				RegisterItem(value);
				_trackers[index] = value;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
