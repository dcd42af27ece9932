/*
 * Stores one pivot selection as an IID, a selected value and a PivotType, and converts arrays of
 * them to and from an XML string. ToListString wraps each item in a pivot element under a root
 * element and lets each item write its own fields. GetListFromXml reverses this, reading each
 * pivot element back through FillFromXml.
 */
using FI.FIC.Contracts.DataObjects.Chart;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
namespace FI.FIC.Models.Schedule
{
    public class SchedulePivotItem
    {
        private const byte VER = 1;

        public string IID { get; set; }

        public string SelectedValue { get; set; }

        public PivotType PivotType { get; set; }

        static XmlNode AppendSubNode(XmlNode parentnode, string name, string innertext)
        {
            XmlNode cur = parentnode.OwnerDocument.CreateNode(XmlNodeType.Element, name, string.Empty);
            parentnode.AppendChild(cur);
            if (!string.IsNullOrWhiteSpace(innertext))
            {
                cur.InnerText = innertext;
            }
            return cur;
        }

        public void ToXml(XmlNode parentnode)
        {
            // A null or whitespace IID or SelectedValue yields an empty element, which reads back
            // as an empty string.
            AppendSubNode(parentnode, "IID", IID);
            AppendSubNode(parentnode, "SelectedValue", SelectedValue);
            // PivotType is stored as its integer value, not its name.
            AppendSubNode(parentnode, "PivotType", ((int)PivotType).ToString());
        }

        public void FillFromXml(XmlNode parentnode)
        {
            foreach (XmlNode n in parentnode.ChildNodes)
            {
                if (string.Compare(n.Name, "IID", true) == 0)
                {
                    this.IID = n.InnerText;
                }
                else if (string.Compare(n.Name, "SelectedValue", true) == 0)
                {
                    this.SelectedValue = n.InnerText;
                }
                else if (string.Compare(n.Name, "PivotType", true) == 0)
                {
                    // Int32.Parse throws on an empty or non-numeric value; any integer is cast,
                    // even one that matches no named PivotType.
                    this.PivotType = (PivotType)Int32.Parse(n.InnerText);
                }
            }
        }

        public static string ToListString(SchedulePivotItem[] pivots)
        {
            // Null input gives null, while an empty array gives a document with an empty root; a
            // null entry in the array throws.
            if (pivots == null)
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><root></root>");
            foreach (SchedulePivotItem f in pivots)
            {
                XmlElement cur = doc.CreateElement("pivot");
                f.ToXml(cur);
                doc.DocumentElement.AppendChild(cur);
            }

            return doc.OuterXml;
        }

        public static SchedulePivotItem[] GetListFromXml(string xmlstr)
        {
            if (string.IsNullOrWhiteSpace(xmlstr))
            {
                return null;
            }

            List<SchedulePivotItem> ls = new List<SchedulePivotItem>();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlstr);

            foreach (XmlNode n in doc.DocumentElement.ChildNodes)
            {
                // Only children named exactly "pivot" (case-sensitive) become items; null or
                // whitespace input returns null rather than an empty array.
                if (n.Name == "pivot")
                {
                    SchedulePivotItem item = new SchedulePivotItem();
                    item.FillFromXml(n);
                    ls.Add(item);
                }
            }

            return ls.ToArray();
        }
    }
}
