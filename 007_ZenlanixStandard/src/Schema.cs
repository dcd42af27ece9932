/*
 * Describes a recurring job schedule and decides whether it is due. DailyFrequency holds the
 * time-of-day part: either one run at a fixed time, or repeated runs every N minutes inside a
 * window. ScheduleItem adds a daily, weekly or monthly day rule plus an inclusive date range. Both
 * classes write their fields as child XML elements with plain text values and read them back by
 * case-insensitive element name, ignoring unknown elements. TimeToExecute checks the date range,
 * then the day rule, then the DailyFrequency rule against the caller's last execution time, all on
 * the local clock.
 */
namespace Zenlanix.Standard
{
    using System;
    using System.Text;
    using System.Xml;
    using System.Linq;
    using System.Collections.Generic;

    public sealed class DailyFrequency
    {
        private const byte VER = 1;
        public bool OcurrsOnce = true;
        /// <summary>
        /// Only the time of day matters in these fields: ToXml writes HH:mm:ss, and FillFromXml and
        /// ConvertTimeToToday put the time back on today's date. The defaults are once at 01:00, or
        /// every 60 minutes between 00:00 and 23:00.
        /// </summary>
        public DateTime OcurrsOnceAt = ChageTime(DateTime.Today, 1, 0, 0, 0);
        public int OcurrsInterval = 60;
        public DateTime StartingAt = ChageTime(DateTime.Today, 0, 0, 0, 0);
        public DateTime EndingAt = ChageTime(DateTime.Today, 23, 0, 0, 0);

        private static DateTime ChageTime(DateTime dt, int hour, int minute, int second, int millisecond)
        {
            // Keeps the date of dt and replaces the time; out-of-range parts throw
            // ArgumentOutOfRangeException.
            return new DateTime(dt.Year, dt.Month, dt.Day, hour, minute, second, millisecond);
        }

        private static XmlNode AppendSubNode(XmlNode parentnode, string name, string innertext)
        {
            // The element is created with an empty namespace in the parent's document; blank text
            // leaves the element empty rather than writing whitespace.
            XmlNode node = parentnode.OwnerDocument.CreateNode(XmlNodeType.Element, name, string.Empty);
            parentnode.AppendChild(node);
            if (!string.IsNullOrWhiteSpace(innertext))
                node.InnerText = innertext;
            return node;
        }

        public void ToXml(XmlNode parentnode)
        {
            // Times are written without a date, so reading them back yields the same times on
            // whatever day the read happens.
            AppendSubNode(parentnode, "OcurrsOnce", this.OcurrsOnce ? "true" : "false");
            AppendSubNode(parentnode, "OcurrsInterval", this.OcurrsInterval.ToString());
            AppendSubNode(parentnode, "OcurrsOnceAt", this.OcurrsOnceAt.ToString("HH:mm:ss"));
            AppendSubNode(parentnode, "StartingAt", this.StartingAt.ToString("HH:mm:ss"));
            AppendSubNode(parentnode, "EndingAt", this.EndingAt.ToString("HH:mm:ss"));
        }

