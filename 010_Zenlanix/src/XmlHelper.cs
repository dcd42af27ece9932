/*
 * Builds and reads flat XML documents: CreateXmlDocument makes a declaration and an empty root,
 * the AppendChildNode overloads add one element per value, and the GetSubNode extensions read them
 * back from a parent node, with missing children read as empty, false or 0 instead of failing.
 */
using System;
using System.Xml;

namespace Zenlanix
{
    /// <summary>
    /// Builds and reads the simple XML documents the libraries exchange: a "root" element whose
    /// child nodes each hold one value as inner text (byte arrays as base64).
    /// </summary>
    public static class XmlHelper
    {
        public static XmlDocument CreateXmlDocument()
        {
            XmlDocument doc = new XmlDocument();
            // The declaration is appended before the root because XmlDocument accepts it only as
            // its first node.
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            doc.AppendChild(doc.CreateElement("root"));
            return doc;
        }

        public static XmlNode AppendChildNode(XmlNode parent, string name, string value)
        {
            // An XmlDocument has no OwnerDocument, so the cast lets the document itself serve as
            // parent.
            XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;
            XmlNode node = doc.CreateElement(name);
            node.InnerText = value ?? string.Empty;
            parent.AppendChild(node);
            return node;
        }

        public static XmlNode AppendChildNode(XmlNode parent, string name, bool value)
        {
            // bool.ToString gives "True" or "False", which GetSubNodeBoolean parses back.
            return AppendChildNode(parent, name, value.ToString());
        }

        public static XmlNode AppendChildNode(XmlNode parent, string name, byte[] value)
        {
            // A null array is written as an empty element and so reads back as an empty array, not
            // null.
            return AppendChildNode(parent, name, value == null ? string.Empty : Convert.ToBase64String(value));
        }

        public static string GetSubNodeInnerText(this XmlNode node, string name)
        {
            XmlNode sub = node.SelectSingleNode(name);
            return sub == null ? string.Empty : sub.InnerText;
        }

        public static bool GetSubNodeBoolean(this XmlNode node, string name)
        {
            bool value;
            return bool.TryParse(GetSubNodeInnerText(node, name), out value) && value;
        }

        public static int GetSubNodeInteger(this XmlNode node, string name)
        {
            int value;
            // Missing, non-numeric or out-of-range text gives 0; for example "12x" and
            // "2147483648" both read as 0.
            return int.TryParse(GetSubNodeInnerText(node, name), out value) ? value : 0;
        }

        public static byte[] GetSubNodeBuffer(this XmlNode node, string name)
        {
            // Text that is not valid base64 throws FormatException here, unlike the other readers,
            // which fall back to a default.
            return Convert.FromBase64String(GetSubNodeInnerText(node, name));
        }
    }
}
