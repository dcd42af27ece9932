/*
 * Describes when something runs within a day: either once at a set time, or repeatedly every
 * OcurrsInterval units between StartingAt and EndingAt. The times are held in DateTime fields, but
 * only their clock part is written to XML. On reading, each time is joined to today's date, so the
 * date part always reflects the day the XML was read.
 */
using System;
using System.Xml;
namespace FI.FIC.Models.Schedule
{
    public sealed class DailyFrequency
    {
        const byte VER = 1;

        public bool OcurrsOnce = true;

        /// <summary>
        /// The defaults put each time on today's date: run once at 01:00, a window from 00:00 to
        /// 23:00, and an interval of 60.
        /// </summary>
        public DateTime OcurrsOnceAt = ChageTime(DateTime.Today, 1, 0, 0, 0);

        public int OcurrsInterval = 60;

        public DateTime StartingAt = ChageTime(DateTime.Today, 0, 0, 0, 0);

        public DateTime EndingAt = ChageTime(DateTime.Today, 23, 0, 0, 0);


        /// <summary>
        /// Keeps the date of dt and replaces its whole time of day; ChageTime(today, 1, 0, 0, 0)
        /// gives 01:00:00 today.
        /// </summary>
        static DateTime ChageTime(DateTime dt, int hour, int minute, int second, int millisecond)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, hour, minute, second, millisecond);
        }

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
            AppendSubNode(parentnode, "OcurrsOnce", this.OcurrsOnce ? "true" : "false");
            AppendSubNode(parentnode, "OcurrsInterval", this.OcurrsInterval.ToString());
            // Only hours, minutes and seconds are kept; the date and the milliseconds are dropped.
            AppendSubNode(parentnode, "OcurrsOnceAt", this.OcurrsOnceAt.ToString("HH:mm:ss"));
            AppendSubNode(parentnode, "StartingAt", this.StartingAt.ToString("HH:mm:ss"));
            AppendSubNode(parentnode, "EndingAt", this.EndingAt.ToString("HH:mm:ss"));
        }

        public void FillFromXml(XmlNode parentnode)
        {
            foreach (XmlNode n in parentnode.ChildNodes)
            {
                if (string.Compare(n.Name, "OcurrsOnce", true) == 0)
                {
                    this.OcurrsOnce = string.Compare(n.InnerText, "true", true) == 0;
                }
                else if (string.Compare(n.Name, "OcurrsInterval", true) == 0)
                {
                    // Convert.ToInt32 throws a FormatException on an empty element, so a stored
                    // interval must be a valid integer.
                    this.OcurrsInterval = Convert.ToInt32(n.InnerText);
                }
                else if (string.Compare(n.Name, "OcurrsOnceAt", true) == 0)
                {
                    // A stored "08:30:00" becomes today's date followed by 08:30:00, which
                    // Convert.ToDateTime parses with the current culture.
                    string str = DateTime.Today.ToString("yyyy-MM-dd") + " " + n.InnerText;
                    this.OcurrsOnceAt = Convert.ToDateTime(str);
                }
                else if (string.Compare(n.Name, "StartingAt", true) == 0)
                {
                    string str = DateTime.Today.ToString("yyyy-MM-dd") + " " + n.InnerText;
                    this.StartingAt = Convert.ToDateTime(str);
                    
                }
                else if (string.Compare(n.Name, "EndingAt", true) == 0)
                {
                    string str = DateTime.Today.ToString("yyyy-MM-dd") + " " + n.InnerText;
                    this.EndingAt = Convert.ToDateTime(str);
                }
            }

        }
    }
}