        public void FillFromXml(XmlNode parentnode)
        {
            foreach (XmlNode node in parentnode.ChildNodes)
            {
                // Element names compare case-insensitively and unrecognized children are skipped,
                // so elements that are absent leave the current values in place.
                if (string.Compare(node.Name, "OcurrsOnce", true) == 0)
                {
                    // Only the text "true", in any case, gives true; anything else, including "1",
                    // gives false.
                    this.OcurrsOnce = string.Compare(node.InnerText, "true", true) == 0;
                }
                else if (string.Compare(node.Name, "OcurrsInterval", true) == 0)
                {
                    // Convert.ToInt32 throws FormatException on non-numeric text, which stops the
                    // loop with later elements unread.
                    this.OcurrsInterval = Convert.ToInt32(node.InnerText);
                }
                else if (string.Compare(node.Name, "OcurrsOnceAt", true) == 0)
                {
                    // Today's date is prefixed so that "14:30:00" parses as today at 14:30;
                    // Convert.ToDateTime uses the current culture.
                    string s = DateTime.Today.ToString("yyyy-MM-dd") + " " + node.InnerText;
                    this.OcurrsOnceAt = Convert.ToDateTime(s);
                }
                else if (string.Compare(node.Name, "StartingAt", true) == 0)
                {
                    string s = DateTime.Today.ToString("yyyy-MM-dd") + " " + node.InnerText;
                    this.StartingAt = Convert.ToDateTime(s);
                }
                else if (string.Compare(node.Name, "EndingAt", true) == 0)
                {
                    string s = DateTime.Today.ToString("yyyy-MM-dd") + " " + node.InnerText;
                    this.EndingAt = Convert.ToDateTime(s);
                }
            }
        }
    }
    /// <summary>
    /// Frequency picks which day rule applies: the Monday to Sunday flags serve the weekly rule and
    /// DayOfMonth the monthly rule. Daily supplies the time-of-day rule for every frequency.
    /// </summary>
    public class ScheduleItem : XmlDTO
    {
        private const byte VER = 0;

        public ScheduleFrequencies Frequency = ScheduleFrequencies.Daily;
        public DailyFrequency Daily = new DailyFrequency();

        public bool Monday = false;
        public bool Tuesday = false;
        public bool Wednesday = false;
        public bool Thursday = false;
        public bool Friday = false;
        public bool Saturday = false;
        /// <summary>
        /// Sunday is the only weekday set by default, but Frequency defaults to Daily, where the
        /// weekday flags are not consulted.
        /// </summary>
        public bool Sunday = true;
        public int DayOfMonth = 1;
        public DateTime StartDate = DateTime.Today;
        /// <summary>
        /// StartDate and EndDate bound TimeToExecute by date only, and both ends are inclusive.
        /// </summary>
        public DateTime EndDate = new DateTime(2050, 1, 1);

        public void FillFromXml(XmlDocument doc)
        {
            // Reads the children of the document's root element; the matching logic is the same as
            // in FromXml, which takes the containing node directly.
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (string.Compare(node.Name, "Frequency", true) == 0)
                {
                    // Enum.Parse as called here is case-sensitive and throws ArgumentException on
                    // an unknown name.
                    this.Frequency = (ScheduleFrequencies)(Enum.Parse(typeof(ScheduleFrequencies), node.InnerText));
                }
                else if (string.Compare(node.Name, "Daily", true) == 0)
                {
                    // A fresh DailyFrequency is created so that any time element missing from the
                    // Daily node keeps its default rather than a value from the previous object.
                    this.Daily = new DailyFrequency();
                    this.Daily.FillFromXml(node);
                }
                else if (string.Compare(node.Name, "Monday", true) == 0)
                {
                    this.Monday = string.Compare(node.InnerText, "true", true) == 0;
                }
                else if (string.Compare(node.Name, "Tuesday", true) == 0)
                {
                    this.Tuesday = string.Compare(node.InnerText, "true", true) == 0;
                }
                else if (string.Compare(node.Name, "Wednesday", true) == 0)
                {
                    this.Wednesday = string.Compare(node.InnerText, "true", true) == 0;
                }
                else if (string.Compare(node.Name, "Thursday", true) == 0)
                {
                    this.Thursday = string.Compare(node.InnerText, "true", true) == 0;
                }
                else if (string.Compare(node.Name, "Friday", true) == 0)
                {
                    this.Friday = string.Compare(node.InnerText, "true", true) == 0;
                }
                else if (string.Compare(node.Name, "Saturday", true) == 0)
                {
                    this.Saturday = string.Compare(node.InnerText, "true", true) == 0;
                }
                else if (string.Compare(node.Name, "Sunday", true) == 0)
                {
                    this.Sunday = string.Compare(node.InnerText, "true", true) == 0;
                }
                else if (string.Compare(node.Name, "DayOfMonth", true) == 0)
                {
                    this.DayOfMonth = Convert.ToInt32(node.InnerText);
                }
                else if (string.Compare(node.Name, "StartDate", true) == 0)
                {
                    // Parses with the current culture; ToXml writes yyyy-MM-dd, which
                    // Convert.ToDateTime reads back.
                    this.StartDate = Convert.ToDateTime(node.InnerText);
                }
                else if (string.Compare(node.Name, "EndDate", true) == 0)
                {
                    this.EndDate = Convert.ToDateTime(node.InnerText);
                }
            }
        }

