using System;

namespace GalsaNia.BW.Game.Core.EventArguments
{
	/// <summary>
	/// EventArgs mit einem Item und dessen Index
	/// </summary>
	public class IndexedItemEventArgs<T>: ItemEventArgs<T>
	{
		/// <summary>
		/// The index is fixed at construction and carried alongside the item.
		/// </summary>
		private readonly int _index;
		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="value">Item das im Event weitergegeben wird</param>
		public IndexedItemEventArgs(int index, T value):base(value)
		{
			_index = index;
		}

		public int Index
		{
			get
			{
				return _index;
			}
		}
	}
}
