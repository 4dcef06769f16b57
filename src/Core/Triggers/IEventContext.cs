using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Triggers
{
	/// <summary>
	/// The named values an event hands to its conditions and actions (unit, field, source, team,
	/// mapobject).
	/// </summary>
	public interface IEventContext
	{
		/// <summary>
		/// The one value of type T, or default when there is none.
		/// </summary>
		T GetValue<T>();

		IEnumerable<T> GetValues<T>();

		/// <summary>
		/// The value under the name, or default when there is none.
		/// </summary>
		T GetValue<T>(string name);
	}
}