        public override void ToXml(XmlNode parentnode)
        {
            XmlDTO.AppendChildNode(parentnode, "Frequency", this.Frequency.ToString());
            // Daily is written only when set; GetDescription and TimeToExecute expect it to be
            // non-null.
            if (this.Daily != null)
            {
                XmlNode dailynode = XmlDTO.AppendChildNode(parentnode, "Daily", string.Empty);
                this.Daily.ToXml(dailynode);
            }
            XmlDTO.AppendChildNode(parentnode, "Monday", this.Monday ? "true" : "false");
            XmlDTO.AppendChildNode(parentnode, "Tuesday", this.Tuesday ? "true" : "false");
            XmlDTO.AppendChildNode(parentnode, "Wednesday", this.Wednesday ? "true" : "false");
            XmlDTO.AppendChildNode(parentnode, "Thursday", this.Thursday ? "true" : "false");
            XmlDTO.AppendChildNode(parentnode, "Friday", this.Friday ? "true" : "false");
            XmlDTO.AppendChildNode(parentnode, "Saturday", this.Saturday ? "true" : "false");
            XmlDTO.AppendChildNode(parentnode, "Sunday", this.Sunday ? "true" : "false");
            XmlDTO.AppendChildNode(parentnode, "DayOfMonth", this.DayOfMonth.ToString());
            // Dates lose their time part, so reading them back yields midnight.
            XmlDTO.AppendChildNode(parentnode, "StartDate", this.StartDate.ToString("yyyy-MM-dd"));
            XmlDTO.AppendChildNode(parentnode, "EndDate", this.EndDate.ToString("yyyy-MM-dd"));
        }
        /// <summary>
        /// Same element handling as FillFromXml(XmlDocument), applied to the given node's children;
        /// this is the XmlDTO override.
        /// </summary>
        public override void FromXml(XmlNode parentnode)
        {
            foreach (XmlNode node in parentnode.ChildNodes)
            {
                if (string.Compare(node.Name, "Frequency", true) == 0)
                {
                    this.Frequency = (ScheduleFrequencies)(Enum.Parse(typeof(ScheduleFrequencies), node.InnerText));
                }
                else if (string.Compare(node.Name, "Daily", true) == 0)
                {
                    this.Daily = new DailyFrequency();
                    this.Daily.FillFromXml(node);
                }
                else if (string.Compare(node.Name, "Monday", true) == 0)
                {
                    this.Monday = string.Compare(node.InnerText, "true", true) == 0;
                }
                else if (string.Compare(node.Name, "Tuesday", true) == 0)
                {
                    this.Tuesday = string.Compare(node.InnerText, "true", true) == 0;
                }
                else if (string.Compare(node.Name, "Wednesday", true) == 0)
                {
                    this.Wednesday = string.Compare(node.InnerText, "true", true) == 0;
                }
                else if (string.Compare(node.Name, "Thursday", true) == 0)
                {
                    this.Thursday = string.Compare(node.InnerText, "true", true) == 0;
                }
                else if (string.Compare(node.Name, "Friday", true) == 0)
                {
                    this.Friday = string.Compare(node.InnerText, "true", true) == 0;
                }
                else if (string.Compare(node.Name, "Saturday", true) == 0)
                {
                    this.Saturday = string.Compare(node.InnerText, "true", true) == 0;
                }
                else if (string.Compare(node.Name, "Sunday", true) == 0)
                {
                    this.Sunday = string.Compare(node.InnerText, "true", true) == 0;
                }
                else if (string.Compare(node.Name, "DayOfMonth", true) == 0)
                {
                    this.DayOfMonth = Convert.ToInt32(node.InnerText);
                }
                else if (string.Compare(node.Name, "StartDate", true) == 0)
                {
                    this.StartDate = Convert.ToDateTime(node.InnerText);
                }
                else if (string.Compare(node.Name, "EndDate", true) == 0)
                {
                    this.EndDate = Convert.ToDateTime(node.InnerText);
                }
            }
        }

