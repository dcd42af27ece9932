/*
 * Converts a data object to and from XML text for the textable wire format: subclasses write and
 * read the child elements of a single element, and the static helpers add typed values as child
 * nodes and find them again by name. Whatever ToXml writes must be what FromXml expects, since
 * LoadText and ToString form one round trip.
 */
using System;
using System.Text;
using System.Xml;

namespace Zenlanix.Standard
{
    /// <summary>
    /// A textable object whose text is XML: ToXml writes its child elements under a "root"
    /// element and FromXml reads them back.
    /// </summary>
    public abstract class XmlDTO : TextableDTO
    {
        public abstract void ToXml(XmlNode parentnode);
        public abstract void FromXml(XmlNode parentnode);

        public override void LoadText(string txt)
        {
            XmlDocument doc = new XmlDocument();
            // LoadXml throws on malformed text, so a bad payload fails here before FromXml runs.
            doc.LoadXml(txt);
            FromXml(doc.DocumentElement);
        }

        public override void ToString(StringBuilder sb)
        {
            XmlDocument doc = Zenlanix.XmlHelper.CreateXmlDocument();
            ToXml(doc.DocumentElement);
            // Only the element's OuterXml is appended, so no XML declaration goes into sb.
            sb.Append(doc.DocumentElement.OuterXml);
        }

        public static XmlNode AppendChildNode(XmlNode parentnode, string name, string value)
        {
            return Zenlanix.XmlHelper.AppendChildNode(parentnode, name, value);
        }

        public static XmlNode AppendChild(XmlNode parentnode, string name, int value)
        {
            return AppendChildNode(parentnode, name, ToString(value));
        }

        public static XmlNode AppendChild(XmlNode parentnode, string name, bool value)
        {
            return AppendChildNode(parentnode, name, ToString(value));
        }

        public static XmlNode AppendChild(XmlNode parentnode, string name, DateTime value)
        {
            // The cast to DateTime? picks the nullable ToString overload.
            return AppendChildNode(parentnode, name, ToString((DateTime?)value));
        }

        public static XmlNode AppendChild(XmlNode parentnode, string name, byte[] value)
        {
            return Zenlanix.XmlHelper.AppendChildNode(parentnode, name, value);
        }

        /// <summary>
        /// The first child element of parentnode whose name matches, ignoring case; null if none.
        /// </summary>
        public static XmlNode FindChildNode(XmlNode parentnode, string name)
        {
            // Only direct children are searched; when names repeat, the first match wins.
            foreach (XmlNode node in parentnode.ChildNodes)
                if (string.Equals(node.Name, name, StringComparison.OrdinalIgnoreCase))
                    return node;
            return null;
        }
    }
}
