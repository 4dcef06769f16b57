/*
 * Wraps a LitJson value as a tree node so that loaders can read and write JSON through
 * IGraphSerializer. Each helper refers to the JsonData it was given, so attributes set on a helper
 * from GetChildNodes or CreateChildNode land in the parent's tree and appear in GetAsString. Child
 * lookups walk a slash path one step at a time over array-valued members.
 */
namespace GalsaNia.BW.Game.Core.Resources
{
    using System.Collections.Generic;
    using System.Linq;
    using LitJson;

    /// <summary>
    /// The node side of the JSON serializer: a node is a JSON object whose string members are its
    /// attributes, whose text sits under "#text", and whose children are arrays under their
    /// element name.
    /// </summary>
    public partial class JsonHelper
    {
        private const string TextKey = "#text";

        private readonly string _name;

        /// <summary>
        /// The given value itself is switched to an object, which also changes it inside any tree
        /// that holds it.
        /// </summary>
        public JsonHelper(JsonData data, string name = "")
        {
            _data = data;
            _name = name;
            if (!_data.IsObject)
                _data.SetJsonType(JsonType.Object);
        }

        public string Name
        {
            get { return _name; }
        }

        public string Text
        {
            get { return GetAttribute(TextKey); }
            set { SetAttribute(TextKey, value); }
        }

        public bool HasAttribute(string attribute)
        {
            // A key holding an array is a child list, not an attribute, so only string members
            // count.
            return _data.ContainsKey(attribute) && _data[attribute].IsString;
        }

        /// <summary>
        /// Paths are element names separated by '/'; "*" stands for any name.
        /// </summary>
        public IGraphSerializer GetChildNode(string xpath)
        {
            return GetChildNodes(xpath).FirstOrDefault();
        }

        public IEnumerable<IGraphSerializer> GetChildNodes(string xpath)
        {
            IEnumerable<JsonHelper> current = new[] { this };
            foreach (string step in xpath.Split('/'))
            {
                // Each step replaces the node set with every matching child of every node in it,
                // so a missing step leaves nothing. For example, "hexes/hex" first takes each
                // object in the "hexes" array, then each object in their "hex" arrays.
                current = current.SelectMany(node => node.Children(step)).ToList();
            }
            return current.Cast<IGraphSerializer>();
        }

        private IEnumerable<JsonHelper> Children(string name)
        {
            foreach (string key in _data.Keys.ToList())
            {
                JsonData value = _data[key];
                if ((name == "*" || name == key) && value.IsArray)
                {
                    for (int i = 0; i < value.Count; i++)
                        yield return new JsonHelper(value[i], key);
                }
            }
        }

        public IGraphSerializer CreateChildNode(string nodeName)
        {
            // A member of that name that isn't an array is overwritten here, and its value is
            // lost.
            if (!_data.ContainsKey(nodeName) || !_data[nodeName].IsArray)
            {
                var list = new JsonData();
                list.SetJsonType(JsonType.Array);
                _data[nodeName] = list;
            }
            var child = new JsonData();
            child.SetJsonType(JsonType.Object);
            _data[nodeName].Add(child);
            return new JsonHelper(child, nodeName);
        }

        public string GetAsString()
        {
            return _data.ToJson();
        }
    }
}