        private string GetDescription()
        {
            var sb = new StringBuilder();
            // Builds English text from Frequency and Daily; any other Frequency value produces
            // only the starting-date sentence.
            if (this.Frequency == ScheduleFrequencies.Daily)
            {
                if (this.Daily.OcurrsOnce)
                {
                    // Times use ToShortTimeString, so their format follows the current culture.
                    sb.AppendFormat("Occurs every day at {0}. ", this.Daily.OcurrsOnceAt.ToShortTimeString());
                }
                else
                {
                    sb.AppendFormat("Occurs every day every {0}  minute(s) between {1} and {2}.", this.Daily.OcurrsInterval, this.Daily.StartingAt.ToShortTimeString(), this.Daily.EndingAt.ToShortTimeString());
                }
            }
            else if (this.Frequency == ScheduleFrequencies.Weekly)
            {
                sb.Append(this.GetWeeksDescString());
            }
            else if (this.Frequency == ScheduleFrequencies.Monthly)
            {
                if (this.Daily.OcurrsOnce)
                {
                    sb.AppendFormat("Occurs every month on day {0} at {1}. ", this.DayOfMonth, this.Daily.OcurrsOnceAt.ToShortTimeString());
                }
                else
                {
                    sb.AppendFormat("Occurs every month on day {0} every {1} minute(s) between {2} and {3}. ", this.DayOfMonth, this.Daily.OcurrsInterval, this.Daily.StartingAt.ToShortTimeString(), this.Daily.EndingAt.ToShortTimeString());
                }
            }
            // Only the start date is described; EndDate does not appear in the text.
            sb.AppendFormat("Schedule will be used starting on {0}. ", this.StartDate.ToShortDateString());
            return sb.ToString();
        }
        /// <summary>
        /// Recomputed on every read, so it always reflects the current field values.
        /// </summary>
        public string Description => this.GetDescription();

        private string GetWeeksDescString()
        {
            string s = string.Empty;
            // Days are listed in a fixed Monday-to-Sunday order. With Monday and Friday set and a
            // once-a-day time of 01:00, an en-US culture gives "Occurs every week on Monday,
            // Friday at 1:00 AM. ". With no day set, the list part is empty.
            List<string> days = new List<string>();
            if (this.Monday)
            {
                days.Add("Monday");
            }
            if (this.Tuesday)
            {
                days.Add("Tuesday");
            }
            if (this.Wednesday)
            {
                days.Add("Wednesday");
            }
            if (this.Thursday)
            {
                days.Add("Thursday");
            }
            if (this.Friday)
            {
                days.Add("Friday");
            }
            if (this.Saturday)
            {
                days.Add("Saturday");
            }
            if (this.Sunday)
            {
                days.Add("Sunday");
            }
            s = string.Join(", ", days);
            if (this.Daily.OcurrsOnce)
            {
                return string.Format("Occurs every week on {0} at {1}. ", s, this.Daily.OcurrsOnceAt.ToShortTimeString());
            }
            return string.Format("Occurs every week on {0} every {1} minute(s) between {2} and {3}. ", s, this.Daily.OcurrsInterval, this.Daily.StartingAt.ToShortTimeString(), this.Daily.EndingAt.ToShortTimeString());
        }

        public bool TimeToExecute(DateTime lastexectime)
        {
            return TimeToExecute(this, lastexectime);
        }

