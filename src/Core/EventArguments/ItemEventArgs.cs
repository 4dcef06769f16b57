/*
 * Generic event argument that carries one value of type T, fixed at construction and exposed
 * read-only.
 */
using System;

namespace GalsaNia.BW.Game.Core.EventArguments
{
	public class ItemEventArgs<T> : EventArgs
    {
		public ItemEventArgs(T value)
		{
			this._value = value;
		}

		public T Value
		{
			get
			{
				return this._value;
			}
		}

		private readonly T _value;
	}
}
