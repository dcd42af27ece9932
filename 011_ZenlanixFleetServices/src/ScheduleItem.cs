/*
 * Holds a recurring schedule and decides whether a job is due. The schedule can be daily, weekly
 * on chosen weekdays, or monthly on a day number, each with time-of-day rules from a
 * DailyFrequency. ToXml and FillFromXml round-trip the settings through a flat XML document, and
 * ToString returns that XML text. TimeToExecute checks the date window first, then the frequency's
 * day test, then the DailyFrequency time test against the caller's last run time. All checks read
 * the local clock through DateTime.Now and DateTime.Today, so lastexectime is compared as local
 * time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Zenlanix.Fleet.Services
{
    public class ScheduleItem
    {
        /// <summary>
        /// Chooses which day test TimeToExecute applies; Daily has no day test, so only the time
        /// rules decide.
        /// </summary>
        public ScheduleFrequencies Frequency = ScheduleFrequencies.Daily ;
        /// <summary>
        /// Time-of-day rules shared by all three frequencies. GetDescription and TimeToExecute read
        /// it without a null check, while ToXml skips it when null.
        /// </summary>
        public DailyFrequency Daily = new DailyFrequency();

        /// <summary>
        /// Weekday flags are read only for Weekly; by default only Sunday is set.
        /// </summary>
        public bool Monday = false ; 
        public bool Tuesday = false ;
        public bool Wednesday = false ;
        public bool Thursday  = false ; 
        public bool Friday = false ; 
        public bool Saturday = false ;
        public bool Sunday = true ; 
        /// <summary>
        /// Read only for Monthly. A value above the month's length fires on the month's last day,
        /// so 31 covers month ends; zero or a negative value never fires.
        /// </summary>
        public int DayOfMonth = 1 ; 

        /// <summary>
        /// Only the date part of StartDate and EndDate counts, and both ends are inclusive;
        /// StartDate defaults to the day the object is built.
        /// </summary>
        public DateTime StartDate = DateTime.Today ;
        public DateTime EndDate = new DateTime(2050,1,1 );

        private const byte VER = 0 ;

        /// <summary>
        /// Creates an element with no namespace under parentnode; blank or whitespace text leaves
        /// it empty.
        /// </summary>
        private static XmlNode AppendSubNode(XmlNode parentnode , string name , string innertext )
        { 
            XmlNode child = parentnode.OwnerDocument.CreateNode(XmlNodeType.Element , name , string.Empty  );
            parentnode.AppendChild(child);
            if (string.IsNullOrWhiteSpace(innertext) == false)
            {
                child.InnerText = innertext;
            }
            return child;
        }

        public XmlDocument ToXml()
        {
            XmlDocument doc = new XmlDocument();
            // Every field becomes a child of the single root element, and FillFromXml matches
            // these element names case-insensitively.
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><root></root>");

            // The enum is written by name, e.g. "Weekly", which Enum.Parse reads back.
            AppendSubNode(doc.DocumentElement , "Frequency", this.Frequency.ToString());

            // A null Daily writes no Daily element, and reading such XML back leaves the reader's
            // existing Daily in place.
            if (this.Daily != null)
            {
                XmlNode dailynode = AppendSubNode(doc.DocumentElement , "Daily", string.Empty );
                this.Daily.ToXml(dailynode);
            }

            AppendSubNode(doc.DocumentElement, "Monday", this.Monday ? "true" : "false");
            AppendSubNode(doc.DocumentElement, "Tuesday", this.Tuesday ? "true" : "false");
            AppendSubNode(doc.DocumentElement, "Wednesday", this.Wednesday ? "true" : "false");
            AppendSubNode(doc.DocumentElement, "Thursday", this.Thursday ? "true" : "false");
            AppendSubNode(doc.DocumentElement, "Friday", this.Friday ? "true" : "false");
            AppendSubNode(doc.DocumentElement, "Saturday", this.Saturday ? "true" : "false");
            AppendSubNode(doc.DocumentElement, "Sunday", this.Sunday ? "true" : "false");

            AppendSubNode(doc.DocumentElement, "DayOfMonth", this.DayOfMonth.ToString());
            // Dates keep only year, month and day, so any time of day is lost on the round trip.
            AppendSubNode(doc.DocumentElement, "StartDate", this.StartDate.ToString("yyyy-MM-dd"));
            AppendSubNode(doc.DocumentElement, "EndDate", this.EndDate.ToString("yyyy-MM-dd"));

            return doc;
        }

        public override  string ToString()
        {
            XmlDocument doc = this.ToXml();
            return doc.OuterXml;
        }

        public void FillFromXml(XmlDocument doc)
        {
            // Unknown elements are ignored and absent ones leave current values, so filling an
            // existing object merges into it.
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (string.Compare(node.Name, "Frequency", true) == 0)
                {
                    // Enum.Parse is case-sensitive here and throws on an unknown name; numeric
                    // text such as "1" is also accepted and maps to Weekly.
                    this.Frequency = (ScheduleFrequencies)Enum.Parse(typeof(ScheduleFrequencies) , node.InnerText );
                }
                else if (string.Compare(node.Name, "Daily", true) == 0)
                {
                    // A fresh instance is filled so no settings from the previous Daily survive.
                    this.Daily = new DailyFrequency();
                    this.Daily.FillFromXml(node );
                }
                else if (string.Compare(node.Name, "Monday", true) == 0)
                {
                    // Only "true" in any letter case gives true; any other text, including empty,
                    // gives false.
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
                    // Convert.ToInt32 throws on empty or non-numeric text, which stops the fill
                    // part-way and keeps the fields already set.
                    this.DayOfMonth = Convert.ToInt32(node.InnerText);
                }
                else if (string.Compare(node.Name, "StartDate", true) == 0)
                {
                    // Parsed with the current culture; ToXml writes the yyyy-MM-dd form.
                    this.StartDate = Convert.ToDateTime(node.InnerText);
                }
                else if (string.Compare(node.Name, "EndDate", true) == 0)
                {
                    this.EndDate = Convert.ToDateTime(node.InnerText);
                }
            }
        }

        public void FillFromXml(string xmlstr)
        {
            if (string.IsNullOrWhiteSpace(xmlstr))
                return;

            XmlDocument doc = new XmlDocument();
            // With no resolver, external references such as a DTD are not fetched while loading.
            doc.XmlResolver = null;
            doc.LoadXml(xmlstr);
            this.FillFromXml(doc);
        }

        /// <summary>
        /// Builds the text behind Description, with short time and date formats from the current
        /// culture; EndDate is not mentioned. For example, Monthly with DayOfMonth 15 and one run
        /// at 08:00 gives "Occurs every month on day 15 at 8:00 AM. Schedule will be used starting
        /// on ..." under en-US.
        /// </summary>
        private string GetDescription()
        {
            StringBuilder str = new StringBuilder();

            if (this.Frequency == ScheduleFrequencies.Daily)
            {
                if (this.Daily.OcurrsOnce )
                {
                    str.AppendFormat("Occurs every day at {0}. ", this.Daily.OcurrsOnceAt.ToShortTimeString()) ; 
                }
                else
                {
                    str.AppendFormat("Occurs every day every {0}  minute(s) between {1} and {2}." , this.Daily.OcurrsInterval , this.Daily.StartingAt.ToShortTimeString() , this.Daily.EndingAt.ToShortTimeString() ); 
                }
            }
            else if (this.Frequency == ScheduleFrequencies.Weekly)
            {
                str.Append( this.GetWeeksDescString()) ; 
            }
            else if (this.Frequency == ScheduleFrequencies.Monthly)
            {
                if (this.Daily.OcurrsOnce)
                {
                    str.AppendFormat("Occurs every month on day {0} at {1}. ", this.DayOfMonth , this.Daily.OcurrsOnceAt.ToShortTimeString()); 
                }
                else
                {
                    str.AppendFormat("Occurs every month on day {0} every {1} minute(s) between {2} and {3}. ", this.DayOfMonth , this.Daily.OcurrsInterval, this.Daily.StartingAt.ToShortTimeString(), this.Daily.EndingAt.ToShortTimeString());
                }
            }
             

            str.AppendFormat("Schedule will be used starting on {0}. " , this.StartDate.ToShortDateString()) ; 

            return str.ToString() ;
        }

        public string Description
        {
            get
            {
                return this.GetDescription();
            }
        }

        private string GetWeeksDescString()
        {
            // Days are listed Monday to Sunday and comma-joined, e.g. Monday and Friday give
            // "Monday, Friday"; with no day set the list is empty text.
            string arrstr = string.Empty;
            List<string> dwlist = new List<string>();

            if (this.Monday)
            {
                dwlist.Add("Monday");
            }
            if (this.Tuesday)
            {
                dwlist.Add("Tuesday");
            }
            if (this.Wednesday)
            {
                dwlist.Add("Wednesday");
            }
            if (this.Thursday)
            {
                dwlist.Add("Thursday");
            }
            if (this.Friday)
            {
                dwlist.Add("Friday");
            }
            if (this.Saturday)
            {
                dwlist.Add("Saturday");
            }
            if (this.Sunday)
            {
                dwlist.Add("Sunday");
            }

            arrstr = string.Join(", ", dwlist);
            if (this.Daily.OcurrsOnce)
            {
                return string.Format("Occurs every week on {0} at {1}. " , arrstr , this.Daily.OcurrsOnceAt.ToShortTimeString () ); 
            }
            else
            {
                return string.Format("Occurs every week on {0} every {1} minute(s) between {2} and {3}. ", arrstr, this.Daily.OcurrsInterval, this.Daily.StartingAt.ToShortTimeString(), this.Daily.EndingAt.ToShortTimeString());
            }
        }

        public bool TimeToExecute(DateTime lastexectime)
        {
            return TimeToExecute(this, lastexectime);
        }

        private static bool TimeToExecute(ScheduleItem sche, DateTime lastexectime)
        {
            // Today's date must fall between StartDate and EndDate, inclusive, before any other
            // test runs.
            DateTime today = DateTime.Today.Date;
            if (today < sche.StartDate.Date || today > sche.EndDate.Date)
                return false;

            // Stays true for Daily, so a daily schedule goes straight to the time-of-day check.
            bool isToday = true;
            if (sche.Frequency == ScheduleFrequencies.Weekly)
            {
                isToday = TimeToExecuteWeekly(sche);
            }
            else if (sche.Frequency == ScheduleFrequencies.Monthly)
            {
                isToday = TimeToExecuteMonthly(sche);
            }

            if (isToday)
            {
                return TimeToExecute(sche.Daily, lastexectime);
            }

            return false;
        }

        private static bool TimeToExecuteWeekly( ScheduleItem shce)
        {
            DayOfWeek day = DateTime.Today.DayOfWeek;
            switch (day)
            {
                case DayOfWeek.Monday:
                    return shce.Monday ;

                case DayOfWeek.Tuesday:
                    return shce.Tuesday ;

                case DayOfWeek.Wednesday:
                    return shce.Wednesday ;

                case DayOfWeek.Thursday:
                    return shce.Thursday ;

                case DayOfWeek.Friday:
                    return shce.Friday ;

                case DayOfWeek.Saturday:
                    return shce.Saturday ;

                case DayOfWeek.Sunday:
                    return shce.Sunday ;

                default:
                    return false;
            }
        }

        private static bool TimeToExecuteMonthly(ScheduleItem shce)
        {
            if (shce.DayOfMonth == DateTime.Today.Day)
            {
                return true;
            }
            else
            {
                // Example: DayOfMonth 31 fires on the 30th in a 30-day April, and on the 28th or
                // 29th in February.
                int days = DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month);
                return shce.DayOfMonth > days && DateTime.Today.Day == days;
            }
        }

        private static bool TimeToExecute(DailyFrequency daily, DateTime lastexectime)
        {
            DateTime now = DateTime.Now;
            if (daily.OcurrsOnce)
            {
                // The stored time is moved onto today's date, so only the hour, minute and second
                // of OcurrsOnceAt matter.
                DateTime ocurrAt = ConvertTimeToToday(daily.OcurrsOnceAt); 

                //since the time to execute are stored in seconds precision
                //we are allowed to check if the time is up to 60 seconds before
                //this is more accurate because the server thread may finish just before the execution time
                TimeSpan span = now - ocurrAt;
                // Due from the exact time until 60 seconds after it, and only if the last run was
                // before that time. With OcurrsOnceAt 08:00:00, a check at 08:00:30 after a run
                // yesterday returns true; a check at 08:00:50 after running at 08:00:30 returns
                // false. A caller polling less often than once a minute can miss the window.
                if (span.TotalSeconds >= 0 && span.TotalSeconds <= 60)
                {
                    return lastexectime < ocurrAt;
                }
                return false;
            }
            else
            {
                // Inside the window, the job is due once OcurrsInterval minutes have passed since
                // the last run. With an interval of 15 and a last run at 09:00, a check at 09:14
                // gives false and one at 09:15 gives true; DateTime.MinValue as the last run makes
                // it due at once.
                if (IsNowInSection(daily.StartingAt, daily.EndingAt))
                {
                    return (now - lastexectime).TotalMinutes >= (daily.OcurrsInterval);
                }
                return false;
            }
        }

        private static bool IsNowInSection(DateTime starttime, DateTime endtime)
        {
            //we supports the period goes across the midnight
            DateTime now = DateTime.Now;
            DateTime start = ConvertTimeToToday(starttime);
            DateTime end = ConvertTimeToToday(endtime);

            if (start < end)
            {
                return now >= start && now <= end;
            }
            else
            {
                // Here the window wraps past midnight: start 22:00 and end 06:00 accept 23:30 and
                // 03:00 but not 12:00. Equal start and end also take this branch, so the window
                // spans the whole day up to 23:59:59.
                DateTime todayend = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                DateTime todaybegin = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);

                return (now >= start && now <= todayend) || (now >= todaybegin && now <= end);
            }
        }

        private static DateTime ConvertTimeToToday(DateTime src)
        {
            // Keeps the time of day to the second and drops the source date and milliseconds.
            return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, src.Hour, src.Minute, src.Second);
        }

        
    }
}
