/*
 * Stores named game variables of any type and raises OnValueChanged when an existing variable is
 * overwritten. The variables round-trip through a graph serializer as "variable" nodes carrying
 * name, type and value attributes. Deserialize clears the store and rebuilds it by parsing each
 * node's value text back into the recorded type.
 */
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Game
{
    public class VariableEventArgs : EventArgs
    {
        public string name;
        public object oldValue;
        public object value;

        public VariableEventArgs(string name, object oldValue, object value)
        {
            this.name = name;
            this.oldValue = oldValue;
            this.value = value;
        }
    }

    public class VariablesManager
    {
        private readonly IDictionary<string, object> _values;

        public VariablesManager()
        {
            _values = new Dictionary<string, object>();
        }

        public event EventHandler<VariableEventArgs> OnValueChanged;

        /// <summary>
        /// Casts the stored object straight to T. A missing name throws KeyNotFoundException, and a
        /// boxed value read as another type (an int read as long) throws InvalidCastException.
        /// </summary>
        public T GetValue<T>(string name)
        {
            return (T) _values[name];
        }

        /// <summary>
        /// value must be non-null because it is formatted for the log before anything else. A first
        /// assignment only adds the entry; OnValueChanged fires only on replacement, and then even
        /// if the new value equals the old.
        /// </summary>
        public void SetValue(string name, object value)
        {
            Logger.Log("Setting " + name + " to " + value.ToString(), LogLevel.Log);
            if (!_values.ContainsKey(name))
            {
                _values.Add(name, value);
            }
            else
            {
                object oldValue = _values[name];
                _values[name] = value;
                if (OnValueChanged != null)
                    OnValueChanged(this, new VariableEventArgs(name, oldValue, value));
            }
        }

        public IEnumerable<string> GetNames()
        {
            return _values.Keys;
        }

        internal void Serialize(IGraphSerializer variablesNode)
        {
            foreach (string key in _values.Keys)
            {
                IGraphSerializer variableNode = variablesNode.CreateChildNode("variable");
                variableNode.SetAttribute("name", key);
                object value = _values[key];
                variableNode.SetAttribute("type", value.GetType());
                variableNode.SetAttribute("value", value);
            }
        }


        /// <summary>
        /// Because Clear runs first, every loaded name is new to the store, so SetValue adds it
        /// without raising OnValueChanged. A null node leaves the store empty.
        /// </summary>
        internal void Deserialize(IGraphSerializer variablesNode)
        {
            Clear();
            if (variablesNode != null)
            {
                foreach (IGraphSerializer variableNode in variablesNode.GetChildNodes("variable"))
                {
                    LoadVariable(variableNode);
                }
            }
        }

        /// <summary>
        /// The type attribute is resolved with Type.GetType and the value text is converted to it.
        /// Enums go through Enum.Parse, which accepts a member name or a numeric string; everything
        /// else goes through Convert.ChangeType.
        /// </summary>
        private void LoadVariable(IGraphSerializer variableNode)
        {
            string name = variableNode.GetAttribute("name", "");
            string typeName = variableNode.GetAttribute("type", "");
            Type type = Type.GetType(typeName);
            string strValue = variableNode.GetAttribute("value", "");
            object value = null;

            if( type.IsEnum ) {
                int numValue;
                bool result = Int32.TryParse( strValue, out numValue );
                if ( result ) {
                    value = Enum.ToObject( type, numValue );
                }
                value = Enum.Parse( type, strValue );
            }
            else {
                value = Convert.ChangeType(strValue, type);
            }
            if (value != null)
            {
                SetValue(name, value);
            }
        }

        public void Clear()
        {
            _values.Clear();
        }
    }
}
