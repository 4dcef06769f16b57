using System;

namespace GalsaNia.BW.Game.Core.EventArguments
{
	/// <summary>
	/// Item Changed Event Arguments class
	/// </summary>
	/// <typeparam name="T">Type of the object</typeparam>
	public class ItemChangedEventArgs<T> : EventArgs
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="oldValue">Old value of item</param>
		/// <param name="newValue">New value of item</param>
		public ItemChangedEventArgs(T oldValue, T newValue)
		{
			// Plain container for an old and new value; both are fixed when the object is built.
			_oldValue = oldValue;
			_newValue = newValue;
		}

		private readonly T _oldValue;

		/// <summary>
		/// Old value of item
		/// </summary>
		public T OldValue
		{
			get { return _oldValue; }
		}

		private readonly T _newValue;

		/// <summary>
		/// New value of item
		/// </summary>
		public T NewValue
		{
			get { return _newValue; }
		}
	}
}
