namespace GalsaNia.BW.Game.Core.Resources
{
    using LitJson;
    using System;

    /// <summary>
    /// Graph serializer backed by JSON data.
    /// </summary>
    public partial class JsonHelper : IGraphSerializer
    {
        JsonData _data;

        /// <summary>
        /// get string value for a given attr.
        /// </summary>
        /// <param name="attribute">Attribute name</param>
        /// <param name="defaultValue">used when attribute doesn't exist</param>
        /// <returns></returns>
        public string GetAttribute(string attribute, string defaultValue = "")
        {
            // Only a missing attribute returns defaultValue. A present attribute is always read.
            if (!HasAttribute(attribute))
                return defaultValue;

            // Attributes are read as JSON strings.
            return (string)_data[attribute];
            
        }

        /// <summary>
        /// Retrieves the value of an arbitrary attribute.
        /// </summary>
        /// <typeparam name="T"> Type to convert to </typeparam>
        /// <param name="attribute"> Attribute name </param>
        /// <param name="defaultValue"> Value returned if the attribute isn't an available node attribute. </param>
        /// <returns> Attribute value. </returns>
        public T GetAttribute<T>(string attribute, T defaultValue = default(T)) where T : IConvertible
        {
            if (HasAttribute(attribute))
            {
                // Enums are read from the string form. A number converts by value, for example "2"
                // gives the member with value 2. Any other text is parsed as a member name.
                if (typeof(T).IsEnum)
                {
                    // could be encoded as an int or name
                    string attVal = (string)_data[attribute];
                    int n;
                    var isNumeric = Int32.TryParse(attVal, out n);
                    if (isNumeric)
                        return (T)Enum.ToObject(typeof(T), n);
                    else
                        return (T)Enum.Parse(typeof(T), attVal);
                }
                else
                {
                    // Other types go through Convert.ChangeType on the string, for example "3"
                    // becomes int 3 and "True" becomes true. This uses the current culture.
                    return (T)System.Convert.ChangeType((string)_data[attribute], typeof(T));    
                }
                
            }
            else
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// sets an attribute to json
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="value"></param>
        public void SetAttribute(string attribute, string value)
        {
            // Adds the key or overwrites it.
            this._data[attribute] = value;
        }

        public void SetAttribute(string attribute, object value)
        {
            // Enums are stored as their integer value, as XmlHelper does.
            this._data[attribute] = value.GetType().IsEnum ? ((int)value).ToString() : value.ToString();
        }

    }
}
