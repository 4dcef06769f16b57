using System;
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Resources
{
    /// <summary>
    /// A node of a data tree (XML or JSON): a name, attributes, text and child nodes.
    /// </summary>
    public interface IGraphSerializer
    {
        string Name { get; }

        string Text { get; set; }

        bool HasAttribute(string attribute);

        string GetAttribute(string attribute, string defaultValue = "");

        /// <summary>
        /// Reads an attribute converted to T, or defaultValue when the attribute is absent.
        /// </summary>
        T GetAttribute<T>(string attribute, T defaultValue = default(T)) where T : IConvertible;

        void SetAttribute(string attribute, string value);

        /// <summary>
        /// Enums are stored as their integer value; all other values go through ToString().
        /// </summary>
        void SetAttribute(string attribute, object value);

        /// <summary>
        /// The first node the path selects, or null when there is none.
        /// </summary>
        IGraphSerializer GetChildNode(string xpath);

        IEnumerable<IGraphSerializer> GetChildNodes(string xpath);

        IGraphSerializer CreateChildNode(string nodeName);

        string GetAsString();
    }
}
