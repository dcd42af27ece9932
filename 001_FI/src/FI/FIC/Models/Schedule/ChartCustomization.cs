/*
 * Holds an on/off flag and a free-text value, and writes them to or reads them from child elements
 * of a given XML node. FillFromXml matches element names case-insensitively, so element order does
 * not matter and unknown elements are ignored.
 */
using System.Xml;

namespace FI.FIC.Models.Schedule
{
    public class ChartCustomization
    {
        public bool Enabled { get; set; }

        public string Personal { get; set; }

        static XmlNode AppendSubNode(XmlNode parentnode, string name, string innertext)
        {
            XmlNode cur = parentnode.OwnerDocument.CreateNode(XmlNodeType.Element, name, string.Empty);
            parentnode.AppendChild(cur);
            // Null or whitespace text is skipped, so a null Personal is written as an empty
            // element and reads back as an empty string.
            if (!string.IsNullOrWhiteSpace(innertext))
            {
                cur.InnerText = innertext;
            }
            return cur;
        }

        public void ToXml(XmlNode parentnode)
        {
            AppendSubNode(parentnode, "Enabled", this.Enabled ? "true" : "false");
            AppendSubNode(parentnode, "Personal", this.Personal);
        }

        public void FillFromXml(XmlNode parentnode)
        {
            foreach (XmlNode n in parentnode.ChildNodes)
            {
                if (string.Compare(n.Name, "Enabled", true) == 0)
                {
                    this.Enabled = string.Compare(n.InnerText, "true", true) == 0;
                }
                else if(string.Compare(n.Name, "Personal", true) == 0)
                {
                    this.Personal = n.InnerText;
                }
            }

        }
    }
}
