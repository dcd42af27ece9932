/*
 * Builds column header text by replacing placeholder tokens in a column's title template with
 * company, date, department and location values, then tidies the rendered HtmlTable once it is
 * filled. GetColumnTitle drives the token pass. Each token is resolved by a helper that reads the
 * column's date type and filters, or the renderer's FromYear/FromMonth/ToYear/ToMonth range,
 * Departments, Locations and FiscalPeriodOffset. After rendering, DealUnderlingAndBlank walks the
 * table rows once: it collapses runs of empty blank rows, inserts placeholder parent rows so tree
 * levels have no gaps, marks frozen rows and columns, and records each original row's shown state.
 * HideCommentWithZeroLine then hides rows based on their parent rows, using the shared
 * hideRowCache, which it clears first and which GetRowIsHide fills as it recurses.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Data;
using Oracle.DataAccess.Client;
using System.Linq;
using System.Web.Script.Serialization;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Models.FRPT;

namespace FI.FIC.FrsCalculator
{
    /// <summary>
    /// 报表渲染
    /// </summary>

    public abstract partial class ReportRender
    {
        /// <summary>
        /// Empty string when no calculator is attached (_Calc is null), otherwise the calculator's
        /// user ID.
        /// </summary>
        protected string UserID
        {
            get
            {
                if(_Calc != null)
                    return _Calc.UserID;
                return "";
            }
        }

        #region 页面列的替换标记应用

        public string GetColumnTitle(ReportColumn col, int titleidx, string selectedDept, string selectedLoc, bool fromZALVITRA)
        {
            string title = col.Titles[titleidx];
            title = StringExtend.Replace(title, "@Company", GetCompanyString());
            title = StringExtend.Replace(title, "@Year", GetColumnTitleYear(col));
            title = StringExtend.Replace(title, "@Month", GetColumnTitleMonth(col));
            title = StringExtend.Replace(title, "@FYear", GetColumnTitleFYear(col));
            title = StringExtend.Replace(title, "@FMonth", GetColumnTitleFMonth(col));
            title = StringExtend.Replace(title, "@Period", GetColumnTitlePeriod(col));
            title = StringExtend.Replace(title, "@FPeriod", GetColumnTitleFPeriod(col));

            // Outside fromZALVITRA, numbers and names come from the column's DepartmentFilter or,
            // failing that, from the renderer's Departments list.
            if (!fromZALVITRA)
            {
                // @DepartmentNumber begins with @Department, so the longer token is replaced
                // first; if the replace matches substrings, the reverse order would leave "Number"
                // after a department name. The location pair below follows the same order.
                title = StringExtend.Replace(title, "@DepartmentNumber", GetColumnTitleDepartmentID(col));
                title = StringExtend.Replace(title, "@Department", GetColumnTitleDepartment(col));
            }
            else
            {
                // A non-blank selectedDept takes the number from the overload that reads the
                // renderer's Departments, while a blank one goes through the selectedDept
                // overload.
                if (!string.IsNullOrEmpty(selectedDept) && selectedDept.Trim() != "")
                {
                    title = StringExtend.Replace(title, "@DepartmentNumber", GetColumnTitleDepartmentID(col));
                }
                else
                {
                    title = StringExtend.Replace(title, "@DepartmentNumber", GetColumnTitleDepartmentID(col, selectedDept));
                }

                // Inside fromZALVITRA, the name always goes through selectedDept unless the column
                // carries its own filter.
                title = StringExtend.Replace(title, "@Department", GetColumnTitleDepartment(col, selectedDept));
            }

            if (!fromZALVITRA)
            {
                title = StringExtend.Replace(title, "@LocationNumber", GetColumnTitleLocationID(col));
                title = StringExtend.Replace(title, "@Location", GetColumnTitleLocation(col));
            }
            else
            {
                // Same split as for departments: a non-blank selectedLoc takes the number from the
                // renderer's Locations, and a blank one goes through the selectedLoc overload.
                if (!string.IsNullOrEmpty(selectedLoc) && selectedLoc.Trim() != "")
                {
                    title = StringExtend.Replace(title, "@LocationNumber", GetColumnTitleLocationID(col));
                }
                else
                {
                    title = StringExtend.Replace(title, "@LocationNumber", GetColumnTitleLocationID(col, selectedLoc));
                }
                title = StringExtend.Replace(title, "@Location", GetColumnTitleLocation(col, selectedLoc));

            }

            // Replaced last, with the viewer's local date from GetTodayString.
            title = StringExtend.Replace(title, "@Today", GetTodayString());
            return title;
        }

        /// <summary>
        /// The column's BranchFilter wins unless it is blank or the marker "NullForAuto"; otherwise
        /// the selected location IDs are expanded to leaf IDs. Both branches overwrite the initial
        /// "All". Trim is called on BranchFilter, so it must be non-null.
        /// </summary>
        private string GetColumnTitleLocationID(ReportColumn col, string selectedLoc)
        {
            string GetColumnTitleLocationID = "All";
            if (col.BranchFilter.Trim() != "" && col.BranchFilter.Trim() != "NullForAuto")
            {
                GetColumnTitleLocationID = col.BranchFilter.Trim();
            }
            else
            {
                GetColumnTitleLocationID = GetTitleLocationID(selectedLoc);
            }

            return GetColumnTitleLocationID;
        }

        /// <summary>
        /// Entries are split on commas but not trimmed, so each piece reaches the tree lookup as
        /// written. A null or blank selectedLoc gives an empty list, which GetLeafNodeLocationID
        /// turns into "" and this method into "All".
        /// </summary>
        private string GetTitleLocationID(string selectedLoc)
        {
            List<string> pidList = new List<string>();
            if (!string.IsNullOrEmpty(selectedLoc) && selectedLoc.Trim() != "")
            {
                pidList = new List<string>(selectedLoc.Split(','));
            }

            string retString = GetLeafNodeLocationID(pidList);
            if (retString == "")
            {
                retString = "All";
            }
            return retString;
        }

        /// <summary>
        /// Same filter rule as the ID overload, but returns display names from
        /// FRPTService.GetLocationName. A column filter is looked up as one whole ID, while the
        /// selection is split and each part is looked up separately.
        /// </summary>
        private string GetColumnTitleLocation(ReportColumn col, string selectedLoc)
        {
            string GetColumnTitleLocation = "All";
            if (col.BranchFilter.Trim() != "" && col.BranchFilter.Trim() != "NullForAuto")
            {
                GetColumnTitleLocation = FRPTService.GetLocationName(col.BranchFilter.Trim());
            }
            else
            {
                GetColumnTitleLocation = GetTitleLocation(selectedLoc);
            }
            return GetColumnTitleLocation;
        }

        /// <summary>
        /// A null selectedLoc is treated as empty. Blank entries are skipped, and if
        /// none remain the result is "All".
        /// </summary>
        private string GetTitleLocation(string selectedLoc)
        {
            string retString = "";
            string[] locations = (selectedLoc ?? "").Split(',');
            foreach (string id in locations)
            {
                if (id.Trim() != "")
                {
                    retString += "," + FRPTService.GetLocationName(id.Trim());
                }
            }

            if (retString != "")
            {
                // Drops the comma added before the first name; for example, IDs 5 and 7 give their
                // two names joined by one comma.
                return retString.Substring(1);
            }

            return "All";
        }

        /// <summary>
        /// Department counterpart of the location ID overload: a non-blank DepartmentFilter other
        /// than "NullForAuto" is returned as is, otherwise the selection is expanded to leaf
        /// department IDs.
        /// </summary>
        private string GetColumnTitleDepartmentID(ReportColumn col, string selectedDept)
        {
            string ColumnTitleDepartmentID = "All";
            if (col.DepartmentFilter.Trim() != "" && col.DepartmentFilter.Trim() != "NullForAuto")
            {
                ColumnTitleDepartmentID = col.DepartmentFilter.Trim();
            }
            else
            {
                ColumnTitleDepartmentID = GetTitleDepartmentID(selectedDept);
            }
            return ColumnTitleDepartmentID;
        }

        /// <summary>
        /// Same shape as GetTitleLocationID but over the department tree; a null or blank selection
        /// yields "All".
        /// </summary>
        private string GetTitleDepartmentID(string selectedDept)
        {
            List<string> pidList = new List<string>();
            if (!string.IsNullOrEmpty(selectedDept) && selectedDept.Trim() != "")
            {
                pidList = new List<string>(selectedDept.Split(','));
            }
            string retString = GetLeafNodeDepartmentID(pidList);
            if (retString == "")
            {
                retString = "All";
            }
            return retString;
        }

        /// <summary>
        /// Display-name counterpart of the department ID overload. Unlike the ID tokens, names are
        /// not expanded to child departments; each listed ID maps to one name.
        /// </summary>
        private string GetColumnTitleDepartment(ReportColumn col, string selectedDept)
        {
            string GetColumnTitleDepartment = "All";
            if (col.DepartmentFilter.Trim() != "" && col.DepartmentFilter.Trim() != "NullForAuto")
            {
                GetColumnTitleDepartment = FRPTService.GetDepartmentName(col.DepartmentFilter.Trim());
            }
            else
            {
                GetColumnTitleDepartment = GetTitleDepartment(selectedDept);
            }
            return GetColumnTitleDepartment;
        }

        /// <summary>
        /// Each non-blank trimmed ID gives one name, joined with commas. For "5, ,7" the blank
        /// middle entry is skipped, and a null or all-blank input yields "All".
        /// </summary>
        private string GetTitleDepartment(string selectedDept)
        {
            string retString = "";
            string[] departments = (selectedDept ?? "").Split(',');
            foreach (string id in departments)
            {
                if (id.Trim() != "")
                {
                    retString += "," + FRPTService.GetDepartmentName(id.Trim());
                }
            }

            if (retString != "")
            {
                return retString.Substring(1);
            }

            return "All";
        }

        /// <summary>
        /// Calendar year of the report's end month after shifting back FiscalPeriodOffset months.
        /// For example, ToMonth 2 with an offset of 3 lands on month 11 of the previous year, so
        /// ToYear - 1 is printed; a negative offset shifts forward.
        /// </summary>
        private string GetTitleYear()
        {
            //获取截至月份
            int year = ToYear;
            int month = ToMonth;
            DateTime dt = new DateTime(year, month, 1);
            dt = dt.AddMonths(-1 * ReportRender.FiscalPeriodOffset);
            return dt.Year.ToString();
        }

        /// <summary>
        /// Same shift as GetTitleYear, but returns the month as RptDateConvert.GetShortMonthString
        /// formats it.
        /// </summary>
        private string GetTitleMonth()
        {
            //获取截至月份
            int year = ToYear;
            int month = ToMonth;
            DateTime dt = new DateTime(year, month, 1);
            dt = dt.AddMonths(-1 * ReportRender.FiscalPeriodOffset);
            return string.Format("{0}", RptDateConvert.GetShortMonthString(dt.Month));
        }

        /// <summary>
        /// Unshifted end period as the year followed by a two-digit month, so ToMonth 3 appends
        /// "03". GetTitleFMonth below leaves the month unpadded.
        /// </summary>
        private string GetTitleFYear()
        {
            int year = ToYear;
            int month = ToMonth;
            return year.ToString() + month.ToString().PadLeft(2, '0');
        }

        private string GetTitleFMonth()
        {
            int month = ToMonth;
            return month.ToString();
        }

        /// <summary>
        /// Both ends of the report range are shifted back by FiscalPeriodOffset and printed as
        /// month/year without zero padding. A range is shown only when the shifted months differ;
        /// for example, months 4 to 6 of one year with offset 3 print as "1/year - 3/year".
        /// </summary>
        private string GetTitlePeriod()
        {
            DateTime dtfrom = new DateTime(FromYear, FromMonth, 1);
            DateTime dtto = new DateTime(ToYear, ToMonth, 1);
            dtfrom = dtfrom.AddMonths(-1 * ReportRender.FiscalPeriodOffset);
            dtto = dtto.AddMonths(-1 * ReportRender.FiscalPeriodOffset);
            if (dtfrom.Year == dtto.Year && dtfrom.Month == dtto.Month)
            {
                return string.Format("{0}/{1}", dtfrom.Month, dtfrom.Year);
            }
            else
            {
                return string.Format("{0}/{1} - {2}/{3}", dtfrom.Month, dtfrom.Year, dtto.Month, dtto.Year);
            }

        }

        /// <summary>
        /// Unshifted counterpart of GetTitlePeriod, comparing the raw From and To values.
        /// </summary>
        private string GetTitleFPeriod()
        {
            if (FromYear == ToYear && FromMonth == ToMonth)
            {
                return string.Format("{0}/{1}", FromMonth, FromYear);
            }
            else
            {
                return string.Format("{0}/{1} - {2}/{3}", FromMonth, FromYear, ToMonth, ToYear);
            }

        }

        /// <summary>
        /// Uses the column's own range from GetColDate and reads its end string as four characters
        /// of year, then two of month. This parsing depends on RptDateConvert.ConvertYMString
        /// producing that layout. The month is shifted back by FiscalPeriodOffset before the year
        /// is taken.
        /// </summary>
        private string GetColumnTitleYear(ReportColumn col)
        {
            //获取截至月份
            string fromym, toym;
            GetColDate(col, out fromym, out toym);
            int tyear = Convert.ToInt32(toym.Substring(0, 4));
            int tmonth = Convert.ToInt32(toym.Substring(4, 2));
            DateTime dt = new DateTime(tyear, tmonth, 1);
            dt = dt.AddMonths(-1 * ReportRender.FiscalPeriodOffset);
            return dt.Year.ToString();
        }

        /// <summary>
        /// Chooses the column's range by type: QTD and YTD use only BaseMonths, and every other
        /// type is treated as MTD and also uses BaseMonthsTo. Only the end month feeds the result,
        /// shifted by FiscalPeriodOffset and formatted short.
        /// </summary>
        private string GetColumnTitleMonth(ReportColumn col)
        {
            RptDateConvert dc = new RptDateConvert(FromYear, FromMonth, ToYear, ToMonth);
            int fromyear, frommonth, toyear, tomonth;
            if (col.ColumnType == RPTColumnType.QTD)
            {
                dc.GetQTDDate(col.BaseMonths, out fromyear, out frommonth, out toyear, out tomonth);
            }
            else if (col.ColumnType == RPTColumnType.YTD)
            {
                dc.GetYTDDate(col.BaseMonths, out fromyear, out frommonth, out toyear, out tomonth);
                frommonth = 1;
            }
            else
            {
                dc.GetMTDDate(col.BaseMonths, col.BaseMonthsTo, out fromyear, out frommonth, out toyear, out tomonth);
            }

            DateTime dt = new DateTime(toyear, tomonth, 1);
            dt = dt.AddMonths(-1 * ReportRender.FiscalPeriodOffset);
            return string.Format("{0}", RptDateConvert.GetShortMonthString(dt.Month));
        }

        /// <summary>
        /// End year of the column's range without the fiscal shift, taken from the year-month
        /// string.
        /// </summary>
        private string GetColumnTitleFYear(ReportColumn col)
        {
            string fromym, toym;
            GetColDate(col, out fromym, out toym);
            return toym.Substring(0, 4);
        }

        /// <summary>
        /// Same range choice as GetColumnTitleMonth, returning the unshifted end month as a plain
        /// number, so month 3 gives "3", not "03".
        /// </summary>
        private string GetColumnTitleFMonth(ReportColumn col)
        {
            RptDateConvert dc = new RptDateConvert(FromYear, FromMonth, ToYear, ToMonth);
            int fromyear, frommonth, toyear, tomonth;
            if (col.ColumnType == RPTColumnType.QTD)
            {
                dc.GetQTDDate(col.BaseMonths, out fromyear, out frommonth, out toyear, out tomonth);
            }
            else if (col.ColumnType == RPTColumnType.YTD)
            {
                dc.GetYTDDate(col.BaseMonths, out fromyear, out frommonth, out toyear, out tomonth);
                frommonth = 1;
            }
            else
            {
                dc.GetMTDDate(col.BaseMonths, col.BaseMonthsTo, out fromyear, out frommonth, out toyear, out tomonth);
            }
            return tomonth.ToString();
        }

        /// <summary>
        /// QTD and MTD columns print "from - to" when the shifted start and end months differ, and
        /// a single month/year when they match.
        /// </summary>
        private string GetColumnTitlePeriod(ReportColumn col)
        {
            RptDateConvert dc = new RptDateConvert(FromYear, FromMonth, ToYear, ToMonth);
            int fromyear, frommonth, toyear, tomonth;
            if (col.ColumnType == RPTColumnType.QTD)
            {
                dc.GetQTDDate(col.BaseMonths, out fromyear, out frommonth, out toyear, out tomonth);
            }
            else if (col.ColumnType == RPTColumnType.YTD)
            {
                // Moving the start onto the end makes a YTD column always print a single month,
                // the end of its year-to-date span.
                dc.GetYTDDate(col.BaseMonths, out fromyear, out frommonth, out toyear, out tomonth);
                fromyear = toyear;
                frommonth = tomonth;
            }
            else
            {
                dc.GetMTDDate(col.BaseMonths, col.BaseMonthsTo, out fromyear, out frommonth, out toyear, out tomonth);
            }
            // Both ends are shifted by the same offset, so shifting does not change whether they
            // are equal; it only changes the months and years printed.
            DateTime dtfrom = new DateTime(fromyear, frommonth, 1);
            DateTime dtto = new DateTime(toyear, tomonth, 1);
            dtfrom = dtfrom.AddMonths(-1 * ReportRender.FiscalPeriodOffset);
            dtto = dtto.AddMonths(-1 * ReportRender.FiscalPeriodOffset);
            if (dtfrom.Year == dtto.Year && dtfrom.Month == dtto.Month)
            {
                return string.Format("{0}/{1}", dtfrom.Month, dtfrom.Year);
            }
            else
            {
                return string.Format("{0}/{1} - {2}/{3}", dtfrom.Month, dtfrom.Year, dtto.Month, dtto.Year);
            }
        }

        /// <summary>
        /// Same range choice as GetColumnTitlePeriod, including a YTD column collapsing to its end
        /// month, but printed without the fiscal shift.
        /// </summary>
        private string GetColumnTitleFPeriod(ReportColumn col)
        {
            RptDateConvert dc = new RptDateConvert(FromYear, FromMonth, ToYear, ToMonth);
            int fromyear, frommonth, toyear, tomonth;
            if (col.ColumnType == RPTColumnType.QTD)
            {
                dc.GetQTDDate(col.BaseMonths, out fromyear, out frommonth, out toyear, out tomonth);
            }
            else if (col.ColumnType == RPTColumnType.YTD)
            {
                dc.GetYTDDate(col.BaseMonths, out fromyear, out frommonth, out toyear, out tomonth);
                fromyear = toyear;
                frommonth = tomonth;
            }
            else
            {
                dc.GetMTDDate(col.BaseMonths, col.BaseMonthsTo, out fromyear, out frommonth, out toyear, out tomonth);
            }
            if (fromyear == toyear && frommonth == tomonth)
            {
                return string.Format("{0}/{1}", frommonth, fromyear);
            }
            else
            {
                return string.Format("{0}/{1} - {2}/{3}", frommonth, fromyear, tomonth, toyear);
            }
        }

        /// <summary>
        /// Variant used outside fromZALVITRA: the column's DepartmentFilter, or the leaf IDs under
        /// the renderer's Departments list.
        /// </summary>
        private string GetColumnTitleDepartmentID(ReportColumn col)
        {
            string ColumnTitleDepartmentID = "All";
            if (col.DepartmentFilter.Trim() != "" && col.DepartmentFilter.Trim() != "NullForAuto")
            {
                ColumnTitleDepartmentID = col.DepartmentFilter.Trim();
            }
            else
            {
                ColumnTitleDepartmentID = GetTitleDepartmentID();
            }
            return ColumnTitleDepartmentID;
        }

        /// <summary>
        /// Location counterpart of the parameterless department ID variant, falling back to the
        /// leaf IDs under the renderer's Locations list.
        /// </summary>
        private string GetColumnTitleLocationID(ReportColumn col)
        {
            string GetColumnTitleLocationID = "All";
            if (col.BranchFilter.Trim() != "" && col.BranchFilter.Trim() != "NullForAuto")
            {
                GetColumnTitleLocationID = col.BranchFilter.Trim();
            }
            else
            {
                GetColumnTitleLocationID = GetTitleLocationID();
            }

            return GetColumnTitleLocationID;
        }

        /// <summary>
        /// The column's filter name, or the comma-joined names of the renderer's Departments, or
        /// "All".
        /// </summary>
        private string GetColumnTitleDepartment(ReportColumn col)
        {
            string GetColumnTitleDepartment = "All";
            if (col.DepartmentFilter.Trim() != "" && col.DepartmentFilter.Trim() != "NullForAuto")
            {
                GetColumnTitleDepartment = FRPTService.GetDepartmentName(col.DepartmentFilter.Trim());
            }
            else
            {
                GetColumnTitleDepartment = GetTitleDepartment();
            }
            return GetColumnTitleDepartment;
        }

        /// <summary>
        /// The column's filter name, or the comma-joined names of the renderer's Locations, or
        /// "All".
        /// </summary>
        private string GetColumnTitleLocation(ReportColumn col)
        {
            string GetColumnTitleLocation = "All";
            if (col.BranchFilter.Trim() != "" && col.BranchFilter.Trim() != "NullForAuto")
            {
                GetColumnTitleLocation = FRPTService.GetLocationName(col.BranchFilter.Trim());
            }
            else
            {
                GetColumnTitleLocation = GetTitleLocation();
            }
            return GetColumnTitleLocation;
        }

        /// <summary>
        /// Computes the column's start and end from the renderer's range and the column's
        /// BaseMonths, plus BaseMonthsTo for types other than QTD and YTD. The results come from
        /// RptDateConvert.ConvertYMString, which the title helpers read as a four-digit year
        /// followed by a two-digit month.
        /// </summary>
        protected void GetColDate(ReportColumn col, out string fromym, out string toym)
        {
            //获取日期范围
            RptDateConvert dc = new RptDateConvert(FromYear, FromMonth, ToYear, ToMonth);
            int fromyear, frommonth, toyear, tomonth;
            if (col.ColumnType == RPTColumnType.YTD)
            {
                dc.GetYTDDate(col.BaseMonths, out fromyear, out frommonth, out toyear, out tomonth);
            }
            else if (col.ColumnType == RPTColumnType.QTD)
            {
                dc.GetQTDDate(col.BaseMonths, out fromyear, out frommonth, out toyear, out tomonth);
            }
            else
            {
                dc.GetMTDDate(col.BaseMonths, col.BaseMonthsTo, out fromyear, out frommonth, out toyear, out tomonth);
            }

            fromym = RptDateConvert.ConvertYMString(fromyear, frommonth);

            toym = RptDateConvert.ConvertYMString(toyear, tomonth);
        }

        /// <summary>
        /// Leaf IDs under Departments, or "All" when the list is null, empty or expands to nothing.
        /// </summary>
        private string GetTitleDepartmentID()
        {
            string retString = GetLeafNodeDepartmentID(Departments);
            if (retString == "")
            {
                retString = "All";
            }
            return retString;
        }

        /// <summary>
        /// For each parent ID, loads that node's subtree and keeps the rows that no row in the same
        /// table names as PID, i.e. the leaves. For example, a subtree A with children B and C,
        /// where C has child D, yields "B,D". A null or empty list returns "", which callers turn
        /// into "All".
        /// </summary>
        private string GetLeafNodeDepartmentID(List<string> pidList)
        {

            if (pidList == null || pidList.Count <= 0)
            {
                return "";
            }

            string ids = "";
            foreach (string pid in pidList)
            {
                // A null table from the service skips that parent without affecting the others.
                DataTable dt = FRPTService.GetDepartmentsTreeDataWithAllChild(pid);
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Wrapping both the collected list and the candidate in commas makes the
                        // duplicate test match whole IDs only, so "1" is not found inside ",12".
                        // This keeps a leaf reached from two overlapping parents from appearing
                        // twice. The filter quotes the ID, so PID is compared as a string.
                        if (dt.Select("PID='" + dr["ID"].ToString() + "'").Length == 0 && (ids + ",").IndexOf("," + dr["ID"].ToString() + ",") < 0)
                        {
                            ids += "," + dr["ID"].ToString();
                        }
                    }
                }
            }
            // IDs are gathered with a leading comma, which is dropped here.
            if (!string.IsNullOrEmpty(ids))
            {
                ids = ids.Substring(1);
            }
            return ids;
        }

        /// <summary>
        /// Leaf IDs under Locations, or "All" when the list is null, empty or expands to nothing.
        /// </summary>
        private string GetTitleLocationID()
        {
            string retString = GetLeafNodeLocationID(Locations);
            if (retString == "")
            {
                retString = "All";
            }
            return retString;
        }

        /// <summary>
        /// Same leaf-collection rule as GetLeafNodeDepartmentID, over the location tree returned by
        /// GetLocationsTreeDataWithAllChild.
        /// </summary>
        private string GetLeafNodeLocationID(List<string> pidList)
        {

            if (pidList == null || pidList.Count <= 0)
            {
                return "";
            }

            string ids = "";
            foreach (string pid in pidList)
            {
                DataTable dt = FRPTService.GetLocationsTreeDataWithAllChild(pid);
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (dt.Select("PID='" + dr["ID"].ToString() + "'").Length == 0 && (ids + ",").IndexOf("," + dr["ID"].ToString() + ",") < 0)
                        {
                            ids += "," + dr["ID"].ToString();
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(ids))
            {
                ids = ids.Substring(1);
            }

            return ids;
        }

        /// <summary>
        /// Each non-blank entry of Departments gives one name, joined with commas. The IDs are
        /// looked up directly and not expanded to their children.
        /// </summary>
        private string GetTitleDepartment()
        {
            string retString = "";
            foreach (string id in Departments)
            {
                if (id.Trim() != "")
                {
                    retString += "," + FRPTService.GetDepartmentName(id.Trim());
                }
            }

            if (retString != "")
            {
                return retString.Substring(1);
            }

            return "All";
        }

        /// <summary>
        /// Same as GetTitleDepartment, over Locations and location names.
        /// </summary>
        private string GetTitleLocation()
        {
            string retString = "";
            foreach (string id in Locations)
            {
                if (id.Trim() != "")
                {
                    retString += "," + FRPTService.GetLocationName(id.Trim());
                }
            }

            if (retString != "")
            {
                return retString.Substring(1);
            }

            return "All";
        }

        private string GetTodayString()
        {
            // The current UTC time is shifted by TimeZoneOffset minutes, which is
            // subtracted, to get the viewer's date.
            DateTime dt = DateTime.UtcNow;
            dt = dt.AddMinutes(-1 * TimeZoneOffset);
            // With a TimeZoneOffset of -480, for example, the UTC time moves eight hours forward
            // before the date is read, which can change the day. The result is the month string,
            // the unpadded day, a comma and the year.
            string month = RptDateConvert.GetMonthString(dt.Month);
            return string.Format("{0} {1}, {2}", month, dt.Day, dt.Year);
        }
        /// <summary>
        /// Prints day 1, or the last day of the month when isFirstDay is false. DaysInMonth handles
        /// leap years, so month 2 gives 28 or 29.
        /// </summary>
        private static string GetDateString(int year, int month, bool isFirstDay)
        {
            string monthstr = RptDateConvert.GetMonthString(month);
            int day = 1;
            if (!isFirstDay)
            {
                day = DateTime.DaysInMonth(year, month);
            }
            return string.Format("{0} {1}, {2}", monthstr, day, year);
        }
        /// <summary>
        /// A single-month range prints only that month's last day. Otherwise the start is always
        /// day 1 of the from month and the end is the last day of the to month.
        /// </summary>
        private static string GetDateString(int fromyear, int frommonth, int toyear, int tomonth)
        {
            if (fromyear == toyear && frommonth == tomonth)
            {
                return GetDateString(fromyear, frommonth, false);
            }
            string frommonthstr = RptDateConvert.GetMonthString(frommonth);
            string tomonthstr = RptDateConvert.GetMonthString(tomonth);
            return string.Format("{0} 1, {1} - {2} {3}, {4}", frommonthstr, fromyear, tomonthstr, DateTime.DaysInMonth(toyear, tomonth), toyear);
        }

        #endregion

        #region show
        #region AfterLoaded

        /// <summary>
        /// Tree view, fixed rows and fixed columns share one rule: allowed while the report has no
        /// more rows than MaxReportRowCanNotUseFixedAndTree, so a count equal to the limit is still
        /// allowed.
        /// </summary>
        private bool AllowTreeView()
        {
            if (_Report.Rows.Count > MaxReportRowCanNotUseFixedAndTree)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same row limit as AllowTreeView.
        /// </summary>
        private bool AllowFixedRows()
        {
            if (_Report.Rows.Count > MaxReportRowCanNotUseFixedAndTree)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same row limit as AllowTreeView.
        /// </summary>
        private bool AllowFixedCols()
        {
            if (_Report.Rows.Count > MaxReportRowCanNotUseFixedAndTree)
            {
                return false;
            }
            return true;
        }

        //rptTableRowDic记录rptTable.Rows索引不等于 RowIndex

        protected int DealUnderlingAndBlank(HtmlTable rptTable, int fixedCols, ref int fixedRows, bool showTree, List<HideRow> HideRowList, Dictionary<int, int> rptTableRowDic)
        {
            // Walks rptTable once. Rows may be inserted before the current one, so RowIndex is
            // advanced past each insert and then lands on the next original row. maxTreeWidth ends
            // as the widest tree cell set by SetTreeExpand, and stays 0 when no tree cell is
            // expanded.
            int maxTreeWidth = 0;
            // Holds whether the last row not hidden by the blank-row rule was an empty blank row.
            // It controls whether the current empty blank row may be hidden.
            bool isblankrowhide = false;//空行前一行是否为0行
            int w;
            bool isBlankRowNeedHide = false;
            bool rowcaption;
            int RowIndex = 0;
            // Gets one entry per row present before any inserts, in table order, true when shown.
            // Inserted placeholder rows get no entry.
            List<bool> rowdisplaylist = new List<bool>();
            // Maps each tree level to the most recent row seen at it, so the current row's parent
            // is found at level lv - 1.
            Dictionary<int, HtmlTableRow> lastRow = new Dictionary<int, HtmlTableRow>();

            while (RowIndex < rptTable.Rows.Count)
            {
                bool showrow = true;
                HtmlTableRow row = rptTable.Rows[RowIndex];
                isBlankRowNeedHide = false;
                rowcaption = false;

                if (row.Style["visibility"] == "hidden")
                    showrow = false;
                // In tree mode, blank rows already flagged hidden (HD "1") are not re-examined.
                // Otherwise a blank row counts as empty only if every cell is empty.
                if (row.Attributes["IsBlankRow"] == "1")//空行
                {
                    if (!_Report.UseTreeView || !showTree || row.Cells[0].Attributes["HD"] != "1")
                    {
                        //判断空行
                        isBlankRowNeedHide = true;
                        foreach (HtmlTableCell cell in row.Cells)
                        {
                            // A cell holding only whitespace or &nbsp; counts as empty.
                            if (cell.InnerHtml.Trim().Replace("&nbsp;", "") != "")
                            {
                                isBlankRowNeedHide = false;
                                break;
                            }
                        }
                        // With HideZeroLineItems on, three empty blank rows in a row play out as
                        // follows: the first stays visible and sets isblankrowhide, and the second
                        // and third are hidden. rowcaption keeps the hidden ones from resetting
                        // the flag.
                        if (_Report.HideZeroLineItems && isblankrowhide && isBlankRowNeedHide)//hide
                        {
                            row.Style["visibility"] = "hidden";
                            row.Style["display"] = "none";
                            showrow = false;
                            if (_Report.UseTreeView && showTree)
                            {
                                row.Cells[0].Attributes["HD"] = "1";
                            }
                            rowcaption = true;
                        }
                    }
                }
                // Only rows whose first cell carries an LV level take part in tree handling.
                if (_Report.UseTreeView && showTree && row.Cells[0].Attributes["LV"] != null)
                {
                    int lv = Convert.ToInt32(row.Cells[0].Attributes["LV"]);//当前行 level
                    int lastlv = lv - 1;//上一层的level
                    bool hide = row.Cells[0].Attributes["HD"] == "1";//当前行是否隐藏
                    int clv = 0;
                    // clv is the LV stored on the recorded level lv - 1 row, or 0 when there is
                    // none. Level-0 rows never pass lv > clv, and a deeper row with a real parent
                    // at lv - 1 always does.
                    if (lastRow.ContainsKey(lastlv))
                    {
                        clv = Convert.ToInt32(lastRow[lastlv].Cells[0].Attributes["LV"]);//上一行层级
                    }
                    if (lv > clv)
                    {
                        #region
                        // With no parent recorded, a level-0 placeholder row is inserted as root.
                        // It copies the current row's hidden state and gets the same frozen
                        // styling through SetFixed.
                        if (!lastRow.ContainsKey(lastlv))
                        {
                            HtmlTableRow tmp = AddBlankRow(0, hide);
                            rptTable.Rows.Insert(RowIndex, tmp);
                            SetFixed(tmp, fixedCols, ref fixedRows);
                            RowIndex++;

                            lastRow[lastlv] = tmp;
                        }
                        // Gives the parent cell its expand icon and indentation; later children of
                        // the same parent only recompute the width.
                        w = SetTreeExpand(lastRow[lastlv].Cells[0]);
                        if (w > maxTreeWidth)
                            maxTreeWidth = w;

                        // Fills the levels between the parent and the current row with
                        // placeholders. For example, a first row at level 3 with no level-2 row
                        // seen gets a level-0 root, then level-1 and level-2 placeholders, and the
                        // level-2 one becomes its parent. The loop runs zero times when the real
                        // parent sits at lv - 1.
                        for (int i = clv + 1; i < lv; i++)
                        {
                            HtmlTableRow p = AddBlankRow(i, hide);
                            w = SetTreeExpand(p.Cells[0]);
                            if (w > maxTreeWidth)
                                maxTreeWidth = w;

                            rptTable.Rows.Insert(RowIndex, p);
                            SetFixed(p, fixedCols, ref fixedRows);
                            RowIndex++;

                            lastRow[lastlv] = p;

                        }

                        // A child of a hidden parent is hidden too and flagged HD "1", so its own
                        // children are hidden in turn.
                        if (lastRow[lastlv].Cells[0].Attributes["HD"] == "1")
                        {
                            showrow = false;
                            row.Style["visibility"] = "hidden";
                            row.Style["display"] = "none";
                            row.Cells[0].Attributes["HD"] = "1";
                        }
                        #endregion
                    }
                    // Recorded after the gap handling, so later rows at lv + 1 find this row as
                    // their parent.
                    lastRow[lv] = row;
                }

                // Original rows receive frozen styling here only when showTree is set; inserted
                // rows always receive it.
                if (showTree)
                {
                    SetFixed(row, fixedCols, ref fixedRows);
                }
                // Rows hidden by the blank-row rule leave the flag as it was, so a run of empty
                // blank rows keeps counting as one run.
                if (!rowcaption)
                {
                    isblankrowhide = isBlankRowNeedHide;//是否空行
                }
                RowIndex++;

                rowdisplaylist.Add(showrow);

            }

            // Runs after the walk, once every original row's shown state is known.
            HideCommentWithZeroLine(rptTable, HideRowList, rowdisplaylist, rptTableRowDic);
            return maxTreeWidth;
        }

        /// <summary>
        /// Builds a one-cell placeholder row with level lev, ST "0", HD mirroring hide, and a new
        /// GUID as its urid. A hidden placeholder gets both visibility hidden and display none,
        /// like rows hidden elsewhere.
        /// </summary>
        private HtmlTableRow AddBlankRow(int lev, bool hide)
        {
            HtmlTableRow row = new HtmlTableRow();
            row.Attributes["urid"] = Guid.NewGuid().ToString();
            HtmlTableCell hc = new HtmlTableCell();
            hc.Attributes.Add("LV", lev.ToString());
            hc.Attributes.Add("ST", "0");
            if (hide)
            {
                row.Style["visibility"] = "hidden";
                row.Style["display"] = "none";
                hc.Attributes.Add("HD", "1");
            }
            else
            {
                hc.Attributes.Add("HD", "0");
            }
            row.Cells.Add(hc);
            row.Style.Add("height", "17px");
            return row;
        }

        /// <summary>
        /// fixedRows counts the visible rows still to freeze at the top and is shared by ref, so
        /// calls must follow table order. Hidden rows inside the frozen region are styled but not
        /// counted, and hidden rows after it get no styling at all.
        /// </summary>
        private void SetFixed(HtmlTableRow row, int fixedCols, ref int fixedRows)
        {
            if (row.Style["display"] == "none" && fixedRows == 0)
            {
                return;
            }
            if (fixedRows > 0)
            {
                row.CssClass("noScrollCol");
                if (row.Style["display"] != "none")
                {
                    fixedRows--;
                }
            }
            // Fixed-column styling covers the first fixedCols cells, plus one in tree mode for the
            // tree cell. A fixedCols of 0 or less ends the method here.
            int cols = fixedCols;
            if (cols <= 0)
                return;
            if (_Report.UseTreeView)
            {
                cols++;
            }
            foreach (HtmlTableCell cell in row.Cells)
            {
                if (cols <= 0)
                    break;
                int columnCount = Report.ActualDisplayColumnCount;
                if (Report.UseTreeView)
                {
                    columnCount++;
                }
                // A cell spanning the whole display width (ActualDisplayColumnCount, plus one in
                // tree mode) is left unmarked but still uses up one of the fixed-column slots.
                if (cell.ColSpan != columnCount)
                {
                    cell.CssClass("noScrollRow");
                    if (fixedRows > 0)
                    {
                        cell.AddCssClass(" noScrollRowCol");
                    }
                }
                cols--;
            }
        }

        /// <summary>
        /// The indent is 16 px per level minus one. For example, LV 2 gives a 31 px icon margin and
        /// a 47 px cell width, and LV 0 gives 0 and 16.
        /// </summary>
        private int SetTreeExpand(HtmlTableCell cell)
        {
            int width = 16 * Convert.ToInt32(cell.Attributes["LV"]);
            if (width > 0)
            {
                width--;
            }
            // Only a cell with no child controls gets the icon, so repeated calls for the same
            // parent never add a second one.
            if (cell.Controls.Count == 0)
            {
                HtmlGenericControl expand = new HtmlGenericControl("i");
                expand.Attributes.Add("EP", "1");
                expand.Attributes.Add("class", "fa fa-minus");
                expand.InnerText = "\uf147";
                expand.Style.Add("margin-left", width.ToString() + "px");
                cell.Controls.Add(expand);
            }
            width += 16;
            cell.Width = width.ToString();
            return width;
        }
        #endregion
        /// <summary>
        /// In tree mode, hideRowCache is first filled by walking rows top to bottom. Entries for
        /// rows with a RowParent are then dropped, so the second loop recomputes those rows while
        /// reusing results for rows without one. That loop hides each non-Total row GetRowIsHide
        /// reports, mapping the row's Index to a table row through rptTableRowDic. Total rows are
        /// never hidden here.
        /// </summary>
        private void HideCommentWithZeroLine(HtmlTable rptTable, List<HideRow> hideRowList, List<bool> rowdisplaylist, Dictionary<int, int> rptTableRowDic)
        {
            // Cleared so results from an earlier call do not carry over.
            hideRowCache.Clear();
            if (_Report.UseTreeView)
            {
                Dictionary<int, HideRow> lastrow = new Dictionary<int, HideRow>();
                for (int i = 0; i < hideRowList.Count; i++)
                {
                    HideRow hideRow = hideRowList[i];
                    if (hideRow.Type != RPTRowType.Total)
                    {
                        int lastlv = hideRow.Level - 1;
                        int lv = 0;
                        if (lastrow.ContainsKey(lastlv))
                        {
                            lv = lastrow[lastlv].Level;
                        }
                        // When a row at the level above has already been seen and is cached as
                        // hidden, this row is marked hidden without recursing.
                        if (hideRow.Level > lv && lastrow.ContainsKey(lastlv))
                        {
                            int pindex = lastrow[lastlv].RowIndex;
                            if (hideRowCache.ContainsKey(pindex) && hideRowCache[pindex])
                            {
                                hideRowCache[hideRow.RowIndex] = true;
                            }
                            else
                            {
                                List<int> oldRow = new List<int>();
                                oldRow.Add(hideRow.RowIndex);
                                bool ishide = GetRowIsHide(hideRow, hideRowList, rowdisplaylist, rptTableRowDic, oldRow);
                                hideRowCache[hideRow.RowIndex] = ishide;
                            }
                        }
                        else
                        {
                            List<int> oldRow = new List<int>();
                            oldRow.Add(hideRow.RowIndex);
                            bool ishide = GetRowIsHide(hideRow, hideRowList, rowdisplaylist, rptTableRowDic, oldRow);
                            hideRowCache[hideRow.RowIndex] = ishide;
                        }

                        // Stored after the decision, so later deeper rows find this row as their
                        // parent.
                        lastrow[hideRow.Level] = hideRow;
                    }
                }

                // After this removal, only entries for rows without a RowParent remain, and
                // GetRowIsHide answers those straight from the cache.
                HideRow[] hideRowArray = hideRowList.Where((m) => { return !string.IsNullOrEmpty(m.RowParent); }).ToArray();
                foreach (HideRow hideRow in hideRowArray)
                {
                    if (hideRowCache.ContainsKey(hideRow.RowIndex))
                    {
                        hideRowCache.Remove(hideRow.RowIndex);
                    }
                }
            }

            for (int i = 0; i < hideRowList.Count; i++)
            {
                HideRow hideRow = hideRowList[i];
                if (hideRow.Type != RPTRowType.Total)
                {
                    List<int> oldRow = new List<int>();
                    oldRow.Add(hideRow.RowIndex);
                    if (GetRowIsHide(hideRow, hideRowList, rowdisplaylist, rptTableRowDic, oldRow))
                    {
                        // Rows with no entry in rptTableRowDic are left untouched.
                        if (rptTableRowDic.ContainsKey(hideRow.Index))
                        {
                            rptTable.Rows[rptTableRowDic[hideRow.Index]].Style["visibility"] = "hidden";
                            rptTable.Rows[rptTableRowDic[hideRow.Index]].Style["display"] = "none";
                            if (_Report.UseTreeView
                                && rptTable.Rows[rptTableRowDic[hideRow.Index]].Cells[0].Attributes["LV"] != null)
                            {
                                rptTable.Rows[rptTableRowDic[hideRow.Index]].Cells[0].Attributes["HD"] = "1";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the row should be hidden. A row without RowParent answers from the
        /// cache or its own shown state, while a row with parents answers from its parents alone.
        /// oldRow holds the RowIndex values on the current recursion chain, so a cycle of RowParent
        /// links cannot recurse forever.
        /// </summary>
        private bool GetRowIsHide(HideRow hideRow, List<HideRow> hideRowList, List<bool> rowdisplaylist, Dictionary<int, int> rptTableRowDic, List<int> oldRow)
        {
            // Starts true and is ANDed with each parent's answer, so a row with parents stays
            // hidden only while every parent resolves to hidden.
            bool result = true;

            //如果没有父行，即是最顶层父，则直接返回当前这行是否是0行
            if (string.IsNullOrEmpty(hideRow.RowParent))
            {
                if (hideRowCache.ContainsKey(hideRow.RowIndex))
                {
                    return hideRowCache[hideRow.RowIndex];
                }
                else
                {
                    // An uncached top-level row is hidden when its rowdisplaylist entry is false.
                    // An unmapped or out-of-range row counts as shown.
                    bool thisrowhide = false;
                    if (rptTableRowDic.ContainsKey(hideRow.Index)
                    && rowdisplaylist.Count > rptTableRowDic[hideRow.Index])
                    {
                        thisrowhide = !rowdisplaylist[rptTableRowDic[hideRow.Index]];
                    }
                    return thisrowhide;
                }
            }

            //如果有父行，先看是不是集合，再看父行是不是0行
            string[] parentids = new string[0];
            // "a~b" lists parent RowIndex values a through b - 1, so "3~6" means 3, 4 and 5; any
            // other form is read as a comma list.
            if (hideRow.RowParent.Contains('~'))
            {
                List<string> rowIdlist = new List<string>();
                string[] rowIdArray = hideRow.RowParent.Split('~');
                // A range that is not two integers, or whose a is not below b, becomes an empty
                // list, and the row is then treated as shown.
                if (rowIdArray.Length == 2)
                {
                    int a = 0;
                    if (!int.TryParse(rowIdArray[0], out a))
                    {
                        a = -1;
                    }
                    int b;
                    if (!int.TryParse(rowIdArray[1], out b))
                    {
                        b = -1;
                    }
                    if (a < b)
                    {
                        for (int p = a; p < b; p++)
                        {
                            rowIdlist.Add(p.ToString());
                        }
                    }
                }

                parentids = rowIdlist.ToArray();
            }
            else
            {
                parentids = hideRow.RowParent.Split(',');
            }

            if (parentids.Length == 0)
            {
                return false;
            }
            // Entries that are not integers are skipped and leave result unchanged.
            foreach (string pid in parentids)
            {
                int temp = -1;

                if (int.TryParse(pid, out temp))
                {
                    // A parent ID of 0 or below makes the row shown.
                    if (temp <= 0)
                    {
                        result = false;
                    }
                    // A parent ID not found in hideRowList leaves result unchanged.
                    HideRow hideParentRow = hideRowList.FirstOrDefault((m) => { return m.RowIndex == temp; });
                    if (hideParentRow != null)
                    {
                        if (hideRowCache.ContainsKey(hideParentRow.RowIndex))
                        {
                            result = result && hideRowCache[hideParentRow.RowIndex];
                        }
                        else
                        {
                            bool parentrowhide = false;
                            if (rptTableRowDic.ContainsKey(hideParentRow.Index)
                            && rowdisplaylist.Count > rptTableRowDic[hideParentRow.Index])
                            {
                                parentrowhide = !rowdisplaylist[rptTableRowDic[hideParentRow.Index]];
                            }
                            //如果父行是0行，
                            //则此行隐藏
                            //此次要不要隐藏，要看此行所有父行是不是都为0行
                            //及此行是不是0行

                            if (parentrowhide)
                            {
                                // A parent already hidden on the page keeps result as it was and
                                // is cached as hidden.
                                result &= parentrowhide;
                                hideRowCache.Add(hideParentRow.RowIndex, parentrowhide);
                            }
                            else
                            {
                                // For a parent still shown on the page, a false Visible flag hides
                                // the child outright and is cached as hidden.
                                if (hideParentRow.Visible)
                                {
                                    // A shown top-level parent makes the child shown.
                                    if (string.IsNullOrEmpty(hideParentRow.RowParent))
                                    {
                                        result &= parentrowhide;
                                    }
                                    else
                                    {
                                        // A parent with its own parents is resolved recursively,
                                        // unless it is the row itself, which leaves result
                                        // unchanged.
                                        if (hideParentRow.RowIndex != hideRow.RowIndex)
                                        {

                                            // A parent already on the chain means a cycle, so that
                                            // parent counts as shown and is cached as false.
                                            if (!oldRow.Contains(hideParentRow.RowIndex))
                                            {
                                                oldRow.Add(hideParentRow.RowIndex);
                                                bool parentResult = GetRowIsHide(hideParentRow, hideRowList, rowdisplaylist, rptTableRowDic, oldRow);
                                                hideRowCache.Add(hideParentRow.RowIndex, parentResult);
                                                result &= parentResult;
                                            }

                                            else
                                            {
                                                result = false;
                                                hideRowCache.Add(hideParentRow.RowIndex, false);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    result = true;
                                    hideRowCache.Add(hideParentRow.RowIndex, true);
                                }
                            }
                        }

                    }
                }

                // Stops at the first parent that leaves the row shown.
                if (!result)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Bolds a header cell for header row idx 0, 1 or 2. An hp of -1 follows the matching
        /// headerbold flag, and 1 bolds outright; any other hp, or an idx outside 0–2, bolds
        /// nothing in the switch. The row's rowBold setting applies afterwards only when none of
        /// the three header flags is set.
        /// </summary>
        private void SetHeaderBold(int idx, HtmlTableCell cell, bool headerbold1, bool headerbold2, bool headerbold3, bool rowBold, int hp1, int hp2, int hp3)
        {
            switch (idx)
            {
                case 0:
                    if (hp1 == -1 & headerbold1)
                    {
                        cell.Style["font-weight"] = "bold";
                    }
                    else if (hp1 == 1)
                    {
                        cell.Style["font-weight"] = "bold";
                        // Parameters are passed by value, so this change only affects the rowBold
                        // test below.
                        headerbold1 = true;
                    }
                    break;
                case 1:
                    if (hp2 == -1 & headerbold2)
                    {
                        cell.Style["font-weight"] = "bold";
                    }
                    else if (hp2 == 1)
                    {
                        cell.Style["font-weight"] = "bold";
                        headerbold2 = true;
                    }
                    break;
                case 2:
                    if (hp3 == -1 & headerbold3)
                    {
                        cell.Style["font-weight"] = "bold";
                    }
                    else if (hp3 == 1)
                    {
                        cell.Style["font-weight"] = "bold";
                        headerbold3 = true;
                    }
                    break;

            }
            // For example, with idx 2, hp3 0, all three flags false and rowBold true, the cell is
            // bold from the row setting. If headerbold1 is passed in as true, the row setting is
            // ignored.
            if ((!headerbold1 && !headerbold2 && !headerbold3) && rowBold)
            {
                cell.Style["font-weight"] = "bold";
            }
        }


        #endregion
    }
}