        public static bool TimeToExecute(ScheduleItem sche, DateTime lastexectime)
        {
            // Compares dates only, against the local date; the StartDate and EndDate days
            // themselves count as inside the range.
            DateTime now = DateTime.Today.Date;
            if (now < sche.StartDate.Date || now > sche.EndDate.Date)
                return false;

            // The Daily frequency has no day rule, so the result starts as true and only the
            // time-of-day check remains.
            bool res = true;
            if (sche.Frequency == ScheduleFrequencies.Weekly)
            {
                res = TimeToExecuteWeekly(sche);
            }
            else if (sche.Frequency == ScheduleFrequencies.Monthly)
            {
                res = TimeToExecuteMonthly(sche);
            }

            // Day rule and time rule must both pass, and the time check uses the item's Daily
            // settings for every frequency.
            return res && TimeToExecute(sche.Daily, lastexectime);
        }

        private static bool TimeToExecuteWeekly(ScheduleItem shce)
        {
            switch (DateTime.Today.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return shce.Monday;
                case DayOfWeek.Tuesday:
                    return shce.Tuesday;
                case DayOfWeek.Wednesday:
                    return shce.Wednesday;
                case DayOfWeek.Thursday:
                    return shce.Thursday;
                case DayOfWeek.Friday:
                    return shce.Friday;
                case DayOfWeek.Saturday:
                    return shce.Saturday;
                case DayOfWeek.Sunday:
                    return shce.Sunday;
                default:
                    return false;
            }
        }

        private static bool TimeToExecuteMonthly(ScheduleItem shce)
        {
            // A DayOfMonth beyond the current month's length fires on the last day instead: 31 in
            // a 30-day month matches day 30, and 31 in a 28-day February matches day 28. Values
            // below 1 never match.
            if (shce.DayOfMonth == DateTime.Today.Day)
                return true;

            int num = DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month);
            if (shce.DayOfMonth > num && DateTime.Today.Day == num)
            {
                return true;
            }

            return false;
        }

        private static bool TimeToExecute(DailyFrequency daily, DateTime lastexectime)
        {
            var now = DateTime.Now;
            if (daily.OcurrsOnce)
            {
                // Allows one run per day: it is due only within the first 60 seconds at or after
                // today's OcurrsOnceAt, and only if the last run was before that moment. Example:
                // with 01:00, now 01:00:30 and a last run yesterday, the gap is 30 s and the
                // result is true; at 01:01:30 the gap is 90 s and the result is false, so the
                // caller must poll at least once a minute.
                DateTime dt = ConvertTimeToToday(daily.OcurrsOnceAt);
                TimeSpan ts = now - dt;
                return ts.TotalSeconds >= 0 && ts.TotalSeconds <= 60 && lastexectime < dt;
            }
            else
            {
                if (IsNowInSection(daily.StartingAt, daily.EndingAt))
                {
                    // The interval is measured from the last run, not from StartingAt. Example:
                    // interval 60 and last run 09:10; at 10:05 only 55 minutes have passed and the
                    // result is false, and at 10:10 it is true.
                    TimeSpan ts = now - lastexectime;
                    return ts.TotalMinutes >= daily.OcurrsInterval;
                }
            }
            return false;
        }

        private static bool IsNowInSection(DateTime starttime, DateTime endtime)
        {
            var now = DateTime.Now;
            var sdt = ConvertTimeToToday(starttime);
            var edt = ConvertTimeToToday(endtime);
            // A start earlier than the end is an ordinary same-day window, with both ends
            // included.
            if (sdt < edt)
                return now >= sdt && now <= edt;

            // Otherwise the window wraps past midnight: with 22:00 to 02:00, 23:30 and 01:00 are
            // inside and 12:00 is not. Equal start and end times also land here, and then cover
            // almost the whole day.
            var dt1 = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
            var dt2 = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            return (now >= sdt && now <= dt1) || (now >= dt2 && now <= edt);
        }

        private static DateTime ConvertTimeToToday(DateTime src)
        {
            // Moves the time of day onto today's date and drops milliseconds.
            return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, src.Hour, src.Minute, src.Second);
        }
    }
}
