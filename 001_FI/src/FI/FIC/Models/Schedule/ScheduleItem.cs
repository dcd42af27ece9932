/*
 * Models one schedule: a frequency, a daily time pattern in Daily, chosen weekdays, day and month
 * numbers, start and end dates, sending options and a ChartCustomization. ToXml writes every field
 * as a child element under a node, or under a fresh root element. It hands Daily and Custom to
 * their own ToXml inside Daily and Custom elements. FillFromXml reads the fields back by
 * case-insensitive element name, and its string and document overloads both funnel into the node
 * overload. Description builds an English sentence from the same fields, using Daily for the time
 * part and JoinStrings for the weekday list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace FI.FIC.Models.Schedule
{
    public class ScheduleItem
    {
        private const byte VER = 1;

        /// <summary>
        /// Written as the enum name and read back with Enum.Parse, which is case-sensitive here and
        /// throws on a name it does not know.
        /// </summary>
        public ScheduleFrequencies Frequency;

        public DailyFrequency Daily = new DailyFrequency();

        /// <summary>
        /// Of the description branches, only the Weekly one reads these weekday flags; by default
        /// only Sunday is set.
        /// </summary>
        public bool Monday;

        public bool Tuesday;

        public bool Wednesday;

        public bool Thursday;

        public bool Friday;

        public bool Saturday;

        public bool Sunday = true;

        /// <summary>
        /// In the Monthly description, -1 stands for the last day of the month; any other value is
        /// printed as it is.
        /// </summary>
        public int DayOfMonth = 1;

        /// <summary>
        /// The Yearly description prints this value as the day within MonthOfYear, with -1 meaning
        /// that month's last day.
        /// </summary>
        public int DayOfYear = 1;

        /// <summary>
        /// Must be 1 to 12 when Frequency is Yearly, because GetDescription builds a DateTime from
        /// it.
        /// </summary>
        public int MonthOfYear = 1;


        public DateTime StartDate = System.DateTime.Today;

        public DateTime EndDate = new DateTime(2050, 1, 1);

        public bool HasDataSent;

        public bool OnlySendAttachment;

        public int Attachments;

        public ChartCustomization Custom = new ChartCustomization();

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

        /// <summary>
        /// Creates a new document with an empty root element and writes all fields under it, so the
        /// fields sit directly beneath the root.
        /// </summary>
        public XmlDocument ToXml()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><root></root>");
            this.ToXml(doc.DocumentElement);
            return doc;
        }

        public void ToXml(XmlNode parent)
        {
            // FillFromXml has no branch for VER, so this element is passed over on reading.
            AppendSubNode(parent, "VER", VER.ToString());
            AppendSubNode(parent, "Frequency", this.Frequency.ToString());
            // Daily and Custom are nested under their own elements and are left out entirely when
            // null; on reading, a missing element leaves the current object in place.
            if (Daily != null)
            {
                XmlNode date = AppendSubNode(parent, "Daily", string.Empty);
                this.Daily.ToXml(date);
            }
            AppendSubNode(parent, "Monday", this.Monday ? "true" : "false");
            AppendSubNode(parent, "Tuesday", this.Tuesday ? "true" : "false");
            AppendSubNode(parent, "Wednesday", this.Wednesday ? "true" : "false");
            AppendSubNode(parent, "Thursday", this.Thursday ? "true" : "false");
            AppendSubNode(parent, "Friday", this.Friday ? "true" : "false");
            AppendSubNode(parent, "Saturday", this.Saturday ? "true" : "false");
            AppendSubNode(parent, "Sunday", this.Sunday ? "true" : "false");
            AppendSubNode(parent, "DayOfMonth", this.DayOfMonth.ToString());
            AppendSubNode(parent, "DayOfYear", this.DayOfYear.ToString());
            AppendSubNode(parent, "MonthOfYear", this.MonthOfYear.ToString());
            // Dates are written as yyyy-MM-dd with no time part; FillFromXml parses them back with
            // Convert.ToDateTime.
            AppendSubNode(parent, "StartDate", this.StartDate.ToString("yyyy-MM-dd"));
            AppendSubNode(parent, "EndDate", this.EndDate.ToString("yyyy-MM-dd"));
            AppendSubNode(parent, "HasDataSent", this.HasDataSent ? "true" : "false");
            AppendSubNode(parent, "OnlySendAttachment", this.OnlySendAttachment ? "true" : "false");
            AppendSubNode(parent, "Attachments", this.Attachments.ToString());
            if (this.Custom != null)
            {
                XmlNode cus = AppendSubNode(parent, "Custom", string.Empty);
                this.Custom.ToXml(cus);
            }
        }

        /// <summary>
        /// Returns the full XML text, which FillFromXml(string) can read back into another
        /// instance.
        /// </summary>
        public override string ToString()
        {
            return(this.ToXml().OuterXml);
        }

        public void FillFromXml(XmlDocument doc)
        {
            this.FillFromXml(doc.DocumentElement);
        }

        public void FillFromXml(XmlNode parent)
        {
            // Elements may come in any order, names match case-insensitively, and unknown names
            // are ignored; a field whose element is absent keeps its current value.
            foreach (XmlNode n in parent.ChildNodes)
            {
                if (string.Compare(n.Name, "Frequency", true) == 0)
                {
                    Frequency = (ScheduleFrequencies)Enum.Parse(typeof(ScheduleFrequencies), n.InnerText);
                }
                else if (string.Compare(n.Name, "Daily", true) == 0)
                {
                    // A fresh DailyFrequency replaces the old one, so any sub-element missing from
                    // the XML takes the new object's default rather than the previous value.
                    this.Daily = new DailyFrequency();
                    this.Daily.FillFromXml(n);
                }
                else if (string.Compare(n.Name, "Monday", true) == 0)
                {
                    this.Monday = string.Compare(n.InnerText, "true", true) == 0;
                }
                else if (string.Compare(n.Name, "Tuesday", true) == 0)
                {
                    this.Tuesday = string.Compare(n.InnerText, "true", true) == 0;
                }
                else if (string.Compare(n.Name, "Wednesday", true) == 0)
                {
                    this.Wednesday = string.Compare(n.InnerText, "true", true) == 0;
                }
                else if (string.Compare(n.Name, "Thursday", true) == 0)
                {
                    this.Thursday = string.Compare(n.InnerText, "true", true) == 0;
                }
                else if (string.Compare(n.Name, "Friday", true) == 0)
                {
                    this.Friday = string.Compare(n.InnerText, "true", true) == 0;
                }
                else if (string.Compare(n.Name, "Saturday", true) == 0)
                {
                    this.Saturday = string.Compare(n.InnerText, "true", true) == 0;
                }
                else if (string.Compare(n.Name, "Sunday", true) == 0)
                {
                    this.Sunday = string.Compare(n.InnerText, "true", true) == 0;
                }
                else if (string.Compare(n.Name, "HasDataSent", true) == 0)
                {
                    this.HasDataSent = string.Compare(n.InnerText, "true", true) == 0;
                }
                else if (string.Compare(n.Name, "OnlySendAttachment", true) == 0)
                {
                    this.OnlySendAttachment = string.Compare(n.InnerText, "true", true) == 0;
                }
                else if (string.Compare(n.Name, "DayOfMonth", true) == 0)
                {
                    // Convert.ToInt32 throws on an empty or non-numeric element.
                    this.DayOfMonth = Convert.ToInt32(n.InnerText);
                }
                else if (string.Compare(n.Name, "DayOfYear", true) == 0)
                {
                    this.DayOfYear = Convert.ToInt32(n.InnerText);
                }
                else if (string.Compare(n.Name, "MonthOfYear", true) == 0)
                {
                    this.MonthOfYear = Convert.ToInt32(n.InnerText);
                }
                else if (string.Compare(n.Name, "StartDate", true) == 0)
                {
                    this.StartDate = Convert.ToDateTime(n.InnerText);
                }
                else if (string.Compare(n.Name, "EndDate", true) == 0)
                {
                    this.EndDate = Convert.ToDateTime(n.InnerText);
                }
                else if (string.Compare(n.Name, "Attachments", true) == 0)
                {
                    this.Attachments = Convert.ToInt32(n.InnerText);
                }
                else if (string.Compare(n.Name, "Custom", true) == 0)
                {
                    this.Custom = new ChartCustomization();
                    this.Custom.FillFromXml(n);
                }
            }

        }

        public void FillFromXml(string xmlstr)
        {
            // Null or whitespace input returns with every field unchanged; malformed XML makes
            // LoadXml throw.
            if (string.IsNullOrWhiteSpace(xmlstr))
            {
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlstr);
            this.FillFromXml(doc);
        }

        /// <summary>
        /// Builds a frequency-specific part chosen by Frequency, then adds the StartDate sentence.
        /// A Frequency other than the four handled here produces only the StartDate sentence. Each
        /// branch picks between the "at a time" wording and the "every N minutes between" wording,
        /// based on Daily.OcurrsOnce.
        /// </summary>
        string GetDescription()
        {
            StringBuilder sb = new StringBuilder();
            if (this.Frequency == ScheduleFrequencies.Daily)
            {
                if (this.Daily.OcurrsOnce)
                {
                    sb.AppendFormat("Occurs every day at {0}. ", Daily.OcurrsOnceAt.ToShortTimeString());
                }
                else
                {
                    sb.AppendFormat("Occurs every day every {0}  minute(s) between {1} and {2}.",
                        Daily.OcurrsInterval, Daily.StartingAt.ToShortTimeString(), Daily.EndingAt.ToShortTimeString());
                }
            }
            else if (this.Frequency == ScheduleFrequencies.Yearly)
            {
                int days;
                // The year comes from the current clock, so the month name and month length are
                // recomputed on every call.
                DateTime now = DateTime.Now;
                DateTime dt = new DateTime(now.Year, this.MonthOfYear, 1);
                days = DayOfYear;
                // For -1, the first of the month plus one month minus one day is that month's last
                // day; with MonthOfYear 4 this gives 30.
                if (DayOfYear == -1)
                {
                    now = dt.AddMonths(1);
                    now = now.AddDays(-1);
                    days = now.Day;
                }

                if (Daily.OcurrsOnce)
                {
                    // The argument order differs from the placeholder order: {0} is the time, {1}
                    // the day and {2} the abbreviated month name.
                    sb.AppendFormat("Occurs {2} on day {1} at {0}. ", Daily.OcurrsOnceAt.ToShortTimeString(), days, dt.ToString("MMM"));
                }
                else
                {
                    // Here {3} is the full month name and {4} is the day.
                    sb.AppendFormat("Occurs {3} on day {4} every {0}  minute(s) between {1} and {2}.",
                        Daily.OcurrsInterval, Daily.StartingAt.ToShortTimeString(), Daily.EndingAt.ToShortTimeString(), dt.ToString("MMMM"), days);
                }
            }
            else if (this.Frequency == ScheduleFrequencies.Weekly)
            {
                sb.Append(GetWeeksDescString());
            }
            else if (this.Frequency == ScheduleFrequencies.Monthly)
            {
                if (Daily.OcurrsOnce)
                {
                    // -1 switches to "last day of the month" wording instead of a day number.
                    if (DayOfMonth == -1)
                    {
                        sb.AppendFormat("Occurs the last day of the month at {0}. ", Daily.OcurrsOnceAt.ToShortTimeString());
                    }
                    else
                    {
                        sb.AppendFormat("Occurs every month on day {0} at {1}. ", DayOfMonth, Daily.OcurrsOnceAt.ToShortTimeString());
                    }
                }
                else
                {
                    if (DayOfMonth == -1)
                    {
                        sb.AppendFormat("Occurs the last day of the month every {0} minute(s) between {1} and {2}. ",
                        Daily.OcurrsInterval, Daily.StartingAt.ToShortTimeString(), Daily.EndingAt.ToShortTimeString());
                    }
                    else
                    {
                        sb.AppendFormat("Occurs every month on day {0} every {1} minute(s) between {2} and {3}. ",
                        DayOfMonth, Daily.OcurrsInterval, Daily.StartingAt.ToShortTimeString(), Daily.EndingAt.ToShortTimeString());
                    }
                }
            }

            // Appended for every frequency and formatted with the current culture's short date
            // pattern.
            sb.AppendFormat("Schedule will be used starting on {0}. ", StartDate.ToShortDateString());

            return sb.ToString();
        }

        /// <summary>
        /// Recomputed on each read, so it follows any field change and the current year.
        /// </summary>
        public string Description
        {
            get
            {
                return this.GetDescription();
            }
        }

        /// <summary>
        /// 根据计划周描述返回为每周特定日保存的结果
        /// </summary>
        /// <returns></returns>
        string GetWeeksDescString()
        {
            // Collects the checked weekdays in order from Monday to Sunday and joins them with ",
            // ". With Monday and Friday set this gives "Monday, Friday"; with none set, the list
            // part is empty.
            string tempweeks = string.Empty;
            List<string> ls = new List<string>();
            if (Monday)
            {
                ls.Add("Monday");
            }
            if (Tuesday)
            {
                ls.Add("Tuesday");
            }
            if (Wednesday)
            {
                ls.Add("Wednesday");
            }
            if (Thursday)
            {
                ls.Add("Thursday");
            }
            if (Friday)
            {
                ls.Add("Friday");
            }
            if (Saturday)
            {
                ls.Add("Saturday");
            }
            if (Sunday)
            {
                ls.Add("Sunday");
            }
            tempweeks = JoinStrings(ls, ", ");

            if (this.Daily.OcurrsOnce)
            {
                return string.Format("Occurs every week on {0} at {1}. ", tempweeks, Daily.OcurrsOnceAt.ToShortTimeString());
            }
            else
            {
                return string.Format("Occurs every week on {0} every {1} minute(s) between {2} and {3}. ",
                    tempweeks, Daily.OcurrsInterval, Daily.StartingAt.ToShortTimeString(), Daily.EndingAt.ToShortTimeString());
            }
        }

        /// <summary>
        /// Joins the items with splitstring. An empty result so far counts as "no items yet", so a
        /// leading empty item adds no separator; empty input returns an empty string.
        /// </summary>
        static string JoinStrings(IEnumerable<string> ls, string splitstring)
        {
            string tempstr = string.Empty;
            foreach (var v in ls)
            {
                if (string.IsNullOrEmpty(tempstr))
                {
                    tempstr = v;
                }
                else
                {
                    tempstr = tempstr + splitstring + v;
                }
            }

            return tempstr;
        }
    }
}
