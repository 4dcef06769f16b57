/*
 * Holds named values for a trigger event and lets actions fetch them by name or by type.
 */
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation
{
	public class EventContext : IEventContext
	{
		private readonly IDictionary<string, object> _values;

		public EventContext(IDictionary<string, object> values)
		{
			_values = values;
		}

		/// <summary>
		/// Takes alternating names and values, such as ("unit", u, "field", f). Each name must be a
		/// string, and a repeated name throws from Dictionary.Add.
		/// </summary>
		public EventContext(params object[] namesAndValues)
		{
			_values = new Dictionary<string, object>();
			var enumerator = namesAndValues.GetEnumerator();
			while (enumerator.MoveNext())
			{
				var key = (string)enumerator.Current;
				enumerator.MoveNext();
				_values.Add(key, enumerator.Current);
			}
		}

		public T GetValue<T>()
		{
			// SingleOrDefault throws if more than one value has type T.
			return GetValues<T>().SingleOrDefault();
		}

		public IEnumerable<T> GetValues<T>()
		{
			return _values.Values.OfType<T>();
		}

		public T GetValue<T>( string name )
		{
			// A missing name gives default(T); a stored value of another type makes the cast
			// throw.
			if( !_values.ContainsKey( name ) ) return default(T);
			return (T)_values[ name ];
		}
    }
}
