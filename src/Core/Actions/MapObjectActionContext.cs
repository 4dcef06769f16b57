/*
 * Hands a unit and a map object to trigger code, looked up either by requested type or by name.
 * The Unit check runs before the MapObject check, so a type that both can be assigned to, such as
 * object, yields the unit.
 */
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.MapObjects;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Actions
{
	public class MapObjectActionContext : Triggers.IEventContext
	{
		private readonly Unit _unit;
		private readonly MapObject _mapObject;

		public MapObjectActionContext(MapObject mapObject, Unit unit)
		{
			_mapObject = mapObject;
			_unit = unit;
		}

		public T GetValue<T>()
		{
			if (typeof(T).IsAssignableFrom(typeof(Unit)))
				return (T)(object)_unit;
			if (typeof(T).IsAssignableFrom(typeof(MapObject)))
				return (T)(object)_mapObject;
			return default(T);
		}

		public IEnumerable<T> GetValues<T>()
		{
			if (typeof(T).IsAssignableFrom(typeof(Unit)))
				return new T[] { (T)(object)_unit };
			if (typeof(T).IsAssignableFrom(typeof(MapObject)))
				return new T[] { (T)(object)_mapObject };
			return new T[] {};
		}

		/// <summary>
		/// Only the exact, case-sensitive names "unit" and "mapobject" match. Any other name, or a
		/// type that does not fit, gives default(T).
		/// </summary>
		public T GetValue<T>(string name)
		{
			if (name == "unit" && typeof(T).IsAssignableFrom(typeof(Unit)))
				return (T)(object)_unit;
			if (name == "mapobject" && typeof(T).IsAssignableFrom(typeof(MapObject)))
				return (T)(object)_mapObject;
			return default(T);
		}
	}
}
