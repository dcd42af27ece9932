using System;
using System.Globalization;

namespace FI.FIC.FrsCalculator
{
    /// <summary>
    /// Turns a report period (from year/month to year/month) and a column's month offsets into
    /// the months the column reads, and into SQL conditions on the ledger's AYear/AMonth fields.
    /// Periods are written "yyyyMM".
    /// </summary>
    public class RptDateConvert
    {
        private readonly DateTime _From;
        private readonly DateTime _To;

        public RptDateConvert(int fromyear, int frommonth, int toyear, int tomonth)
        {
            _From = new DateTime(fromyear, frommonth, 1);
            _To = new DateTime(toyear, tomonth, 1);
            // The period always runs forwards.
            if (_To < _From)
            {
                DateTime t = _From;
                _From = _To;
                _To = t;
            }
        }

        /// <summary>
        /// "yyyyMM", e.g. 2024 and 3 give "202403".
        /// </summary>
        public static string ConvertYMString(int year, int month)
        {
            return year.ToString("0000") + month.ToString("00");
        }

        /// <summary>
        /// First day of the month that lies offset months from date (0 the same month, -1 the
        /// month before).
        /// </summary>
        public static DateTime GetBaseMonth(DateTime date, int offset)
        {
            return new DateTime(date.Year, date.Month, 1).AddMonths(offset);
        }

        /// <summary>
        /// "Jan" to "Dec".
        /// </summary>
        public static string GetShortMonthString(int month)
        {
            return CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedMonthName(month);
        }

        /// <summary>
        /// "January" to "December".
        /// </summary>
        public static string GetMonthString(int month)
        {
            return CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(month);
        }

        /// <summary>
        /// Month to date: from the period start shifted by basemonths to the period end shifted by
        /// basemonthsto. A one-month period with offsets -1 and -1 gives the month before.
        /// </summary>
        public void GetMTDDate(int basemonths, int basemonthsto, out int fromyear, out int frommonth, out int toyear, out int tomonth)
        {
            DateTime f = _From.AddMonths(basemonths);
            DateTime t = _To.AddMonths(basemonthsto);
            if (t < f)
            {
                DateTime x = f;
                f = t;
                t = x;
            }
            fromyear = f.Year;
            frommonth = f.Month;
            toyear = t.Year;
            tomonth = t.Month;
        }

        /// <summary>
        /// Year to date: January to the period end shifted by basemonths, in that year.
        /// </summary>
        public void GetYTDDate(int basemonths, out int fromyear, out int frommonth, out int toyear, out int tomonth)
        {
            DateTime t = _To.AddMonths(basemonths);
            fromyear = t.Year;
            frommonth = 1;
            toyear = t.Year;
            tomonth = t.Month;
        }

        /// <summary>
        /// Quarter to date: first month of the quarter to the period end shifted by basemonths.
        /// </summary>
        public void GetQTDDate(int basemonths, out int fromyear, out int frommonth, out int toyear, out int tomonth)
        {
            DateTime t = _To.AddMonths(basemonths);
            fromyear = t.Year;
            frommonth = (t.Month - 1) / 3 * 3 + 1;
            toyear = t.Year;
            tomonth = t.Month;
        }

        /// <summary>
        /// The months of GetMTDDate as a condition.
        /// </summary>
        public string GetMTDSQLCondition(int basemonths, int basemonthsto)
        {
            int fy, fm, ty, tm;
            GetMTDDate(basemonths, basemonthsto, out fy, out fm, out ty, out tm);
            return GetRangeCondition(fy, fm, ty, tm);
        }

        /// <summary>
        /// The YTD amount is kept on each month, so normally only the end month is read; when
        /// drilling down by period every month of the year so far is read.
        /// </summary>
        public string GetYTDSQLCondition(int basemonths, bool byperiod)
        {
            int fy, fm, ty, tm;
            GetYTDDate(basemonths, out fy, out fm, out ty, out tm);
            if (!byperiod)
            {
                fy = ty;
                fm = tm;
            }
            return GetRangeCondition(fy, fm, ty, tm);
        }

        public string GetQTDSQLCondition(int basemonths)
        {
            int fy, fm, ty, tm;
            GetQTDDate(basemonths, out fy, out fm, out ty, out tm);
            return GetRangeCondition(fy, fm, ty, tm);
        }

        private static string GetRangeCondition(int fromyear, int frommonth, int toyear, int tomonth)
        {
            if (fromyear == toyear && frommonth == tomonth)
            {
                return string.Format("(AYear={0} and AMonth={1})", fromyear, frommonth);
            }
            return string.Format("((AYear*100+AMonth)>={0} and (AYear*100+AMonth)<={1})",
                ConvertYMString(fromyear, frommonth), ConvertYMString(toyear, tomonth));
        }
    }
}
