/*
 * Provides named, categorized settings whose Value setter raises a Changed event only when the
 * value really differs. Three subclasses expose each setting as text for a UI through Values,
 * which lists the choices, and Selection, which converts a string to the typed value and back. The
 * string-list variant never stores an unknown string: it falls back to the first entry, or to ""
 * when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.BW.Game.Core.Game {
    public abstract class BaseSetting<T> {
        string _name;
        string _category;
        protected T _value;

        public BaseSetting(string name, string category) {
            _name = name;
            _category = category;
        }

        public string Name { get { return _name; } }

        public string Category { get { return _category; } }

        public T Value {
            get {
                return _value;
            }
            set {
                // Only raise event if value is actually different
                if (_value == null || !_value.Equals(value)) {
                    T old = _value;
                    _value = value;
                    NotifyChanged(old, _value);
                }
            }
        }

        private void NotifyChanged(T oldValue, T newValue) {
            // The event is raised with this setting as sender and carries its Name with the old
            // and new values.
            if (Changed != null) Changed(this, new ValueChangedEventArgs<T>(Name, oldValue, newValue));
        }

        public event EventHandler<ValueChangedEventArgs<T>> Changed;
    }


    /// <summary>
    /// An enum that is available as a setting for the game. This could be a type of audio or
    /// some kind of map debug display flag
    /// </summary>
    public class EnumSetting<T> : BaseSetting<T>, ISetting {
        public EnumSetting(string name, string category)
            : base(name, category) {
            // The check happens at construction, so EnumSetting<int> throws at once; Value starts
            // as default(T), which is the enum member with value 0.
            if (!typeof(T).IsEnum) throw new NotSupportedException("T must be an enumerated type");
        }

        public IEnumerable<string> Values {
            get {
                foreach (T value in Enum.GetValues(typeof(T))) yield return value.ToString();
            }
        }

        public string Selection {
            get {
                return Value.ToString();
            }
            set {
                // Enum.Parse throws on a name that is not a member of T, and it matches
                // case-sensitively.
                Value = (T)Enum.Parse(typeof(T), value);
            }
        }
    }

    public class BooleanSetting : BaseSetting<bool>, ISetting {
        public BooleanSetting(string name, string category)
            : base(name, category) {
        }

        public IEnumerable<string> Values {
            get {
                yield return "True";
                yield return "False";
            }
        }

        public string Selection {
            get {
                return Value.ToString();
            }
            set {
                // bool.Parse accepts "True" or "False" in any letter case and throws on any other
                // text.
                Value = bool.Parse(value);
            }
        }
    }

    public class ListSetting : BaseSetting<string>, ISetting {
        public IList<string> _values;

        /// <summary>
        /// Creates a new listsetting.
        /// </summary>
        public ListSetting(string name, string category, IList<string> values)
            : base(name, category) {
            _values = values;
            // With an empty list no initial value is set, so Value stays null until Selection is
            // assigned.
            if (_values.Count > 0) _value = _values.First();
        }

        public IEnumerable<string> Values {
            get {
                return _values;
            }
        }

        public string Selection {
            get {
                return Value;
            }
            set {
                // For example, with values ["Low","High"], setting "Medium" stores "Low"; with an
                // empty list any string stores "".
                if (_values.Contains(value)) { Value = value; return; }
                if (_values.Count > 0) {
                    Value = _values[0];
                    return;
                }
                Value = "";
            }
        }
    }
}
