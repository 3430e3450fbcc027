/*
 * Appends attributes and child elements to an XmlNode, creating each through the node's
 * OwnerDocument; attribute values are written in the invariant culture.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Helpers
{
    internal static class XmlAttributeHelper
    {
        public static void AddAttribute(XmlNode node, string name, object value)
        {
            XmlAttribute attribute = node.OwnerDocument.CreateAttribute(name);
            // Invariant culture keeps numbers culture-neutral: 1.5 is written "1.5", never "1,5".
            attribute.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            node.Attributes.Append(attribute);
        }

        /// <summary>
        /// Adds a child element and returns it.
        /// </summary>
        public static XmlNode AddElement(XmlNode parent, string name)
        {
            return parent.AppendChild(parent.OwnerDocument.CreateElement(name));
        }
    }
}
