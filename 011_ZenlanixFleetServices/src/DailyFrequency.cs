/*
 * Holds a daily timing setting: either a single time of day, or a repeat interval between a start
 * and an end time. It stores these as child elements of an XML node the caller supplies. Only the
 * time of day survives the round trip, because times are written as HH:mm:ss and read back onto
 * whatever date is today when FillFromXml runs.
 */
using System;
using System.Xml;

namespace Zenlanix.Fleet.Services
{
    public sealed class DailyFrequency
    {
        #region "internal codes"
        /// <summary>
        /// Keeps dt's date and replaces its time. The field initializers use it, reading
        /// DateTime.Today each time an instance is built.
        /// </summary>
        private static DateTime ChangeTime(DateTime dt, int hour, int minute, int second, int millisecond)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, hour, minute, second, millisecond);
        }

        private static XmlNode AppendSubNode(XmlNode parentnode, string name, string innertext)
        {
            XmlNode n = parentnode.OwnerDocument.CreateNode(XmlNodeType.Element, name, String.Empty);
            parentnode.AppendChild(n);

            // Blank text leaves the element empty instead of setting whitespace as its content.
            if (!String.IsNullOrWhiteSpace(innertext))
            {
                n.InnerText = innertext;
            }
            return n;
        }
        #endregion

        private const byte VER = 1;

        /// <summary>
        /// Defaults: once at 01:00 today, or otherwise an interval of 60 from 00:00 to 23:00.
        /// </summary>
        public bool OcurrsOnce = true;
        public DateTime OcurrsOnceAt = DailyFrequency.ChangeTime(DateTime.Today, 1, 0, 0, 0);

        public int OcurrsInterval = 60;
        public DateTime StartingAt = DailyFrequency.ChangeTime(DateTime.Today, 0, 0, 0, 0);
        public DateTime EndingAt = DailyFrequency.ChangeTime(DateTime.Today, 23, 0, 0, 0);

        public void ToXml(XmlNode parentnode)
        {
            AppendSubNode(parentnode, "OcurrsOnce", OcurrsOnce ? "true" : "false");
            AppendSubNode(parentnode, "OcurrsInterval", OcurrsInterval.ToString());

            AppendSubNode(parentnode, "OcurrsOnceAt", OcurrsOnceAt.ToString("HH:mm:ss"));

            AppendSubNode(parentnode, "StartingAt", StartingAt.ToString("HH:mm:ss"));
            AppendSubNode(parentnode, "EndingAt", EndingAt.ToString("HH:mm:ss"));
        }

        /// <summary>
        /// Element names match case-insensitively, unknown ones are ignored, and absent ones keep
        /// the current value. OcurrsOnce is true only for "true" in any case. A non-numeric
        /// interval makes Convert.ToInt32 throw FormatException.
        /// </summary>
        public void FillFromXml(XmlNode parentnode)
        {
            foreach (XmlNode n in parentnode.ChildNodes)
            {
                if (String.Compare(n.Name, "OcurrsOnce", true) == 0)
                {
                    OcurrsOnce = String.Compare(n.InnerText, "true", true) == 0;
                }
                else if (String.Compare(n.Name, "OcurrsInterval", true) == 0)
                {
                    OcurrsInterval = Convert.ToInt32(n.InnerText);
                }
                else if (String.Compare(n.Name, "OcurrsOnceAt", true) == 0)
                {
                    // Today's date is prefixed, so "13:30:00" read on any day becomes 13:30 on
                    // that day.
                    string s = DateTime.Today.ToString("yyyy-MM-dd") + " " + n.InnerText;

                    OcurrsOnceAt = Convert.ToDateTime(s);
                }
                else if (String.Compare(n.Name, "StartingAt", true) == 0)
                {
                    string s = DateTime.Today.ToString("yyyy-MM-dd") + " " + n.InnerText;

                    StartingAt = Convert.ToDateTime(s);
                }
                else if (String.Compare(n.Name, "EndingAt", true) == 0)
                {
                    string s = DateTime.Today.ToString("yyyy-MM-dd") + " " + n.InnerText;

                    EndingAt = Convert.ToDateTime(s);
                }
            }
        }
    }

}
