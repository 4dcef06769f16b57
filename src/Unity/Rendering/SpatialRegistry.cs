/*
 * Spatial hash that buckets items of type T into a grid of square regions, each holding a list of
 * items and one integer of bit flags. Callers map world coordinates to region ids with
 * GetRegionID, then add items through a Region view and query by rectangle and flags. Region
 * objects are built on each access and wrap the registry's own list, so edits through them change
 * the registry, while their Flags value is a snapshot taken at creation.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Pixelpracht.Geometry2D;

namespace GalsaNia.BW.Game.Unity.Rendering
{
	public class Region<T> : ICollection<T>
	{
		private int _regionSize;
		private int _stride;
		private int _flags;
		private int _id;
		private List<T> _data;

		/// <summary>
		/// stride is the grid width in regions; data is kept by reference, so the Region and the
		/// registry share one list.
		/// </summary>
		public Region (int id, int flags, int stride, int regionSize, List<T> data	)
		{
			_id = id;
			_flags = flags;
			_regionSize = regionSize;
			_stride = stride;
			_data = data;
		}

		public int ID {
			get { return _id; }
		}

		public int Flags {
			get { return _flags; }
		}

		/// <summary>
		/// Turns the id back into a grid cell and world bounds: with stride 4 and size 32, id 6 is
		/// cell (2,1), giving origin (64,32) with extents of size minus one, 31.
		/// </summary>
		public Rectangle2D Rect {
			get { 
				var x = ID % _stride;
				var y = ID / _stride;
				return new Rectangle2D(x * _regionSize, y * _regionSize, _regionSize - 1, _regionSize - 1); 
			}
		}

		#region ICollection implementation

		public void Add (T item)
		{
			_data.Add(item);
		}

		public void Clear ()
		{
			_data.Clear();
		}

		public bool Contains (T item)
		{
			return _data.Contains(item);
		}

		public void CopyTo (T[] array, int arrayIndex)
		{
			_data.CopyTo(array, arrayIndex);
		}

		public int Count {
			get {
				return _data.Count;
			}
		}

		bool ICollection<T>.IsReadOnly {
			get {
				return false;
			}
		}

		public bool Remove (T item)
		{
			return _data.Remove(item);
		}

		#endregion
		#region IEnumerable implementation

		public IEnumerator<T> GetEnumerator ()
		{
			return _data.GetEnumerator();
		}

		#endregion
		#region IEnumerable implementation

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
		{
			return _data.GetEnumerator();
		}

		#endregion


	}
	public class SpatialRegistry<T>
	{
		public SpatialRegistry (int width, int height, int regionSize)
		{
			_width = width;
			_height = height;
			_regionSize = regionSize;
			InitData();
		}

		void InitData ()
		{
			// Width and height count regions, not world units; ids run row by row, id = row *
			// width + column, from 0 to _maxRegionID.
			_numRegions = _width * _height;
			_maxRegionID = _numRegions - 1;

			_data = new List<T>[_numRegions];
			_flags = new int[_numRegions];
			for (int i = 0; i <= _maxRegionID; ++ i) {
				_data[i] = new List<T>();
				_flags[i] = 0; // only store one flag per region
			}
		}

		public int RegionSize {
			get { return _regionSize; }
		}

		public int Width {
			get { return _width; }
		}

		public int Height {
			get { return _height; }
		}

		public Region<T> this[int key] {
			get {
				return GetRegion(key);
			}
		}

		private Region<T> GetRegion(int id)
		{
			return new Region<T>(id, _flags[id], _width, _regionSize, _data[id]);
		}

		/// <summary>
		/// Integer division maps world coordinates to a cell: region size 32 and width 10 turn
		/// point (70,40) into cell (2,1) and id 12. Coordinates are not clamped here, so points
		/// outside the grid give ids outside the arrays.
		/// </summary>
		public int GetRegionID (int x, int y)
		{
			var rx = x / _regionSize;
			var ry = y / _regionSize;
			var r = ry * _width + rx;
		
			return r;
		}

		public IEnumerable<int> GetRegionIDs (int flags = 0)
		{
			for (var i = 0; i <= _maxRegionID; ++ i) {
				var fid = _flags[i];
				// Flag filter: 0 matches every region; otherwise a region matches only if it has
				// all requested bits, so filter 6 matches flags 7 but not 4.
				if (flags == 0 || ((fid & flags) == flags)) {
					yield return i;
				}
			}
		}

		public IEnumerable<int> GetRegionIDs (Rectangle2D where, int flags = 0)
		{
			// Edges become region coordinates, then are clamped into the grid with the far edge
			// never below the near one, so a rectangle fully outside still yields the nearest edge
			// regions.
			var rx = (int)(where.Left / _regionSize);
			var ry = (int)(where.Top / _regionSize);
			var rx2 = (int)(where.Right / _regionSize);
			var ry2 = (int)(where.Bottom / _regionSize);

			// sanitize 
			rx = Math.Max (0, Math.Min (rx, _width - 1));
			rx2 = Math.Max (rx, Math.Min (rx2, _width - 1));
			ry = Math.Max (0, Math.Min (ry, _height - 1));
			ry2 = Math.Max (ry, Math.Min (ry2, _height - 1));

			for (var y = ry; y <= ry2; ++ y) {
				for (var x = rx; x <= rx2; ++ x) {
					var id = y * _width + x;
					var fid = _flags[id];
					if (flags == 0 || ((fid & flags) == flags)) {
						yield return id;
					}
				}
			}
		}

		public IEnumerable<T> AllEntries {   // slow, don't use
			get {
				foreach (var regionList in _data) {
					foreach (var e in regionList) {
						yield return (T) e;
					}
				}
			}
		}

		/// <summary>
		/// Sums every region list on each call, one pass over all regions.
		/// </summary>
		public int Count {
			get {
				var sum = 0;
				foreach (var regionList in _data) {
					sum += regionList.Count;
				}
				return sum;
			}
		}

		/// <summary>
		/// Yields all items of every region the rectangle touches, so items in partly covered
		/// regions come back even if they lie outside it.
		/// </summary>
		public IEnumerable<T> GetEntries (Rectangle2D where, int flags = 0)
		{
			foreach (var regionID in GetRegionIDs(where, flags)) {
				if (_data != null && _data.Length > regionID) {
					var regionList = _data[regionID];

					foreach (T e in regionList) {
						yield return e;
					}
				} else {    // data has been cleared while iteration
					break;
				}
			}
		}

		/// <summary>
		/// Lists are emptied in place and the arrays kept, so existing Region views stay attached
		/// to the same lists.
		/// </summary>
		public void Clear ()
		{
			ClearData();
			ClearFlags();
		}

		public void ClearData ()
		{
			foreach (var regionList in _data) {
				regionList.Clear();
			}
		}

		public void ClearFlags ()
		{
			for (var i = 0; i <= _maxRegionID; ++ i) {
				_flags[i] = 0;
			}
		}

		public void AddFlags (Rectangle2D where, int flags)
		{
			// Unfiltered GetRegionIDs, so every clamped region under the rectangle gets the bits
			// ORed in.
			var regionIds = GetRegionIDs(where);
			foreach (var id in regionIds) {
				if (id <= _maxRegionID) {
					_flags[id] |= flags;
				}
			}
		}

		/// <summary>
		/// Single-region overloads index the array directly and throw IndexOutOfRangeException for
		/// ids outside 0 to _maxRegionID.
		/// </summary>
		public void AddFlags (int regionID, int flags)
		{
			_flags[regionID] |= flags;
		}

		public void RemoveFlags (int regionID, int flags)
		{
			_flags[regionID] &= ~flags;
		}

		public void RemoveFlags (Rectangle2D where, int flags)
		{
			var regionIds = GetRegionIDs(where);
			foreach (var id in regionIds) {
				_flags[id] &= ~flags;
			}
		}

		public void SetFlags (int regionID, int newFlags)
		{
			// SetFlags replaces all bits, whereas AddFlags and RemoveFlags change only the given
			// bits.
			_flags[regionID] = newFlags;
		}

		public void SetFlags (Rectangle2D where, int newFlags)
		{
			var regionIds = GetRegionIDs(where);
			foreach (var id in regionIds) {
				_flags[id] = newFlags;
			}
		}

		public int GetFlags (int regionID)
		{
			return _flags[regionID];
		}

		// id of the last region
		private int _maxRegionID;
		// number of regions
		private int _numRegions;
		// width and height in number of regions
		private int _width;
		private int _height;
		// region size in world size
		private int _regionSize;
		// stores the reference to data by regions in world
		private List<T>[] _data;
		// stores flags by region. only one usage flag per region is supported
		private int[] _flags;
	}
}
