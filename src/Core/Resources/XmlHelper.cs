/*
 * Implements the serializer graph on top of System.Xml: each instance wraps one element and its
 * owning document, and navigation methods return new wrappers around matching elements. Typed
 * attribute reads convert text through Convert.ChangeType or enum parsing, and typed writes store
 * enums as integers. Child nodes are created through the owning document and appended in call
 * order, so the order of writes is the order in the output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace GalsaNia.BW.Game.Core.Resources
{
    /// <summary>
    /// A wrapper class around System.Xml.XmlElement managing any IO operation
    /// </summary>
    public class XmlHelper : IGraphSerializer
    {
        public XmlHelper(XmlElement xml)
        {
            this.xml = xml;
            // The owner document is needed to create new elements and to write the whole tree in
            // GetAsString.
            this.doc = xml.OwnerDocument;
        }

        public string Name
        {
            get
            {
                // LocalName drops any namespace prefix.
                return xml.LocalName;
            }
        }

        public string Text
        {
            get
            {
                return xml.InnerText;
            }
            set
            {
                // Setting replaces all content of the element, child elements included.
                xml.InnerText = value;
            }
        }

        public IEnumerable<KeyValuePair<string, string>> GetAttributes()
        {
            foreach (XmlAttribute attribute in xml.Attributes)
            {
                // Name includes any namespace prefix.
                yield return new KeyValuePair<string, string>(attribute.Name, attribute.Value);
            }
        }

        public bool HasAttribute(string attribute)
        {
            return xml.HasAttribute(attribute);
        }

        public string GetAttribute(string attribute, string defaultValue = "")
        {
            if (xml.HasAttribute(attribute))
            {
                return xml.Attributes[attribute].Value;
            }
            else
            {
                return defaultValue;
            }
        }

        public T GetAttribute<T>(string attribute, T defaultValue = default(T))
            where T : IConvertible
        {
            if (xml.HasAttribute(attribute))
            {
                // Enums accept either their integer value or a member name, so "2" and the name of
                // the member with value 2 read the same; an unknown name makes Enum.Parse throw.
                if (typeof(T).IsEnum)
                {
                    string value = xml.Attributes[attribute].Value;
                    int index;
                    if(int.TryParse(value, out index))
                    {
                        return (T)Enum.ToObject(typeof(T), index);
                    }
                    else
                    {
                        return (T)Enum.Parse(typeof(T), value);
                    }
                }

                // Other types convert from the text, e.g. "5" read as int gives 5; text that
                // cannot convert throws instead of returning the default.
                return (T)Convert.ChangeType(xml.Attributes[attribute].Value, typeof(T));
            }
            else
            {
                // The default is used only when the attribute is absent, not when it is empty.
                return defaultValue;
            }
        }

        public void SetAttribute(string attribute, string value)
        {
            xml.SetAttribute(attribute, value);
        }

        public void SetAttribute(string attribute, object value)
        {
            // The value must not be null, and the unboxing cast needs an enum whose underlying
            // type is int.
            if (value.GetType().IsEnum)
            {
                // write integer instead of string to prevent issues surrounding globalization
                xml.SetAttribute(attribute, ((int)value).ToString());
            }
            else
            {
                xml.SetAttribute(attribute, value.ToString());
            }
        }

        public IGraphSerializer FindChildNode(string name, string attribute, string value)
        {
            // The leading // searches the whole owning document, not just this element's
            // descendants, and returns the first match in document order.
            XmlElement result = xml.SelectSingleNode(string.Format("//{0}[@{1}={2}]", name, attribute, XPathLiteral(value))) as XmlElement;
            if (result != null)
            {
                return new XmlHelper(result);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Quotes a value for XPath: single quotes if it has no apostrophe, else double quotes if
        /// it has no double quote, else it splits at each apostrophe, so a'b"c becomes concat('a',
        /// "'", 'b"c'). Null becomes ''.
        /// </summary>
        private static string XPathLiteral(string value)
        {
            value = value ?? string.Empty;
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }

        public IGraphSerializer GetChildNode(string xpath)
        {
            // The path is relative to this element; a match that is not an element, such as an
            // attribute, yields null.
            XmlElement result = xml.SelectSingleNode(xpath) as XmlElement;
            if (result != null)
            {
                return new XmlHelper(result);
            }
            else
            {
                return null;
            }
        }

        public IGraphSerializer GetChildNode(string xpath, int index)
        {
            // The node list indexer returns null for an index past the end, which then yields null
            // here.
            XmlElement result = xml.SelectNodes(xpath)[index] as XmlElement;
            if (result != null)
            {
                return new XmlHelper(result);
            }
            else
            {
                return null;
            }
        }

        public IEnumerable<IGraphSerializer> GetChildNodes(string xpath)
        {
            // The foreach cast requires the selection to contain only elements.
            foreach (XmlElement childNode in xml.SelectNodes(xpath))
            {
                yield return new XmlHelper(childNode);
            }
        }

        public IEnumerable<IGraphSerializer> GetChildNodes()
        {
            // This walks all child nodes, so text or comment children would fail the cast to
            // XmlElement.
            foreach (XmlElement childNode in xml.ChildNodes)
            {
                yield return new XmlHelper(childNode);
            }
        }

        public IGraphSerializer GetParent()
        {
            // The root element's parent is the document, not an element, so it gives null.
            XmlElement parent = xml.ParentNode as XmlElement;
            if (parent != null)
            {
                return new XmlHelper(parent);
            }
            else
            {
                return null;
            }
        }

        public IGraphSerializer CreateChildNode(string nodeName)
        {
            XmlElement node = doc.CreateElement(nodeName);
            // New nodes go after existing children, so sibling order follows call order.
            xml.AppendChild(node);
            return new XmlHelper(node);
        }

        public string GetAsString()
        {
            StringWriter sw = new StringWriter();
            XmlTextWriter xw = new XmlTextWriter(sw);
            xw.Formatting = Formatting.Indented;
            // Writes the whole owning document, not only this element.
            doc.WriteTo(xw);

            return sw.ToString();
        }

        public void RemoveChildNode(IGraphSerializer serializer)
        {
            if (!(serializer is XmlHelper))
            {
                return;
            }

            XmlHelper xmlHelper = (XmlHelper)serializer;
            // Compares the wrapped element by reference, so any wrapper over a direct child works;
            // non-XmlHelper arguments and non-children are ignored.
            if (!xml.ChildNodes.Cast<XmlNode>().Contains(xmlHelper.xml))
            {
                return;
            }

            xml.RemoveChild(xmlHelper.xml);
        }

        /// <summary>
        /// OuterXml includes this element's own tags; InnerXml below returns only its content.
        /// </summary>
        public string OuterXml()
        {
            return xml.OuterXml;
        }

        public string InnerXml()
        {
            return xml.InnerXml;
        }

        private XmlElement xml;
        private XmlDocument doc;
    }
}
