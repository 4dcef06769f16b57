using System;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.MapObjects
{
	/// <summary>
	/// Carries the map object an event refers to.
	/// </summary>
	public class MapObjectEventArgs : EventArgs
	{
		public MapObject MapObject;

		public MapObjectEventArgs(MapObject mapObject)
		{
			MapObject = mapObject;
		}
	}
}
