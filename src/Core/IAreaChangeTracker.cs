using System;

namespace GalsaNia.BW.Game.Core
{
	/// <summary>
	/// Reports the area of a map layer that changed.
	/// </summary>
	public interface IAreaChangeTracker
	{
		event EventHandler<AreaChangeEventArgs> OnAreaChanged;
	}
}
