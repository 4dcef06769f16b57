/*
 * Event arguments that carry a single Hex in a public, writable field.
 */
using System;
using GalsaNia.BW.Game.Core;

namespace GalsaNia.BW.Game.Core
{
	public class HexEventArgs : EventArgs
	{
		public Hex Hex;

		public HexEventArgs(Hex hex)
		{
			this.Hex = hex;
		}
	}
}
