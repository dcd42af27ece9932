/*
 * Builds the HTML table for a financial report from a loaded Report definition and the
 * ReportCalculator that holds its period, department and location filters. The static
 * CreateInstance overloads pick a concrete renderer by report type, and one overload rebuilds a
 * renderer from a stored calculation result. CreateTableStructure adds the title rows and then
 * hands off to DrawDataTable, which builds one worker thread per report row, waits for all of
 * them, and assembles their rows in order. DrawDataTable then hides all-zero columns when the
 * report asks for it and finishes through DrawFooter. The drill-down and description helpers reuse
 * the same row and column lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.HtmlControls;
using FI.FIC.Models.FRPT;
using System.Data;
using System.Web.UI;
using FI.FIC.Contracts.DataObjects.FRS;
using System.Threading;
using FI.FIC.Models;
namespace FI.FIC.FrsCalculator
{
    public abstract partial class ReportRender
    {
        public bool IsDisplayPermissions;
        protected const string ALIGN_MIDDLE = "middle";
        protected const string ALIGN_CENTER = "center";
        protected const string ALIGN_LEFT = "left";
        protected const string ALIGN_RIGHT = "right";
        internal Dictionary<ECellDisplayData, object> _originVals = new Dictionary<ECellDisplayData, object>();

        public int TimeZoneOffset;

        private Dictionary<int, List<ERowDisplayData>> _lstdisplayrows;

        internal bool _isExcelExport = false;

        internal FrsACL _XcellatorRenderAcL;

        protected Report _Report;
        public Report Report { get { return _Report; } }
        public string ReportName { get { return _Report.Name; } }
        /// <summary>
        /// For business-line reports the digits come from the individual cell; for all other
        /// reports they come from the column. The report-level Digits value read first is always
        /// replaced in either branch.
        /// </summary>
        public int GetReportDigits(int rowid, int colid)
        {
            int ret = _Report.Digits;
            if (_Report is BusinessLineReportInfo)
            {
                ret = ((BusinessLineReportInfo)_Report).GetCell_(rowid, colid).Digits(_Report);
            }
            else
            {
                ret = _Report.GetColumn(colid).Digits(_Report);
            }
            return ret;
        }
      
        /// <summary>
        /// Names the amount field a cell reads: YTD columns use the year-to-date field, and every
        /// other column type uses the month-to-date field.
        /// </summary>
        public string GetValueField(int colid)
        {
            if (_Report.GetColumn(colid).ColumnType == RPTColumnType.YTD)
            {
                return "YTDAmount";
            }
            else
            {
                return "MTDAmount";
            }
        }
        public string GetRowDescription(int rowindex)
        {
            return _Report.GetRow(rowindex).Description;
        }

        /// <summary>
        /// The calculator behind the period, filter and CalcID properties below; each of them falls
        /// back to a default or does nothing when it is null.
        /// </summary>
        private ReportCalculator _Calc;
        public string CalcID
        {
            // With no calculator, the empty-guid value from CalculatorHelper is returned and the
            // setter discards the value.
            get { return _Calc == null ? CalculatorHelper.GuidEmpty : _Calc.CalcID; }
            set { if (_Calc != null) { _Calc.CalcID = value; } }
        }
        private string _lgid = "en-us";
        public string LGId
        {
            get { return _lgid; }
            // A null or empty value resets the language to "en-us", so resource lookups always get
            // a non-empty language id.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _lgid = "en-us";
                }
                else
                {
                    _lgid = value;
                }
            }
        }

        /// <summary>
        /// 开始年
        /// </summary>
        public int FromYear
        {
            // Without a calculator the current year is reported, and the assignment is dropped, so
            // the value cannot be changed until a calculator exists.
            get { return _Calc == null ? System.DateTime.Now.Year : _Calc.FromYear; }
            set { if (_Calc != null) { _Calc.FromYear = value; } }
        }
        public int FromMonth
        {
            get { return _Calc == null ? System.DateTime.Now.Month : _Calc.FromMonth; }
            set { if (_Calc != null) { _Calc.FromMonth = value; } }
        }
       
        /// <summary>
        /// 结束年
        /// </summary>
        public int ToYear
        {
            get { return _Calc == null ? System.DateTime.Now.Year : _Calc.ToYear; }
            set { if (_Calc != null) { _Calc.ToYear = value; } }
        }
        public int ToMonth
        {
            get { return _Calc == null ? System.DateTime.Now.Month : _Calc.ToMonth; }
            set { if (_Calc != null) { _Calc.ToMonth = value; } }
        }
      
        /// <summary>
        ///部门
        /// </summary>
        public List<string> Departments
        {
            // Null when there is no calculator; DrawDataTable enumerates this list, so it has to
            // be set before the table is drawn.
            get { return _Calc == null ? null : _Calc.Departments; }
            set { if (_Calc != null) { _Calc.Departments = value; } }
        }

        /// <summary>
        ///侧别
        /// </summary>
        public List<string> Locations
        {
            get { return _Calc == null ? null : _Calc.Locations; }
            set { if (_Calc != null) { _Calc.Locations = value; } }
        }


        public string DisplayTitle
        {
            // Appends the subtitle with each hyphen padded by spaces, for example a subtitle "A-B"
            // becomes "A - B".
            get { return _Report.Title + _Report.SubTitle.Replace("-", " - "); }
        }
        #region report

        public void AddPerformanceLog(string step, string notes, DateTime dt1, DateTime dt2)
        {
        }

        public void CalcReport()
        {
            // Does nothing without a calculator; otherwise the calculation runs in the current
            // LGId language.
            if (_Calc == null) { return; }
            _Calc.Calculate(this.LGId);
           
        }
        public string GetTitle(string t)
        {
            string ret = t.ReplaceAnycase("@Company", GetCompanyString());
            ret = ret.ReplaceAnycase("@Year", GetTitleYear());
            ret = ret.ReplaceAnycase("@Month", GetTitleMonth());
            ret = ret.ReplaceAnycase("@FYear", GetTitleFYear());
            ret = ret.ReplaceAnycase("@FMonth", GetTitleFMonth());
            ret = ret.ReplaceAnycase("@Period", GetTitlePeriod());
            ret = ret.ReplaceAnycase("@FPeriod", GetTitleFPeriod());
            ret = ret.ReplaceAnycase("@DepartmentNumber", GetTitleDepartmentID());
            ret = ret.ReplaceAnycase("@LocationNumber", GetTitleLocationID());
            ret = ret.ReplaceAnycase("@Department", GetTitleDepartment());
            ret = ret.ReplaceAnycase("@Location", GetTitleLocation());
            ret = ret.ReplaceAnycase("@Today", GetTodayString());
            return ret;
        }
        /// <summary>
        /// Same placeholder order as GetTitle, but the values are resolved for the given column,
        /// and the text is taken from col.Titles at titleidx, so the index has to be in range.
        /// </summary>
        public string GetColumnTitle(ReportColumn col, int titleidx)
        {
            string ret = col.Titles[titleidx].ReplaceAnycase("@Company", GetCompanyString());
            ret = ret.ReplaceAnycase("@Year", GetColumnTitleYear(col));
            ret = ret.ReplaceAnycase("@Month", GetColumnTitleMonth(col));
            ret = ret.ReplaceAnycase("@FYear", GetColumnTitleFYear(col));
            ret = ret.ReplaceAnycase("@FMonth", GetColumnTitleFMonth(col));
            ret = ret.ReplaceAnycase("@Period", GetColumnTitlePeriod(col));
            ret = ret.ReplaceAnycase("@FPeriod", GetColumnTitleFPeriod(col));
            ret = ret.ReplaceAnycase("@DepartmentNumber", GetColumnTitleDepartmentID(col));
            ret = ret.ReplaceAnycase("@LocationNumber", GetColumnTitleLocationID(col));
            ret = ret.ReplaceAnycase("@Department", GetColumnTitleDepartment(col));
            ret = ret.ReplaceAnycase("@Location", GetColumnTitleLocation(col));
            ret = ret.ReplaceAnycase("@Today", GetTodayString());
            return ret;
        }
        public string GetColumnLowestLevelTitle(int colidx)
        {
            ReportColumn col = _Report.GetColumn(colidx);
            return GetColumnLowestLevelTitle(col);
        }
        public string GetColumnLowestLevelTitle(ReportColumn col)
        {
            return GetColumnTitle(col, col.LowestLevelTitleIndex);
        }
        /// <summary>
        /// Strips a single leading caret, so "^Total" becomes "Total"; null or empty input gives an
        /// empty string, and a caret anywhere else is kept.
        /// </summary>
        public string RemoveColumnTitlePreChar(string t)
        {
            if (string.IsNullOrEmpty(t))
                return "";
            if (t.IndexOf("^") == 0)
            {
                return t.Substring(1);
            }
            else
            {
                return t;
            }
        }
        public string DateTitle
        {
            // Shifts both ends of the period back by FiscalPeriodOffset months before formatting.
            // For example, FromMonth 2 with an offset of 3 becomes month 11 of the previous year.
            // ArrangDateParam may then reorder or adjust the four values by reference.
            get
            {
                DateTime df = new DateTime(FromYear, FromMonth, 1);
                df = df.AddMonths(-1 * FiscalPeriodOffset);
                DateTime dt = new DateTime(ToYear, ToMonth, 1);
                dt = dt.AddMonths(-1 * FiscalPeriodOffset);

                int yf = df.Year;
                int mf = df.Month;
                int yt = dt.Year;
                int mt = dt.Month;

                ReportCalculator.ArrangDateParam(ref yf, ref mf, ref yt, ref mt);
                return GetDateString(yf, mf, yt, mt);
            }
        }

        public string UnitString
        {
            get
            {
                // Thousands and Millions each have their own resource text, and any other unit
                // uses a third one; every result is wrapped in parentheses.
                switch (_Report.ValueUnit)
                {
                    case RPTCellValueUnit.Thousands:
                        return string.Format("({0})",FRPTLanguage.GetResource(LGId, "VP011"));
                    case RPTCellValueUnit.Millions:
                        return string.Format("({0})", FRPTLanguage.GetResource(LGId, "VP012"));
                    default:
                        return string.Format("({0})",FRPTLanguage.GetResource(LGId, "VP010"));
                }
            }
        }

        public int ReportWidth
        {
            // Adds up the widths of visible columns only. DrawFooter builds the final table width
            // from this value.
            get
            {
                int ret = 0;
                for (int ci = 0; ci < _Report.Columns.Count; ci++)
                {
                    ReportColumn col = _Report.Columns[ci];
                    if (col.Visible)
                    {
                        ret += col.Width;
                    }
                }
                return ret;
            }
        }


        protected abstract void SetCellProperties(HtmlTableCell cell, ReportRow row, ReportColumn col);

        protected abstract void SetCellLink(HtmlTableCell cell, ReportRow row, ReportColumn col, bool haslink);

        protected abstract void SetSpecialDescCell(HtmlTableCell cell, ReportRow row, ReportColumn col);


        public abstract void CreateSummaryValueDetailReport(ref HtmlTable rptTable, int rowid, int colid, string adldept, string adlloc);

        /// <summary>
        /// Implemented by each renderer; the list argument is shared through one lookup.
        /// </summary>
        protected abstract CellInnerIDInfo[] DoCellInnerIDInfo(Guid rowinnerid, Guid colinnerid, List<int> callstack);

        public CellInnerIDInfo[] GetAllAccountsCell(Guid rowinnerid, Guid colinnerid)
        {
            // Starts the lookup with a new empty list, so entries from one call are never carried
            // into the next.
            return DoCellInnerIDInfo(rowinnerid, colinnerid, new List<int>());
        }

        #endregion

        #region general
       
        /// <summary>
        /// Loads the report by id and throws when nothing is found, then sets the language on the
        /// report before the renderer is built. LGId is set on the renderer afterwards, so both
        /// carry the same language.
        /// </summary>
        public static ReportRender CreateInstance(string rptid,FICUserInfo user, string lgid, bool extend)
        {

            Report rpt = ReportLoader.Load(rptid);
            if (rpt == null) { throw new Exception("Report is null."); }
            rpt.SetLGID(lgid);
            ReportRender ret = CreateInstance(rpt, user, extend);

            if (ret != null)
            {
                ret.LGId = lgid;
            }
            return ret;
        }
        public static ReportRender CreateInstance(Report rpt,FICUserInfo user,   bool extend)
        {
            if (rpt == null) { throw new Exception("Report is null."); }

            // RegularReportInfo gets RegularRender; every other report type is treated as a
            // business-line report.
            if (rpt is RegularReportInfo)
            {
                return new RegularRender(rpt, user, extend);
            }
            else
            {
                return new BusinessLineRender(rpt, user, extend);
            }
        }
        /// <summary>
        /// Restores a renderer from a saved calculation: it loads the stored cell results and
        /// parameters, creates the renderer as the user who ran it, and then copies the saved
        /// period and filters onto its calculator.
        /// </summary>
        public static ReportRender CreateInstance(string calcid, string lgid)
        {
            string sid;
            int fy, fm, ty, tm;
            string uid;
            List<string> deptids, locids;

            ReportCalculationResult cellValues = CalculatorHelper.LoadCalculateResult(calcid, out sid,
                out fy, out fm, out ty, out tm, out uid, out deptids, out locids);

            ReportRender ret;
            try
            {
                FICUserInfo user = UserManager.GetHostUserByID(uid);
                ret = ReportRender.CreateInstance(sid, user, lgid, true);
                

            }
            catch (Exception)
            {
                // Any failure in looking up the user or creating the renderer is turned into a
                // single error with code 19 and a localized message.
                throw FIError.Exception(19,  FRPTLanguage.GetResource(lgid, "VP019"));
            }

            try
            {
                // Exceptions from Extend are discarded here, and setup continues with the report
                // as loaded.
                ret.Report.Extend();
            }
            catch { }
            ret.FromYear = fy;
            ret.FromMonth = fm;
            ret.ToYear = ty;
            ret.ToMonth = tm;
            ret.Departments = deptids;
            ret.Locations = locids;
            ret.CalcID = calcid;
            // The global filters are prepared only after the period, Departments, Locations and
            // CalcID have been assigned. The saved cell results are attached last.
            ret._Calc.PrepareGlobalDepartmentFilter();
            ret._Calc.PrepareGlobalLocationFilter();
            ret._Calc.CellResults = cellValues;
            return ret;
        }

        /// <summary>
        /// Filled by the row worker threads; indexed by position in _Report.Columns and read only
        /// after every thread has finished.
        /// </summary>
        private bool[] _colhasnonzero;
        /// <summary>
        /// Rendered rows keyed by the row slot number assigned in DrawDataTable; slots that are
        /// missing are skipped when the table is assembled.
        /// </summary>
        private Dictionary<int, HtmlTableRow> _lstrows;
        /// <summary>
        /// Number of row threads started and not yet finished. It is raised under _lock, and
        /// DrawDataTable waits until it falls back to zero.
        /// </summary>
        private int _threadcount;
        /// <summary>
        /// Limits how many row threads run at once to ThreadPoolSize; every thread that is started
        /// takes one slot.
        /// </summary>
        private Semaphore _pool;

        protected ReportRender(Report rpt,FICUserInfo user,  bool extend)
        {
            // The calculator is created before the report is stored and is given AddPerformanceLog
            // as its callback.
            _Calc = ReportCalculator.CreateInstance(rpt,user ,extend);
            _Calc.PerformanceLogCallback = AddPerformanceLog;
            _Report = rpt;
        }

        #endregion

        #region control
        private Dictionary<int, bool> hideRowCache = new Dictionary<int, bool>(); //前端显示
        private Dictionary<int, bool> hideRowCache2 = new Dictionary<int, bool>();//控制小计

        private int MaxReportRowCanNotUseFixedAndTree = FRSParam.FrsMaxRowCanNotUseFixedAndLevels;
        private int ThreadPoolSize = FRSParam.FrsThreadPoolSize;

       
       
        /// <summary>
        /// Guards the increment of _threadcount while row threads are being started.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Always returns a table with id report_Table, even when there is no report. Title rows
        /// are counted in rowcounter so that DrawDataTable can skip them when it hides columns.
        /// When the calculator reports an error, a single error row replaces the data rows and the
        /// footer.
        /// </summary>
        public HtmlTable CreateTableStructure(bool addCellLink)
        {
            HtmlTable table = new HtmlTable();
            table.ID = "report_Table";
            table.Attributes.Add("class", "reporttable");

            if (_Report == null) { return table; }

            #region prepare data

            RptDateConvert.ConvertYMString(FromYear, FromMonth);
            RptDateConvert.ConvertYMString(ToYear, ToMonth);

            int fix_cols = Report.FixedCols;
            int fix_rows = Report.FixedRows;
            int rowcounter = 0;
            #endregion

            #region titles
            table.Rows.Clear();
            HtmlGenericControl span_title_content = new HtmlGenericControl("span");
            HtmlGenericControl span_datetitle_content = new HtmlGenericControl("span");
            HtmlGenericControl span_namename_content = new HtmlGenericControl("span");
            HtmlGenericControl span_unitname_content = new HtmlGenericControl("span");

            HtmlGenericControl span_title = new HtmlGenericControl("span");
            span_title.InnerHtml = System.Web.HttpUtility.HtmlEncode( GetTitle(DisplayTitle));
            span_namename_content.InnerHtml = System.Web.HttpUtility.HtmlEncode(_Report.Name);
            span_datetitle_content.InnerHtml = System.Web.HttpUtility.HtmlEncode(DateTitle);
            span_unitname_content.InnerHtml = System.Web.HttpUtility.HtmlEncode(UnitString);

            int colcount = _Report.ActualDisplayColumnCount;
            #region check fix columns func & row
            bool _allowFixedCols = AllowFixedCols();
            bool _allowFixedRows = AllowFixedRows();
            bool _allowTreeView = AllowTreeView();

            // Fixed columns and rows fall back to 0 when they are not allowed. Tree view is
            // switched off on the report object itself, so later code sees it as off.
            fix_cols = (_allowFixedCols) ? fix_cols : 0;
            fix_rows = (_allowFixedRows) ? fix_rows : 0;
            this._Report.UseTreeView = (_allowTreeView) ? this._Report.UseTreeView : false;

            // The attribute reads "True" only when fixed columns are allowed and at least one
            // fixed column remains; the same rule applies to fixed rows on the next line.
            table.Attributes.Add("RptFixeCols", ((_allowFixedCols) && (fix_cols > 0)) ? "True" : "False");
            table.Attributes.Add("RptFixeRows", ((_allowFixedRows) && (fix_rows > 0)) ? "True" : "False");
            table.Attributes.Add("UseTreeView", this._Report.UseTreeView.ToString());

            #endregion
            // Tree view adds a leading column, so every title cell spans one extra column.
            if (_Report.UseTreeView)
            {
                colcount = colcount + 1;
            }
            ///////Report Name//
            HtmlTableRow trTitle = new HtmlTableRow();
            table.Rows.Add(trTitle);
            rowcounter++;
            HtmlTableCell tdTitle = new HtmlTableCell("th");
            tdTitle.ColSpan = colcount;
            tdTitle.VerticalAlign(ALIGN_MIDDLE);
            tdTitle.HorizontalAlign(ALIGN_CENTER);
            tdTitle.Controls.Add(span_title);
            trTitle.Cells.Add(tdTitle);
            // A hidden title row is still added and counted; only its display is suppressed, and
            // the RptTitle attribute is still set.
            if (!_Report.DisplayTitle)
            {
                trTitle.Style.Add(HtmlTextWriterStyle.Display, "none");
                trTitle.Style.Add(HtmlTextWriterStyle.Visibility, "hidden");
            }
            table.Attributes.Add("RptTitle", span_title.InnerText);
            ////////isplay Reporting Period/////////
            if (_Report.DisplayReportingPeriod)
            {
                trTitle = new HtmlTableRow();
                table.Rows.Add(trTitle);
                rowcounter++;
                HtmlTableCell tdDateTitle = new HtmlTableCell("th");
                trTitle.Cells.Add(tdDateTitle);
                tdDateTitle.ColSpan = colcount;
                tdDateTitle.VerticalAlign(ALIGN_MIDDLE);
                tdDateTitle.HorizontalAlign(ALIGN_CENTER);
                tdDateTitle.Controls.Add(span_datetitle_content);
                table.Attributes.Add("RptDate", span_datetitle_content.InnerText);
            }
            ///////Name////
            trTitle = new HtmlTableRow();
            table.Rows.Add(trTitle);
            rowcounter++;
            HtmlTableCell tdName = new HtmlTableCell("th");
            trTitle.Cells.Add(tdName);
            tdName.ColSpan = colcount;
            tdName.VerticalAlign(ALIGN_MIDDLE);
            tdName.HorizontalAlign(ALIGN_CENTER);
            tdName.Controls.Add(span_namename_content);
            if (!_Report.DisplayName)
            {
                trTitle.Style.Add(HtmlTextWriterStyle.Display, "none");
                trTitle.Style.Add(HtmlTextWriterStyle.Visibility, "hidden");
            }
            table.Attributes.Add("RptName", span_namename_content.InnerText);

            ///Unite//
            if (_Report.ValueUnit != RPTCellValueUnit.Unit)
            {
                trTitle = new HtmlTableRow();
                table.Rows.Add(trTitle);
                rowcounter++;
                HtmlTableCell tdUnit = new HtmlTableCell("th");
                trTitle.Cells.Add(tdUnit);
                tdUnit.ColSpan = colcount;
                tdUnit.VerticalAlign(ALIGN_MIDDLE);
                tdUnit.HorizontalAlign(ALIGN_CENTER);
                tdUnit.Controls.Add(span_unitname_content);
                table.Attributes.Add("RptUnit", span_unitname_content.InnerText);
            }

            if ((_Calc != null) && (_Calc.ErrorType != ReportCalcErrorTypes.None))
            {
                string error = "";
                // Formula and DB errors are shown as localized messages; any other error type
                // shows the calculator's LastError text.
                if (_Calc.ErrorType == ReportCalcErrorTypes.Formula) { error = FRPTLanguage.GetResource(LGId, "VP014");}
                else if (_Calc.ErrorType == ReportCalcErrorTypes.DB) { error = FRPTLanguage.GetResource(LGId, "VP019"); }
                else { error = _Calc.LastError; }

                HtmlTableCell td_ERROR = new HtmlTableCell("th");
                HtmlGenericControl span_ERROR = new HtmlGenericControl("h3");
                span_ERROR.InnerHtml = System.Web.HttpUtility.HtmlEncode(error);
                td_ERROR.Controls.Add(span_ERROR);
                td_ERROR.ColSpan = colcount;
                td_ERROR.VerticalAlign(ALIGN_MIDDLE);
                td_ERROR.HorizontalAlign(ALIGN_CENTER);
                HtmlTableRow tr_ERROR = new HtmlTableRow();
                tr_ERROR.Cells.Add(td_ERROR);
                table.Rows.Add(tr_ERROR);

                // The error table uses the plain visible-column width, without the extra width or
                // the hidden-column adjustment that DrawFooter applies.
                table.Width = ReportWidth.ToString();
                return table;
            }

            #endregion
            return DrawDataTable(table, addCellLink, fix_cols, fix_rows, rowcounter, colcount);

        }

        /// <summary>
        /// hrcount is the number of title rows already in the table, and colcount is the display
        /// column count including any tree column. The method runs one thread per report row, joins
        /// them by polling, and then adds the finished rows in slot order.
        /// </summary>
        private HtmlTable DrawDataTable(HtmlTable table,  bool addCellLink, int fc, int fr, int hrcount, int colcount)
        {
            #region new departmentdata

            List<string> depttypeList = new List<string>();
            List<DataTable> deptchildren = new List<DataTable>();
          
            List<DataTable> locchildren = new List<DataTable>();

            // For each selected department, its department type name and its full child tree are
            // looked up once here and shared with every row thread through CreateRowParam.
            foreach (string deptid in Departments)
            {
                depttypeList.Add(FRPTService.GetDepartmentName(FRPTService.GetDeptTypeIDByDept(deptid)));
                deptchildren.Add(FRPTService.GetDepartmentsTreeDataWithAllChild(deptid));
            }
            foreach (string locid in Locations)
            {
                locchildren.Add(FRPTService.GetLocationsTreeDataWithAllChild(locid));
            }

            #endregion

            _colhasnonzero = new bool[_Report.Columns.Count];

            _lstrows = new Dictionary<int, HtmlTableRow>();

            _threadcount = 0;

            int p = ThreadPoolSize;
            _pool = new Semaphore(p, p);
            List<HideRow> lstHideRow = new List<HideRow>();
            int index = 0;

            // Each row gets its own parameter object; the department and location lists are shared
            // by reference among all threads.
            for (int ri = 0; ri < _Report.Rows.Count; ri++)
            {
                CreateRowParam param = new CreateRowParam();
                param.rowIID = _Report.Rows[ri].InnerID.ToString();
                param.index = index;
                param.rptrow = _Report.Rows[ri];
                param.showInvisibleRow = false;
                param.addCellLink = addCellLink;
                param.depttypeList = depttypeList;
                param.deptchildren = deptchildren;
                param.locchildren = locchildren;
                param.showTree = true;

                param.HeaderBold1 = _Report.HeaderBold1;
                param.HeaderBold2 = _Report.HeaderBold2;
                param.HeaderBold3 = _Report.HeaderBold3;
              
                // Blocks when ThreadPoolSize threads are already holding slots, so each worker has
                // to release the semaphore when it finishes, or this loop would stop after p rows.
                _pool.WaitOne();
                Thread th = new Thread(new ParameterizedThreadStart(CreateOneTableRow));

                // The count is raised before Start, so the wait below cannot see zero while a
                // thread is still about to run.
                lock (_lock)
                {
                    _threadcount++;
                }

                th.Start(param);
                //按行记录 父行及层级
                ReportRow reportrow = _Report.Rows[ri];
                // RowIndex is 1-based (ri + 1), while Index is the row's slot number in _lstrows.
                lstHideRow.Add(new HideRow() { Index = index, RowIndex = ri + 1, RowParent = reportrow.HidenParentRow, Visible = reportrow.Visible, Type = reportrow.RowType, Level = reportrow.Level });

                // Header rows reserve three slots and other rows one. For example, the rows
                // Header, Data, Data get slots 0, 3 and 4, and index ends at 5.
                if (reportrow.RowType == RPTRowType.HeaderRow)
                {
                    index += 3;
                }
                else
                {
                    index++;
                }

            }

            // Polls every 30 ms until each started thread has lowered _threadcount back to zero.
            while (_threadcount > 0)
            {
                Thread.Sleep(30);
            }

            Dictionary<int, int> lstEveryRowIndex = new Dictionary<int, int>();
            // Walks every reserved slot in order, skipping unfilled ones. It records where each
            // slot landed in the table so that DealUnderlingAndBlank can find rows by slot.
            for (int i = 0; i < index; i++)
            {
                HtmlTableRow tr;
                if (_lstrows.TryGetValue(i, out tr))
                {
                    lstEveryRowIndex.Add(i, table.Rows.Count);
                    table.Rows.Add(tr);
                }
            }

            bool[] colhasnonzero = _colhasnonzero;


            // fr is passed by reference and may be changed. The returned width ew is added to the
            // table width in DrawFooter.
            int ew = DealUnderlingAndBlank(table, fc, ref fr, true, lstHideRow, lstEveryRowIndex);
            int subcolwidth = 0;

            List<ReportColumn> viscols = this._Report.VisibleColumns();
            // displayCol has one entry per visible column, in order. The widths of hidden columns
            // are added up in subcolwidth, which is subtracted from the table width later.
            if (_Report.HideZeroColumnItems)
            {
                List<bool> displayCol = new List<bool>();

                for (int ci = 0; ci < _Report.Columns.Count; ci++)
                {
                    var col = _Report.Columns[ci];
                    if (col.Visible)
                    {
                        displayCol.Add(colhasnonzero[ci]);
                        if (!colhasnonzero[ci])
                        {
                            subcolwidth = subcolwidth + col.Width;
                        }
                    }
                }
                int s = 0;
                if (_Report.UseTreeView)
                {
                    s = 1;
                }
                // Starts after the title rows and skips the tree column when tree view is on; vcs
                // tracks which visible column the current cell begins at.
                for (int ri = hrcount; ri < table.Rows.Count; ri++)
                {
                    var tr = table.Rows[ri];
                    int d = s;
                    int vcs = 0;
                    for (; d < tr.Cells.Count; d++)
                    {
                        if (tr.Cells[d].ColSpan <= 1)
                        {
                            if (!displayCol[vcs])
                            {
                                tr.Cells[d].Style["display"] = "none";
                                tr.Cells[d].Style["visibility"] = "hidden";
                            }
                            vcs++;
                        }
                        else
                        {
                            // If the first column under a spanning cell is hidden, a hidden
                            // one-column cell is split off in front of it, and the spanning cell
                            // is visited again on the next pass. For example, span 3 over widths
                            // 50, 60 and 70 with only the middle column shown first becomes a
                            // hidden 50 cell plus span 2 with width 130.
                            if (!displayCol[vcs])
                            {
                                //增加小列
                                HtmlTableCell c = new HtmlTableCell();
                                c.Width = viscols[vcs].Width.ToString();
                                tr.Cells[d].ColSpan = tr.Cells[d].ColSpan - 1;
                                tr.Cells[d].Width = (tr.Cells[d].Width.ToInteger() - c.Width.ToInteger()).ToString();
                                tr.Cells.Insert(d, c);

                                tr.Cells[d].Style["display"] = "none";
                                tr.Cells[d].Style["visibility"] = "hidden";
                                vcs++;
                            }
                            else
                            {
                                // The first covered column is shown, so the span shrinks to the
                                // shown columns only. Continuing the example, span 2 over 60
                                // (shown) and 70 (hidden) becomes span 1 with width 60.
                                int newwidth = 0;
                                int newspan = 0;
                                for (int m = 0; m < tr.Cells[d].ColSpan; m++)
                                {
                                    if (displayCol[vcs + m])
                                    {
                                        newwidth = newwidth + viscols[vcs + m].Width;
                                        newspan++;
                                    }
                                }
                                vcs = vcs + tr.Cells[d].ColSpan;
                                tr.Cells[d].Width = newwidth.ToString();
                                tr.Cells[d].ColSpan = newspan;
                            }
                        }
                    }
                }
            }
            #region 表尾
            return DrawFooter(table, viscols, fc, colcount, ew, subcolwidth);
            #endregion
        }

        /// <summary>
        /// Adds the footer rows after the data: the optional as-of time, three permission rows, a
        /// blank row and the report footer text. It then sets the table width.
        /// </summary>
        private HtmlTable DrawFooter(HtmlTable table, List<ReportColumn> visibleColumns, int fc, int colcount, int ew, int subcolwidth)
        {
            HtmlTableRow trblank;
            HtmlTableCell tdblank;
            if (_Report.ShowAsOfDateTime)
            {
                DateTime asofd = FRPTService.GetLastRefreshDataDatetime();
                // Converts the refresh time to UTC and then subtracts TimeZoneOffset minutes. For
                // example, an offset of 300 gives a time five hours behind UTC.
                asofd = asofd.ToUniversalTime();
                asofd = asofd.AddMinutes(-1 * TimeZoneOffset);
                //add blank line
                trblank = new HtmlTableRow();
                trblank.Height = "20";
                trblank.Attributes.Add("class", "reportbottom");
                trblank.Style.Add("height", "20px");
                trblank.Cells.Add(new HtmlTableCell());
                table.Rows.Add(trblank);
                //add Tip row
                trblank = new HtmlTableRow();
                trblank.Height = "20";
                trblank.Attributes.Add("class", "reportbottom");
                trblank.Style.Add("height", "20px");
                tdblank = new HtmlTableCell();
                tdblank.InnerHtml = System.Web.HttpUtility.HtmlEncode(FRPTLanguage.GetResource(LGId, "VP021")) + "&nbsp;&nbsp;" + asofd.ToString();
                tdblank.Attributes.Add("id", "asof");
                // The time is also written as comma-separated year, month, day, hour, minute and
                // second numbers in the "date" attribute.
                tdblank.Attributes.Add("date", asofd.ToString("yyyy,M,d,H,m,s"));
                tdblank.ColSpan = visibleColumns.Count;
                trblank.Cells.Add(tdblank);
                // When fixed columns are in use, the footer cells are marked noScrollRow; the same
                // check is repeated for each footer cell below.
                if (fc > 0)
                {
                    tdblank.CssClass("noScrollRow");
                }
                table.Rows.Add(trblank);
            }
            HtmlTableRow trblank2 = new HtmlTableRow();
            // The three permission rows are always added; they are only hidden when
            // IsDisplayPermissions is false, and all carry the PM_display class.
            if (!IsDisplayPermissions)
            {
                trblank2.Style.Add("display", "none");
                trblank2.Style.Add("visibility", "hidden");
            }
            trblank2.Style.Add("height", "20px");
            trblank2.Height = "20";
            trblank2.Attributes.Add("class", "reportbottom PM_display");
            trblank2.Cells.Add(new HtmlTableCell());
            table.Rows.Add(trblank2);

            //add Tip row
            trblank2 = new HtmlTableRow();
            if (!IsDisplayPermissions)
            {
                trblank2.Style.Add("display", "none");
                trblank2.Style.Add("visibility", "hidden");
            }
            trblank2.Height = "20";
            trblank2.Attributes.Add("class", "reportbottom PM_display");
            trblank2.Style.Add("height", "20px");
            HtmlTableCell tdblank2 = new HtmlTableCell();
            tdblank2.ColSpan = colcount;
            tdblank2.InnerText = FRPTService.GetUserCanUseDepartments(LGId, UserID, Report.InnerID.ToString());
            trblank2.Cells.Add(tdblank2);

            if (fc > 0)
            {
                tdblank2.CssClass("noScrollRow");
            }

            table.Rows.Add(trblank2);

            //add Tip row
            trblank2 = new HtmlTableRow();
            if (!IsDisplayPermissions)
            {
                trblank2.Style.Add("display", "none");
                trblank2.Style.Add("visibility", "hidden");
            }
            trblank2.Height = "20";
            trblank2.Attributes.Add("class", "reportbottom PM_display");
            trblank2.Style.Add("height", "20px");
            tdblank2 = new HtmlTableCell();
            tdblank2.ColSpan = colcount;
            tdblank2.InnerText = FRPTService.GetUserCanUseLocations(LGId, UserID, Report.InnerID.ToString());
            trblank2.Cells.Add(tdblank2);

            if (fc > 0)
            {
                tdblank2.CssClass("noScrollRow");
            }

            table.Rows.Add(trblank2);

            //add blank line
            trblank = new HtmlTableRow();
            trblank.Height = "20";
            trblank.Attributes.Add("class", "reportbottom");
            trblank.Style.Add("height", "20px");
            trblank.Cells.Add(new HtmlTableCell());
            table.Rows.Add(trblank);

            //add footer
            trblank = new HtmlTableRow();
            trblank.Height = "20";
            trblank.Attributes.Add("class", "reportbottom");
            trblank.Style.Add("height", "20px");
            tdblank = new HtmlTableCell();
            tdblank.ColSpan = colcount;
            // The footer is HTML-encoded first, and then the line breaks become <br />. "\r\n" is
            // replaced before "\r" and "\n", so a Windows line break gives one break instead of
            // two.
            tdblank.InnerHtml = System.Web.HttpUtility.HtmlEncode(Report.Footer).Replace("\r\n", "<br />").Replace("\n", "<br />").Replace("\r", "<br />");
            trblank.Cells.Add(tdblank);

            if (fc > 0)
            {
                tdblank.CssClass("noScrollRow");
            }

            table.Rows.Add(trblank);

            // The width is the visible-column width plus ew minus the widths of hidden zero
            // columns, capped at 32767.
            if ((ReportWidth + ew - subcolwidth) > 0x7fff)
            {
                table.Width = "32767";
            }
            else
            {
                table.Width = (ReportWidth + ew - subcolwidth).ToString();
            }

            return table;
        }

        #endregion

        #region drill report
        /// <summary>
        /// Builds a drill-down table for one cell: the description column, if any, comes first,
        /// followed by the columns the cell's column formula uses. Only the first header row of the
        /// report is rendered, followed by the selected row.
        /// </summary>
        public void CreateColSummaryValueDetailReport(ref HtmlTable rptTable,
            int rowid, int colid, string adldept, string adlloc)
        {
            int[] innercols = _Report.GetColumn(colid).FormulaCols();
            int descCol = _Report.GetFirstDescriptionColIdx();
            int[] cols;
            //add description cell
            if (descCol > 0)
            {
                cols = new int[innercols.Length + 1];
                cols[0] = descCol;
                for (int i = 0; i < innercols.Length; i++)
                {
                    cols[i + 1] = innercols[i];
                }
            }
            else
            {
                cols = innercols;
            }

            foreach (ReportRow rr in this._Report.Rows)
            {
                if (rr.RowType == RPTRowType.HeaderRow)
                {
                    CreateReportHeaderRow(ref rptTable, rr, cols);
                    break;
                }
            }
            ReportRow row = _Report.GetRow(rowid);
            this.CreateTableRow(ref rptTable, row, true, cols);

            // The table width is the sum of the widths of the chosen columns, whether or not they
            // are visible.
            int totalwidth = 0;
            foreach (int sc in cols)
            {
                totalwidth = totalwidth + this._Report.GetColumn(sc).Width;
            }
            rptTable.Width = totalwidth.ToString();


            // The calculation id is stored without hyphens and in upper case.
            string rptid = this.CalcID.ToString().Replace("-", "");
            rptTable.Attributes.Add("CalcRptID", rptid.ToUpper());


        }
        #endregion
        #region common cell methods

        /// <summary>
        /// Reads the cell's numeric value as an id. LocationNumber columns look up a location
        /// description, and every other column type looks up a department description. The result
        /// is HTML-encoded.
        /// </summary>
        protected void SetDescription(HtmlTableCell cell, ReportRow row, ReportColumn col)
        {
            decimal deptid = GetCellValue(row.OrderIndex, col.OrderIndex);
            string desc = "";
            if (col.ColumnType == RPTColumnType.LocationNumber)
            {
                desc = FRPTService.GetLocationdescription(deptid);
            }
            else
            {
                desc = FRPTService.GetDepartmentdescription(deptid);
            }
            cell.InnerHtml = System.Web.HttpUtility.HtmlEncode(desc);
        }


        #endregion

    }

}
