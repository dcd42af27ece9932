/*
 * Converts a list of server/token pairs to and from an XML connector document. ToXml writes a
 * Connectors element under the document root, with one Connector element per pair holding Server
 * and Token children. FromXML reads that shape back, matching element names case-insensitively and
 * looking only at the root's first child.
 */
using System.Collections.Generic;
using System.Xml;
using Zenlanix.ServiceModel;

namespace WeltaVex.Contractor
{
    public class ConnectorHelper
    {
        public static StringKeyValue[] FromXML(string xmlstr)
        {
            List<StringKeyValue> skvs = new List<StringKeyValue>();
            // A null or empty string yields an empty array without parsing; malformed XML makes
            // LoadXml throw.
            if (!string.IsNullOrEmpty(xmlstr))
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(xmlstr);
                XmlNode node = document.DocumentElement.FirstChild;
                // Any other first child gives an empty result, even if a Connectors element
                // appears later in the root.
                if (string.Compare(node.Name, "Connectors", true) == 0)
                {
                    foreach(XmlNode childnode in node.ChildNodes)
                    {
                        skvs.Add(FromXml(childnode));
                    }
                }
            }
            return skvs.ToArray();
        }

        /// <summary>
        /// If Server or Token appears more than once, the last one wins; other child elements are
        /// skipped.
        /// </summary>
        private static StringKeyValue FromXml(XmlNode node)
        {
            StringKeyValue skv = new StringKeyValue();
            foreach(XmlNode childnode in node.ChildNodes)
            {
                if (string.Compare(childnode.Name, "Server", true) == 0)
                    skv.Key = childnode.InnerText;
                else if (string.Compare(childnode.Name, "Token", true) == 0)
                    skv.Value = childnode.InnerText;
            }
            return skv;
        }

        public static XmlDocument ToXml(StringKeyValue[] kvs)
        {
            XmlDocument doc = Zenlanix.XmlHelper.CreateXmlDocument();
            XmlNode connectorsnode = Zenlanix.XmlHelper.AppendChildNode(doc.DocumentElement, "Connectors", "");
            if (kvs != null && kvs.Length>0)
            {
                foreach(StringKeyValue kv in kvs)
                {
                    XmlNode node = AddSubNode(connectorsnode, "Connector", "");
                    AddSubNode(node, "Server", kv.Key);
                    AddSubNode(node, "Token", kv.Value);
                }
            }
            return doc;
        }

        static XmlNode AddSubNode(XmlNode parent, string nodename, string innertext)
        {
            XmlNode node = parent.OwnerDocument.CreateNode(XmlNodeType.Element, nodename, string.Empty);
            // Null or empty text leaves an empty element, which FromXml reads back as an empty
            // string, so a null key or value comes back as empty rather than null.
            if (!string.IsNullOrEmpty(innertext))
            {
                node.InnerText = innertext;
            }
            parent.AppendChild(node);
            return node;
        }
    }
}
