/*
 * Builds SQL queries from a report definition and the user's rights, runs them against the ledger
 * data tables, caches the results, and turns cell values into HTML-formatted number strings.
 * CreateInstance picks a concrete calculator. Callers may then set the period fields and the
 * Departments and Locations lists before calling Calculate. Calculate checks access, builds
 * GlobalDepartmentsFilter and GlobalLocationsFilter, orders the dates, runs the report extension
 * and tries the result cache. Only on a cache miss does it call the subclass's DoCalculate, and it
 * saves the result on a background thread. The detail methods fan periods out to pool threads that
 * share _CellThreads, _LastError and the SycGetCellValueDetail lock. The hidden-report path also
 * needs InitFifrsDTACL to have been called first.
 */
using System;
using System.Text;
using System.Collections.Generic;

using System.Data.SqlClient;
using Zenlanix.Data;
using System.Data;
using FI.FIC;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Contracts;
using FI.FIC.Models.FRPT;
using System.Threading;
using N = Newtonsoft.Json.JsonConvert;

namespace FI.FIC.FrsCalculator
{
    public abstract class ReportCalculator
    {
        public const string FormulaAtColumnIsIncorrect = "The formula entered at Column {0} is incorrect.";
        public const string FormulaAtRowIsIncorrect = "The formula entered at Row {0} is incorrect.";
        public const string FormulaAtColRowIsIncorrect = "The formula entered at Column {0} Line {1} is incorrect.";
        protected const string ACCOUNT_FIELD_NAME = "FullAccount";
        public const string DEPARTMENT_FIELD_NAME = "DepartmentID";
        public const string LOCATION_FIELD_NAME = "LocationID";
        /// <summary>
        /// A where-clause that matches no rows. The filter builders return it to mean the user may
        /// see nothing, and the condition builders return it at once when any of their parts equals
        /// it.
        /// </summary>
        protected const string FALSE_CONDITION = "(1=0)";
        protected const int FORMULA_CALLSTACK_SIZE = 10000;
        /// <summary>
        /// A query with the detail column layout (year, month, location, department, value) that
        /// returns no rows.
        /// </summary>
        protected const string EmptySQLForFIC = "select AYear,AMonth,LocationID,DepartmentID,FVALUE from CellValueDetail with(NOLOCK) where 1=0";

        #region 计算时缺省参数，外部若有改变可以重新赋值
        /// <summary>
        /// The period defaults to the current month, both here and again in the constructor.
        /// Callers overwrite these four fields before Calculate, and Calculate swaps them into
        /// ascending order.
        /// </summary>
        public int FromYear = DateTime.Now.Year;
        public int FromMonth = DateTime.Now.Month;
        public int ToYear = DateTime.Now.Year;
        public int ToMonth = DateTime.Now.Month;
        /// <summary>
        /// Only affects YTD columns, where it is passed as the second argument of
        /// GetYTDSQLCondition.
        /// </summary>
        public bool IsDrillDownByPeriod = false;
        /// <summary>
        /// Receives the step name, notes, start time and end time. It is invoked only through
        /// AddPerformanceLog, and a null value turns logging off.
        /// </summary>
        public Action<string, string, DateTime, DateTime> PerformanceLogCallback;
        #endregion//计算时缺省参数，外部若有改变可以重新赋值

        #region 属性变量
        /// <summary>
        /// Shared by the pool workers and the waiting caller of the detail methods. A non-null
        /// value ends the caller's wait loop and is rethrown to that caller.
        /// </summary>
        private Exception _LastError = null;
        List<DataTable> _CellValues; //暂存的 计算结果
        /// <summary>
        /// Count of queued detail work items. Each is counted with Interlocked.Increment before
        /// queueing, and the worker decrements it as its last step, even after a failure, so the
        /// waiting loop can see zero.
        /// </summary>
        int _CellThreads; //active thread count

        protected FifrsDTACL FifrsDTACL { get; private set; }
        /// <summary>
        /// Must be called before any detail request for a report whose CanBeDataSource is true.
        /// That path reads FifrsDTACL, which stays null until this runs.
        /// </summary>
        public void InitFifrsDTACL()
        {
            FifrsDTACL = new FifrsDTACL(ACL.User, Report.InnerID.ToString());
        }
        /// <summary>
        /// Lock that serialises appends to CellValueDetailResult and to the caller's result list,
        /// because DataTable rows and List&lt;T&gt; are not safe for concurrent writes.
        /// </summary>
        private object SycGetCellValueDetail = new object();

        /// <summary>
        /// Built by PrepareGlobalDepartmentFilter during Calculate. An empty string means no
        /// restriction, FALSE_CONDITION means no allowed department, and anything else is an
        /// "(DepartmentID in (...))" clause. It is also part of the result-cache key.
        /// </summary>
        protected string GlobalDepartmentsFilter { get; private set; }
        protected string GlobalLocationsFilter { get; private set; }

        protected object SycObj = new object();

        protected FI.FIC.Models.FRPT.Report _Report;
        private FrsACL _ACL;
        /// <summary>
        /// Replaced on every Calculate that gets past the cache step: either with the cached result
        /// or with a new empty result tied to the new CalcID.
        /// </summary>
        private ReportCalculationResult _CellResults;
        /// <summary>
        /// 要计算的报表
        /// </summary>
        public FI.FIC.Models.FRPT.Report Report
        {
            get { return _Report; }
        }
        /// <summary>
        /// 执行计算操作的用户权限
        /// </summary>
        public FrsACL ACL
        {
            get { return _ACL; }
        }
        /// <summary>
        /// 执行计算操作的用户 工号
        /// </summary>
        public string UserID
        {
            get
            {
                return this.ACL.UserID;
            }
        }
        /// <summary>
        /// 计算结果
        /// </summary>
        public ReportCalculationResult CellResults
        {
            get { return _CellResults; }
            set { _CellResults = value; }
        }
        /// <summary>
        /// 本次计算的计算ID，计算完成后，该ID可以在后续报表 格式化选项中使用
        /// </summary>
        public string CalcID { get; set; }
        /// <summary>
        /// 由计算得到的最近一次的错误消息
        /// </summary>
        public string LastError { get; protected set; }
        /// <summary>
        /// Calculate resets this to None. It becomes Other when access is denied, Formula when the
        /// extension step throws, and DB when a cell query fails. The result is saved to the cache
        /// only while it is still None.
        /// </summary>
        public ReportCalcErrorTypes ErrorType { get; set; }
        /// <summary>
        /// 执行计算的过程中，系统缺省的部门过滤条件
        /// 本属性是为了组合部门之后获取的，报表本身不含有部门条件
        /// </summary>
        public List<string> Departments { get; set; }
        /// <summary>
        /// 执行计算的过程中，系统缺省的地点过滤条件
        /// 本属性是为了组合地点之后获取的，报表本身不含有地点条件
        /// </summary>
        public List<string> Locations { get; set; }

        //计算工具
        // The department and location trees and the data-source list are read on first use
        // rather than in the constructor, so a calculator can be made for reports whose cells
        // need none of them.
        private DepartmentManager _DepartmentManagerLoaded;
        private LocationManager _LocationManagerLoaded;
        protected DepartmentManager _DepartmentManager
        {
            get { return _DepartmentManagerLoaded ?? (_DepartmentManagerLoaded = new DepartmentManager()); }
        }
        protected LocationManager _LocationManager
        {
            get { return _LocationManagerLoaded ?? (_LocationManagerLoaded = new LocationManager()); }
        }
        private FI.FIC.Contracts.DataObjects.FRS.GLDataSource[] _GLDataSources;
        protected FI.FIC.Contracts.DataObjects.FRS.GLDataSource[] GLDataSources
        {
            get { return _GLDataSources ?? (_GLDataSources = DataSourceManager.LoadDataSource()); }
        }

        #endregion//属性变量

        #region 构造函数
        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="rpt">Report object to be calculated</param>
        /// <param name="user">who calculate the report</param>
        protected ReportCalculator(FI.FIC.Models.FRPT.Report rpt,FICUserInfo user)
        {
            // Both rpt and user are dereferenced here, so neither may be null. The rights object
            // is keyed by the user's ID and the report's inner ID.
            _Report = rpt;
            _ACL = new FrsACL(user.ID, rpt.InnerID.ToString());

            FromYear = DateTime.Now.Year;
            FromMonth = DateTime.Now.Month;
            ToYear = DateTime.Now.Year;
            ToMonth = DateTime.Now.Month;

            // Empty filters mean no restriction until PrepareGlobalDepartmentFilter and
            // PrepareGlobalLocationFilter rebuild them.
            GlobalDepartmentsFilter = "";
            GlobalLocationsFilter = "";
            Departments = new List<string>();
            Locations = new List<string>();
            LastError = "";
            ErrorType = ReportCalcErrorTypes.None;
        }

        #endregion//构造函数

        /// <summary>
        /// Create the calculator that fits the report
        /// </summary>
        public static ReportCalculator CreateInstance(FI.FIC.Models.FRPT.Report rpt,
            FICUserInfo user, bool extend)
        {
            // A RegularReportInfo always gets RegularCalculator, whatever extend is. Other reports
            // get SimpleBusinessLineCalculator only when extend is true and
            // FRPTExtensions.FormulaNotFilter accepts the report; every remaining case gets
            // BusinessLineCalculator.
            if (rpt == null)
            {
                throw new Exception("Report is null.");
            }
            if (rpt is FI.FIC.Models.FRPT.RegularReportInfo)
            {
                return new RegularCalculator(rpt, user);
            }
            if (extend && FRPTExtensions.FormulaNotFilter(rpt))
            {
                return new SimpleBusinessLineCalculator(rpt, user);
            }
            return new BusinessLineCalculator(rpt, user);
        }

        /// <summary>
        /// Forwards timing data to PerformanceLogCallback when one is set, and does nothing
        /// otherwise.
        /// </summary>
        public void AddPerformanceLog(string step, string notes, DateTime dt1, DateTime dt2)
        {
            if (PerformanceLogCallback != null)
            {
                PerformanceLogCallback(step, notes, dt1, dt2);
            }
        }

        #region 报表计算/与子类化相关的关键方法
        /// <summary>
        /// 计算操作，结果自动保存到<see cref="CellResults"/> 中
        /// </summary>
        public void Calculate(string LGId)
        {
            {//Prepare for calculate

                var tsprepare = DateTime.Now;
                LastError = "";
                ErrorType = ReportCalcErrorTypes.None;
                // On denial the localized message is looked up by LGId and the method returns
                // before any filter, cache or calculation work, so CalcID and CellResults keep
                // their earlier values.
                if (!_ACL.CanUseReport(Report.InnerID) )
                {
                    this.ErrorType = ReportCalcErrorTypes.Other;
                    this.LastError = FRPTLanguage.GetResource(LGId, "VP016");
                    return;
                }

                // CalcID is reset to the empty GUID, so an early return from the extension step
                // leaves no stale ID behind.
                this.CalcID = CalculatorHelper.GuidEmpty;

                //Prepare global department & location filter conditions
                this.PrepareGlobalDepartmentFilter();
                this.PrepareGlobalLocationFilter();

                // Example: from (Y+1, month 2) to (Y, month 11) becomes from (Y, 11) to (Y+1, 2),
                // so every later date condition sees an ascending range.
                ArrangDateParam(ref this.FromYear, ref this.FromMonth, ref this.ToYear, ref this.ToMonth);

                this.AddPerformanceLog("Prepare completed for calc", string.Empty, tsprepare, DateTime.Now);
            }
            //Do customized extension process
            {
                var tstep2 = DateTime.Now;
                try
                {
                    // Extend works on the report before the cache lookup. If it throws, the error
                    // is logged, ErrorType becomes Formula, LastError stays empty and nothing is
                    // calculated.
                    FRPTExtensions.Extend(Report);
                    this.AddPerformanceLog("Report.Extend", string.Empty, tstep2, DateTime.Now);
                }
                catch (Exception ex)
                {
                    RPTPubFun.WriteToLog("Error", "ReportCalculator.Calculate.Report.Extend", ex.ToString());
                    this.ErrorType = ReportCalcErrorTypes.Formula;
                    return;
                }
            }

            //try load cached calculate result first
            {
                var tsLC = DateTime.Now;
                // On a hit, LoadCachedCalculateResult has already set CalcID and CellResults, so
                // the method returns without creating the pool or starting the save thread.
                if (this.LoadCachedCalculateResult() == true)
                {
                    this.AddPerformanceLog("LoadCachedCalculateResult()", "have cache", tsLC, DateTime.Now);
                    return;
                }
                this.AddPerformanceLog("LoadCachedCalculateResult()", "No cache", tsLC, DateTime.Now);
            }
            // The semaphore is recreated for every calculation with all ThreadPoolSize slots free.
            // The new GUID then keys both the result container and the cache record written by
            // SaveCalculateResult.
            Pool =  new System.Threading.Semaphore(ThreadPoolSize, ThreadPoolSize);
            CalcID = Guid.NewGuid().ToString();
            this._CellResults = new ReportCalculationResult(Report.InnerID.ToString(), CalcID.ToString());

            //Do calculate the report
            {
                var tscalc = DateTime.Now;
                DoCalculate();
                this.AddPerformanceLog("DoCalculate()", "completed", tscalc, DateTime.Now);
            }
            if (this.ErrorType == ReportCalcErrorTypes.None)
            {
                // The save runs on its own thread, so Calculate returns without waiting for it.
                // That thread reads CalcID, the period, the filters and _CellResults when it runs,
                // so they should stay unchanged until it finishes.
                Thread td = new Thread(new ThreadStart(this.SaveCalculateResult));
                td.Start();
            }
        }

        /// <summary>
        /// 执行报表计算操作，具体实现在用户子类化的时候实现
        /// </summary>
        protected abstract void DoCalculate();

        protected abstract string GetOneCellValueDetailSQLForFICOnly(Guid rowinnerid, Guid colinnerid, int fromYear, int toYear);

        protected abstract DataTable GetConstCellDetailForFIC(Guid rowinnerid, Guid colinnerid);

        /// <summary>
        /// Called by the private GetCellValueDetail only on a cache miss. It receives the
        /// department and location conditions already built by the filter helpers.
        /// </summary>
        protected abstract DataTable GetOneCellValueDetail(Guid rowinnerid, Guid colinnerid,
            int fromYear, int fromMonth, int toYear, int toMonth,
            string globalDeptFilter, string globalLocFilter);

        #endregion

        #region 缺省不改变的成员方法
        /// <summary>
        /// //Prepare global department filter conditions
        /// from ACL,       format: Depts + 200 + UserDepts
        /// from Report,    format: Depts(GlobalDepartments)
        /// set the value to GlobalDepartmentsFilter
        /// </summary>
        public void PrepareGlobalDepartmentFilter()
        {
            // Departments is passed as the list itself, so blank entries are removed from it in
            // place. A user with all-department rights and no selection gets an empty,
            // unrestricted filter.
            this.GlobalDepartmentsFilter = this.GetDeptOrLocGlobalFilterSQLCondition(this.Departments,
                true, this.ACL.CanUseAllDepartment());
        }
        /// <summary>
        /// //Prepare global location filter conditions
        /// from ACL,       format: Locs + 200 + UserLocs
        /// from Report,    format: Locs(GlobalLocations)
        /// set the value to GlobalLocationsFilter
        /// </summary>
        public void PrepareGlobalLocationFilter()
        {
            this.GlobalLocationsFilter = this.GetDeptOrLocGlobalFilterSQLCondition(this.Locations,
                false, this.ACL.CanUseAllLocation());
        }
        /// <summary>
        /// Only the first day of each month is compared, so equal months are left as they are. A
        /// month outside 1 to 12 makes the DateTime constructor throw ArgumentOutOfRangeException.
        /// </summary>
        public static void ArrangDateParam(ref int fromyear, ref int frommonth, ref int toyear, ref int tomonth)
        {
            //arrange date params (make sure from, to ascending)
            var fromdt = new DateTime(fromyear, frommonth, 1);
            var todt = new DateTime(toyear, tomonth, 1);
            if (todt < fromdt)
            {//swap the two dates
                var toy = fromyear;
                fromyear = toyear;
                toyear = toy;
                var tom = frommonth;
                frommonth = tomonth;
                tomonth = tom;
            }
        }
        /// <summary>
        /// A failing query is logged, ErrorType is set to DB and LastError to the message, and the
        /// cell gets 0 with empty department and location lists. One bad cell therefore does not
        /// stop the whole calculation.
        /// </summary>
        protected virtual decimal GetAccountCellValueFromDB(ReportRow row, ReportColumn col,
             string addtionalFilter, out string depts, out string locs)
        {
            var sql = this.GetQuerySQL(row, col, addtionalFilter);
            try
            {
                DataTable dt = ReportCalculator.GetDataTableBySQLDirected(sql);
                return ReportData.GetValueAndDeptsAndLocs(dt, out depts, out locs);
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("CalcValueError", "ReportCalculator.GetAccountCellValueFromDB", sql + " ----  " + ex.ToString());
                this.ErrorType = ReportCalcErrorTypes.DB;
                this.LastError = ex.Message;
                depts = "";
                locs = "";
                return 0;
            }
        }

        /// <summary>
        /// Get the SQL script to get data from database.
        /// </summary>
        /// <param name="row">Row descriptor</param>
        /// <param name="col">Column descriptor</param>
        protected virtual string GetQuerySQL(ReportRow row, ReportColumn col, string addtionalFilter)
        {
            // Produces one row per department and location pair. For example: select
            // DepartmentID,LocationID,isnull(sum(field),0) as FVALUE from [db].dbo.[MonthlyData]
            // with(NOLOCK) where cond group by LocationID,DepartmentID. The summed field depends
            // on the column type, and the table depends on the column's ledger.
            var sql = string.Format("select DepartmentID,LocationID,isnull(sum({0}),0) as FVALUE from {1} with(NOLOCK) ",
                CalculatorHelper.GetDataFieldName(col.ColumnType, false), GetDataTableName(col.LedgerID));
            var cond = this.GetQueryCondition(row, col, addtionalFilter);
            if (cond != "") { sql = sql + " where " + cond; }
            sql = sql + " group by LocationID,DepartmentID ";
            return sql;
        }

        /// <summary>
        /// The database name comes from FRSParam.FrsDataDBName. An unknown ledger ID falls back to
        /// the MonthlyData table through GetGLDataSource.
        /// </summary>
        public string GetDataTableName(int ledgerid)
        {
            var ls = this.GetGLDataSource(ledgerid);
            return string.Format("[{0}].dbo.[{1}]", DataDBName, ls.Tablename);
        }
        /// <summary>
        /// Get the where sql condition to get data from database.
        /// Also used for filtering the drilldown
        /// </summary>
        /// <param name="row">Row descriptor</param>
        /// <param name="col">Column descriptor</param>
        public virtual string GetQueryCondition(ReportRow row, ReportColumn col, string addtionalFilter)
        {
            // The three FALSE_CONDITION checks are case-insensitive and short-circuit before any
            // concatenation. Otherwise the global department and location conditions, the
            // subclass's account filter, the date condition for the calculator's From and To
            // fields, and any additional filter are joined in that order by
            // CalculatorHelper.ConcatSQLCondition.
            if( string.Compare(this.GlobalDepartmentsFilter, FALSE_CONDITION, true) == 0)
            {
                return FALSE_CONDITION;
            }
            if (string.Compare(this.GlobalLocationsFilter, FALSE_CONDITION, true) == 0)
            {
                return FALSE_CONDITION;
            }
            var accfilter = this.GetAccountFilter(row, col);
            if (string.Compare(accfilter, FALSE_CONDITION, true) == 0 )
            {
                return FALSE_CONDITION;
            }
            //global depts & locs filter
            var gcond = CalculatorHelper.ConcatSQLCondition(this.GlobalDepartmentsFilter, this.GlobalLocationsFilter);

            //filter

            var cond = CalculatorHelper.ConcatSQLCondition(gcond, accfilter) ;
            // The date condition uses the calculator-wide period, not the arguments of a detail
            // request. Column types without a case in ConvertDateFilterToSQLCondition add no date
            // condition at all.
            var queryfilter = this.ConvertDateFilterToSQLCondition(col, FromYear, FromMonth, ToYear, ToMonth);
            cond = CalculatorHelper.ConcatSQLCondition(cond, queryfilter);
            if (!string.IsNullOrEmpty(addtionalFilter))
            {
                cond = CalculatorHelper.ConcatSQLCondition(cond, addtionalFilter);
            }
            return cond;
        }
        protected abstract string GetAccountFilter(ReportRow row, ReportColumn col);

        /// <summary>
        /// Convert the department filter to sql condition
        /// </summary>
        public string ConvertDepartmentToSQLCondition(string dptid)
        {
            // A blank ID or the literal "NullForAuto" adds no condition. Otherwise the IDs
            // returned by GetAllChildID become a condition on DepartmentID. The location version
            // below follows the same rules.
            if (dptid.Trim() == "" || dptid.Trim() == "NullForAuto") { return ""; }
            var ids = this._DepartmentManager.GetAllChildID(dptid, true);
            return CalculatorHelper.ConvertStringArraySQLCondition(DEPARTMENT_FIELD_NAME, ids);
        }
        /// <summary>
        /// Convert the section(location) filter to sql condition
        /// </summary>
        public string ConvertLocationFilterToSQLCondition(string locid)
        {
            if (locid.Trim() == "" || locid.Trim() == "NullForAuto") { return ""; }
            var ids = this._LocationManager.GetAllChildID(locid, true);
            return CalculatorHelper.ConvertStringArraySQLCondition(LOCATION_FIELD_NAME, ids);
        }
        /// <summary>
        /// MSeries, MTDSeries and MTD share the MTD condition over BaseMonths to BaseMonthsTo. QTD
        /// uses BaseMonths only, YTD uses BaseMonths plus IsDrillDownByPeriod, and any other type
        /// returns an empty string.
        /// </summary>
        public string ConvertDateFilterToSQLCondition(ReportColumn col, int fromyear, int frommon, int toyear, int tomon)
        {
            var dt = new RptDateConvert(fromyear, frommon, toyear, tomon);
            switch (col.ColumnType)
            {
                case RPTColumnType.YTD:
                    if (this.IsDrillDownByPeriod)
                    {
                        return dt.GetYTDSQLCondition(col.BaseMonths,true);
                    }
                    else
                    {
                        return dt.GetYTDSQLCondition(col.BaseMonths, false);
                    }
                case RPTColumnType.MSeries:
                case RPTColumnType.MTDSeries:
                case RPTColumnType.MTD:
                    return dt.GetMTDSQLCondition(col.BaseMonths, col.BaseMonthsTo);
                case RPTColumnType.QTD:
                    return dt.GetQTDSQLCondition(col.BaseMonths);
                default:
                    break;
            }
            return "";
        }
        #endregion

        #region 报表计算结果格式化相关的成员
        /// <summary>
        /// 把计算出来的数字转换成指定的格式字符串
        /// </summary>
        /// <param name="value">要格式化的数值</param>
        /// <param name="dispfmt">数字格式类型, "NNN,NNN,NNN.NN" or "NNN,NNN,MMM.NN" or "NNN,NNN,MMM.NN-"</param>
        /// <param name="dispunit">数值缩放比例</param>
        /// <param name="digits">忽略小数点后的位数</param>
        /// <returns>格式化之后得到的字符串 有可能包含Html格式化</returns>
        public static string FormatNumber(decimal value, RPTDigitalFormat dispfmt, RPTCellValueUnit dispunit,
            int digits, bool showMoneySymbol)
        {
            // This overload always asks for the hidden bracket on positive standard-format
            // numbers.
            return FormatNumber(value, dispfmt, dispunit, digits, true, showMoneySymbol);
        }
        /// <summary>
        /// 把计算出来的数字转换成指定的格式字符串
        /// </summary>
        /// <param name="value">要格式化的数值</param>
        /// <param name="dispfmt">数字格式类型, "NNN,NNN,NNN.NN" or "NNN,NNN,MMM.NN" or "NNN,NNN,MMM.NN-"</param>
        /// <param name="dispunit">数值缩放比例</param>
        /// <param name="digits">忽略小数点后的位数</param>
        /// <param name="addBracketStr">是否加上不可见的右括号</param>
        /// <returns>格式化之后得到的字符串 有可能包含Html格式化</returns>
        public static string FormatNumber(decimal value, RPTDigitalFormat dispfmt, RPTCellValueUnit dispunit,
            int digits, bool addBracketStr,bool showMoneySymbol)
        {
            // The divisor is the absolute integer value of dispunit, so dispunit must not be 0 or
            // the division throws DivideByZeroException. Rounding happens after scaling. For
            // example, 1234567.891 with unit 1000 and 2 digits becomes 1234.567891, which rounds
            // to 1234.57 and prints as "1,234.57" or, when negative, "(1,234.57)".
            decimal dv = value;
            string bracketStr = "";
            string fmString = "{0:#,##0.00}{1}";
            string fmString2 = "({0:#,##0.00})";
            int unitValue = Math.Abs((int)dispunit);

            fmString = "{0:" + ReportCalculator.GetDigitsFormatString(digits) + "}{1}";
            fmString2 = "({0:" + ReportCalculator.GetDigitsFormatString(digits) + "})";

            //only calculate the result by unit value, don't round on total result
            dv = CalculatorHelper.GetRoundValue(dv / unitValue, digits);

            // The invisible ")" gives positive numbers the same width as negatives shown in
            // parentheses, so columns stay aligned.
            if (addBracketStr)
            {
                bracketStr = @"<span style='visibility:hidden;'>)</span>";
            }

            string ret = "";
            if (dv >= 0)
            {
                switch (dispfmt)
                {
                    // FormatOne prints through double.ToString(), so there is no thousands
                    // separator and trailing zeros are dropped: 1234.50 prints as "1234.5". The
                    // hidden bracket is appended whatever addBracketStr says.
                    case RPTDigitalFormat.FormatOne:
                        ret = Convert.ToDouble(dv).ToString() + @"<span style='visibility:hidden;'>)</span>";
                        break;
                    case RPTDigitalFormat.FormatTwo:
                    case RPTDigitalFormat.FormatStand:
                        ret = string.Format(fmString, dv, bracketStr);
                        break;
                    default:
                        // Unknown formats return at once, so they never get the money-symbol table
                        // below.
                        return dv.ToString() + @"<span style='visibility:hidden;'>)</span>";
                }
            }
            else
            {
                dv = -1 * dv;
                switch (dispfmt)
                {
                    case RPTDigitalFormat.FormatOne:
                        ret = @"(" + Convert.ToDouble(dv).ToString() + @")<span style='visibility:hidden;'>)</span>";
                        break;
                    case RPTDigitalFormat.FormatTwo:
                    case RPTDigitalFormat.FormatStand:
                        ret = string.Format(fmString2, dv);
                        break;
                    default:
                        return @"(" + dv.ToString() + @")<span style='visibility:hidden;'>)</span>";
                }
            }

            // FormatStand is always wrapped in the two-cell table with a leading "$". For the
            // other formats the table is added only when showMoneySymbol is true.
            if (dispfmt == RPTDigitalFormat.FormatStand || showMoneySymbol)
            {
                ret = string.Format("<table width='100%' cellpadding='0' cellspacing='0' border='0'><tr class=''><td align='left' width='16'>&nbsp;&nbsp;$</td> <td align='right'>{0}</td></tr></table>", ret);
            }

            return ret;
        }
        #endregion
        //Thread Pool
        protected System.Threading.Semaphore Pool;
        /// <summary>
        /// Builds the same semaphore as Calculate, for subclasses that need Pool without going
        /// through Calculate.
        /// </summary>
        protected void InitThreadPool()
        {
            Pool = new System.Threading.Semaphore(ThreadPoolSize, ThreadPoolSize);
        }
        /// <summary>
        /// Both values are read from FRSParam when each instance is created, not when they are
        /// used.
        /// </summary>
        int ThreadPoolSize = FRSParam.FrsThreadPoolSize;
        string DataDBName = FRSParam.FrsDataDBName;

        /// <summary>
        /// 得到一个单元格的明细
        /// </summary>
        /// <param name="rowid"></param>
        /// <param name="colid"></param>
        /// <param name="fromyear"></param>
        /// <param name="toyear"></param>
        /// <returns></returns>
        public DataTable GetCellValueDetail_Old(Guid rowid, Guid colid, int fromyear, int toyear)
        {
            // A non-constant cell needs an EXTREFCELL row with CalcCache=1. If none exists, a
            // temporary reference is added and removed again after the query. Query errors are
            // swallowed, so a failure yields an empty table with the Year and Month columns rather
            // than an exception.
            var tb = CalculatorHelper.CreateEmptyCellValueDetailTable();
            tb.Columns.Add("Year", typeof(int));
            tb.Columns.Add("Month", typeof(int));
            DataTable tmp = null;
            //获取明细
            #region Only For FIC
            if (Report.IsConstCell(rowid, colid) == false)
            {
                Guid addid = Guid.Empty;

                if (ReportCalculator.GetRC1DecimalDirect(string.Format(@"select count(*) from EXTREFCELL where RptInnerID='{0}' and RowInnerID='{1}' and ColInnerID='{2}' and CalcCache=1",
                    Report.InnerID, rowid, colid)) == 0)
                {
                    addid = Guid.NewGuid();
                    FRPTService.AddRefrenceWithCache(addid, Report.InnerID.ToString(),rowid, colid, true);                    
                }

                var sql = this.GetOneCellValueDetailSQLForFICOnly(rowid, colid, fromyear, toyear);
                // The database mutex is held only around the query, and it is released before the
                // rows are copied.
                var sid = OpenCalcMutex(5);
                try
                {
                    tmp = ReportCalculator.GetDataTableBySQLDirected(sql);
                }
                catch
                {
                }
                CloseCalcMutex(sid);
                if (tmp != null)
                {
                    foreach (DataRow r in tmp.Rows)
                    {
                        var r2 = tb.NewRow();
                        r2["Year"] = r["AYear"];
                        r2["Month"] = r["AMonth"];
                        r2[ReportCalculator.DEPARTMENT_FIELD_NAME] = r["DEPARTMENTID"];
                        r2[ReportCalculator.LOCATION_FIELD_NAME] = r["LOCATIONID"];
                        r2["FVALUE"] = r["FVALUE"];
                        tb.Rows.Add(r2);
                    }
                }

                if (addid != Guid.Empty)
                {
                    FRPTService.RemoveRefrence(addid);
                }
            }
            #endregion
            else
            {
                var sid = OpenCalcMutex(5);
                try
                {
                    tmp = GetConstCellDetailForFIC(rowid, colid);
                }
                catch
                {
                }
                CloseCalcMutex(sid);
                if (tmp != null)
                {
                    // A constant cell's detail rows are copied for every month 1 to 12 of every
                    // year from fromyear to toyear. For example, one year and two detail rows give
                    // 24 rows, and fromyear greater than toyear gives none.
                    for (int y2 = fromyear; y2 <= toyear; y2 ++)
                    {
                        for (int m2 = 1; m2 <= 12; m2++)
                        {
                            foreach (DataRow r in tmp.Rows)
                            {
                                var r2 = tb.NewRow();
                                r2["Year"] = y2;
                                r2["Month"] = m2;
                                r2[DEPARTMENT_FIELD_NAME] = r["DEPARTMENTID"];
                                r2[LOCATION_FIELD_NAME] = r["LOCATIONID"];
                                r2["FVALUE"] = r["FVALUE"];
                                tb.Rows.Add(r2);
                            }
                        }
                    }
                }
            }
            //结束获取明细
            return tb;
        }
        /// <summary>
        /// Filters CellValueDetail by report, row, column and year range only; months are not
        /// filtered here. The department and location each add an exists test over the
        /// child-listing function. Each extra ID adds another exists test, so a row must satisfy
        /// all of them.
        /// </summary>
        protected string GetAccountCellValueSQLOnlyForFIC(ReportRow row, ReportColumn col,
             int fromYear, int toYear,
            string department, string location,
            string adldepts, string adllocs)
        {
            var sql = string.Format(@"select AYear,AMonth,LocationID,DepartmentID,FVALUE from CellValueDetail a where RptInnerID='{0}' and RowInnerID='{1}' and ColInnerID='{2}' and AYear>={3} and AYear<={4}",
                           Report.InnerID.ToString(), row.InnerID.ToString(), col.InnerID.ToString(), fromYear, toYear);
            //NULL for BB
            if (!string.IsNullOrEmpty(department))
            {
                sql += string.Format(" and exists(select 1 from dbo.GetSimpleDeptWithAllChild('{0}')  where a.DepartmentID=ID)", EscapeSqlLiteral(department));
            }
            if (!string.IsNullOrEmpty(location))
            {
                sql += string.Format(" and exists(select 1 from dbo.GetSimpleLocWithAllChild('{0}')  where a.LocationID=ID)", EscapeSqlLiteral(location));
            }
            string sql2;
            if (!string.IsNullOrEmpty(adldepts))
            {
                sql2 = GetDeptsOrLocsSQLWhereOnlyForFic("dbo.GetSimpleDeptWithAllChild", DEPARTMENT_FIELD_NAME, adldepts);
                if (sql2 != "")
                {
                    sql = sql + sql2;
                }
            }
            if (!string.IsNullOrEmpty(adllocs))
            {
                sql2 = GetDeptsOrLocsSQLWhereOnlyForFic("dbo.GetSimpleLocWithAllChild", LOCATION_FIELD_NAME, adllocs);
                if (sql2 != "")
                {
                    sql = sql + sql2;
                }
            }
            return sql;
        }
        /// <summary>
        /// Multiple yields value*FVALUE, while Divide yields value/FVALUE, not the other way round:
        /// value 100 with FVALUE 4 gives 25. Apart from that expression and with(NOLOCK), the query
        /// matches the overload above.
        /// </summary>
        protected string GetAccountCellValueSQLOnlyForFIC(ReportRow row, ReportColumn col,
             int fromYear, int toYear,
            string department, string location,
            string adldepts, string adllocs, decimal value, OprType opr)
        {
            string fs;
            switch (opr)
            {
                case OprType.Multiple:
                    fs = "(" + value.ToString() + ")*FVALUE as FVALUE ";
                    break;
                case OprType.Divide:
                    fs = "(" + value.ToString() + ")/FVALUE as FVALUE ";
                    break;
                default:
                    fs = @"FVALUE as FVALUE ";
                    break;
            }

            var sql = string.Format(@"select AYear,AMonth,LocationID,DepartmentID," + fs + " from CellValueDetail a with(NOLOCK) where RptInnerID='{0}' and RowInnerID='{1}' and ColInnerID='{2}' and AYear>={3} and AYear<={4}",
                           Report.InnerID.ToString(), row.InnerID.ToString(), col.InnerID.ToString(), fromYear, toYear);
            //NULL for BB
            if (!string.IsNullOrEmpty(department))
            {
                sql += string.Format(" and exists(select 1 from dbo.GetSimpleDeptWithAllChild('{0}')  where a.DepartmentID=ID)", EscapeSqlLiteral(department));
            }
            if (!string.IsNullOrEmpty(location))
            {
                sql += string.Format(" and exists(select 1 from dbo.GetSimpleLocWithAllChild('{0}')  where a.LocationID=ID)", EscapeSqlLiteral(location));
            }
            string sql2;
            if (!string.IsNullOrEmpty(adldepts))
            {
                sql2 = GetDeptsOrLocsSQLWhereOnlyForFic("dbo.GetSimpleDeptWithAllChild", DEPARTMENT_FIELD_NAME, adldepts);
                if (sql2 != "")
                {
                    sql = sql + sql2;
                }
            }
            if (!string.IsNullOrEmpty(adllocs))
            {
                sql2 = GetDeptsOrLocsSQLWhereOnlyForFic("dbo.GetSimpleLocWithAllChild", LOCATION_FIELD_NAME, adllocs);
                if (sql2 != "")
                {
                    sql = sql + sql2;
                }
            }
            return sql;

        }

        /// <summary>
        /// Splits on the character whose code is 200 and skips blank pieces. For example, "A" +
        /// char 200 + "B" gives two " and exists(...)" lines, one per ID, which narrow the rows
        /// further. Callers check for null first, because Trim would throw on null.
        /// </summary>
        private string GetDeptsOrLocsSQLWhereOnlyForFic(string dbfun, string fieldname, string adlids)
        {
            if (string.IsNullOrEmpty(adlids.Trim()))
            {
                return "";
            }
            char gt = Convert.ToChar(200);
            var ids = adlids.Split(gt);


            var sbcond = new StringBuilder();
            foreach (var did in ids)
            {
                if (!string.IsNullOrEmpty(did.Trim()))
                {
                    string sqlx = string.Format(" and exists(select 1 from {0}('{1}')  where a.{2}=ID)",
                         dbfun, EscapeSqlLiteral(did), fieldname);
                    sbcond.AppendLine(sqlx);
                }
            }
            return sbcond.ToString();
        }

        /// <summary>
        /// Double the single quotes of a value that is put into a SQL string literal
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles every single quote, so a'b becomes a''b inside a quoted SQL literal. Null is
            // returned unchanged.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// 获取其它系统的常量内容
        /// </summary>
        /// <param name="constid"></param>
        /// <returns></returns>
        protected DataTable GetConstCellDetailForFIC(string constid)
        {
            // Runs the GetConstDetailForFIC procedure with the escaped constant ID and returns its
            // rows unchanged.
            return GetDataTableBySQLDirected(string.Format("exec GetConstDetailForFIC '{0}'", EscapeSqlLiteral(constid)));
        }

        /// <summary>
        /// The result table has the standard detail columns plus Key, Year and Month. Without
        /// report access it comes back empty. The database mutex is held for the whole fan-out and
        /// is released before any stored error is rethrown.
        /// </summary>
        public DataTable GetCellValueDetail(Guid rowid, Guid colid, 
            FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.ReportDataParam[] reportParam)
        {
            _LastError = null;
            CellValueDetailResult = CalculatorHelper.CreateEmptyCellValueDetailTable();
            CellValueDetailResult.Columns.Add("Key", typeof(Guid));
            CellValueDetailResult.Columns.Add("Year", typeof(Int32));
            CellValueDetailResult.Columns.Add("Month", typeof(Int32));
            if (!this.ACL.CanUseReport(this.Report.InnerID)) return CellValueDetailResult;
            _CellValues = new List<DataTable>();
            _CellThreads = 0;
            string sid = OpenCalcMutex(10);
            // The parameter object p is declared inside the loop, so each queued lambda captures
            // its own copy of the period values. Queueing pauses while more than ThreadPoolSize
            // items are still running.
            foreach (FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.ReportDataParam p0 in reportParam)
            {
                var p = new CalcCellDataParam();
                p.rowid = rowid;
                p.colid = colid;
                p.year = p0.Year;
                p.month = p0.Month;
                p.fromyear = p0.FromYear;
                p.frommon = p0.FromMonth;
                p.toyear = p0.ToYear;
                p.tomon = p0.ToMonth;
                p.department = p0.Department;
                p.location = p0 .Location;
                p.key = p0.Key;
                while (_CellThreads > ThreadPoolSize)
                    Thread.Sleep(10);
                Interlocked.Increment(ref _CellThreads);
                ThreadPool.QueueUserWorkItem(
                    new WaitCallback(x => { GetCellValueDetail(p); }));
            }
            while (_CellThreads > 0 && _LastError == null) System.Threading.Thread.Sleep(10);
            CloseCalcMutex(sid);
            if (_LastError != null) throw _LastError;
            return CellValueDetailResult;
        }

        /// <summary>
        /// One table shared by all workers of a single call, and replaced at the start of the next
        /// call.
        /// </summary>
        private DataTable CellValueDetailResult;
        /// <summary>
        /// Year, Month and Key come from the period parameter, not from the detail rows, so every
        /// row is tagged with the request that produced it. The decrement after the catch keeps the
        /// counter correct when the query throws.
        /// </summary>
        private void GetCellValueDetail(CalcCellDataParam p)
        {
            DataTable tmp = null;
            try
            {
                //根据 年月、部门、地点过滤
                tmp = this.GetCellValueDetail(p.rowid, p.colid, p.fromyear, p.frommon, p.toyear, p.tomon,
                    p.department, p.location);
                //过滤结束
                if (tmp != null)
                {
                    
                    foreach (DataRow tr in tmp.Rows)
                    {
                        lock (SycGetCellValueDetail)
                        {
                                DataRow r = CellValueDetailResult.NewRow();
                                r["Year"] = p.year;
                                r["Month"] = p.month;
                                r["Key"] = p.key;
                                r[DEPARTMENT_FIELD_NAME] = tr[DEPARTMENT_FIELD_NAME];
                                r[LOCATION_FIELD_NAME] = tr[LOCATION_FIELD_NAME];
                                r["FVALUE"] = tr["FVALUE"];
                                CellValueDetailResult.Rows.Add(r);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                FICHostEnvironment.WriteLogAsyc("Error", "FifrsDT", this.GetType().FullName + ".GetCellValueDetail",
                                                                  ex.Message, ex.ToString());
            }
            Interlocked.Decrement(ref _CellThreads);
        }

        /// <summary>
        /// Appends to the caller's list. Setting Capacity below the list's current Count throws
        /// ArgumentOutOfRangeException, so results should hold fewer than 1000 items per period
        /// beforehand. Unlike the DataTable version, queueing is not throttled, and the first
        /// worker error ends the wait and is rethrown here.
        /// </summary>
        public void GetCellValueDetail_FifrsDT(Guid rowid, Guid colid, List<ReportCellValue> results, 
            FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.ReportDataParam[] reportParam)
        {
            _LastError = null;
            if (!this.ACL.CanUseReport(this.Report.InnerID)) return;
            _CellThreads = 0;
            string sid = OpenCalcMutex(10);
            results.Capacity = reportParam.Length * 1000;
            foreach (FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.ReportDataParam p0 in reportParam)
            {
                var p = new CalcCellDataParam();
                p.rowid = rowid;
                p.colid = colid;
                p.year = p0.Year;
                p.month = p0.Month;
                p.fromyear = p0.FromYear;
                p.frommon = p0.FromMonth;
                p.toyear = p0.ToYear;
                p.tomon = p0.ToMonth;
                p.department = p0.Department;
                p.location = p0.Location;
                p.key = p0.Key;
                Interlocked.Increment(ref _CellThreads);
                ThreadPool.QueueUserWorkItem(
                    new WaitCallback(x => { GetCellValueDetail_FifrsDT(p,results); }));
            }
            while (_CellThreads > 0 && _LastError == null) System.Threading.Thread.Sleep(10);
            CloseCalcMutex(sid);
            if (_LastError != null) throw _LastError;

        }

        private void GetCellValueDetail_FifrsDT(CalcCellDataParam p, List<ReportCellValue> results)
        {
            try
            {
                DataTable tmp = this.GetCellValueDetail(p.rowid, p.colid, p.fromyear, p.frommon, p.toyear, p.tomon,
                    p.department, p.location);
                //过滤结束
                if (tmp != null && tmp.Rows.Count > 0)
                {
                    foreach (DataRow tr in tmp.Rows)
                    {
                        var r = new ReportCellValue();                            
                        r.Year = p.year;
                        r.Month = p.month;
                        r.Key = p.key;
                        r.DepartmentID = tr[DEPARTMENT_FIELD_NAME].ToString();
                        r.LocationID = tr[LOCATION_FIELD_NAME].ToString();
                        // A database NULL value becomes 0 rather than failing the conversion.
                        r.FValue = Convert.IsDBNull(tr["FVALUE"]) ? 0 : Convert.ToDecimal(tr["FVALUE"]);
                        lock (SycGetCellValueDetail)
                        {
                            results.Add(r);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _LastError = ex;
                FICHostEnvironment.WriteLogAsyc("Error", "FifrsDT", this.GetType().FullName
                    + ".GetCellValueDetail_FifrsDT", ex.Message, ex.ToString());
            }
            Interlocked.Decrement(ref _CellThreads);
        }

        /// <summary>
        /// The comma-separated departments and locations are split into lists, then turned into
        /// conditions. Reports with CanBeDataSource use the hidden-report rights and FifrsDTACL;
        /// all others use the normal rights. A FALSE_CONDITION for either list returns null, which
        /// the workers treat as no rows.
        /// </summary>
        private DataTable GetCellValueDetail(Guid rowinnerid, Guid colinnerid,
            int fromYear,int fromMonth, int toYear,  int toMonth,
            string departments, string locations)
        {
            //过滤部门
            string sql;
            List<string> list = new System.Collections.Generic.List<string>(); 
            CalculatorHelper.StringToList(list, departments, ',', true, true);
            if (Report.CanBeDataSource)
            {
                sql = GetDeptOrLocGlobalFilterSQLCondition_HRpt(list, true, ACL.CanUseAllHiddenRptDepartment());
            }
            else
            {
                sql =  GetDeptOrLocGlobalFilterSQLCondition(list, true, ACL.CanUseAllDepartment());
            }
            if (string.Compare(sql, FALSE_CONDITION, false) == 0)
            {
                return null;
            }
            string departSql = sql;
            //过滤地点
            sql="";
            list = new System.Collections.Generic.List<string>();
            CalculatorHelper.StringToList(list, locations, ',', true, true);
            if (Report.CanBeDataSource)
            {
                sql = GetDeptOrLocGlobalFilterSQLCondition_HRpt(list, false, ACL.CanUseAllHiddenRptLocation());
            }
            else
            {
                sql =  GetDeptOrLocGlobalFilterSQLCondition(list, false, ACL.CanUseAllLocation());
            }
            if (string.Compare(sql, FALSE_CONDITION, false) == 0)
            {
                return null;
            }
            string locSql = sql;

            //从FIC缓存中获取结果
            DataTable rst = CalculatorHelper.LoadCellValueDetailCache(Report.InnerID.ToString(), rowinnerid.ToString(),
                colinnerid.ToString(), UserID, fromYear, fromMonth, toYear, toMonth, departSql, locSql);
            if (rst == null)
            {
                //没有缓存结果，调用FIC接口取数据
                rst = this.GetOneCellValueDetail(rowinnerid, colinnerid, fromYear, fromMonth,
                    toYear, toMonth, departSql, locSql);
                //把获取的结果存储到FIC缓存中
                if (rst != null)
                {
                    ThreadPool.QueueUserWorkItem(
                        new WaitCallback(x =>
                        {
                            CalculatorHelper.SaveOneCellValueDetailToFICCache(Guid.NewGuid().ToString(),
                            UserID, Report.InnerID.ToString(), rowinnerid.ToString(), colinnerid.ToString(),
                            fromYear, fromMonth, toYear, toMonth, departSql, locSql, rst);
                        }));
                }
            }
            return rst;
        }

        /// <summary>
        /// Removes blank entries from the caller's list in place. No selection plus full
        /// hidden-report rights means no restriction. Otherwise the ID text from FifrsDTACL is
        /// placed as-is inside "in (...)", so it must already be a valid SQL value list.
        /// </summary>
        private string GetDeptOrLocGlobalFilterSQLCondition_HRpt(List<string> list,
    bool isDept, bool userHaveAllRights_HRpt)
        {
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (string.IsNullOrEmpty(list[i]) || list[i].Trim() == "")
                    {
                        list.RemoveAt(i);
                    }
                }
                if (list.Count == 0 && userHaveAllRights_HRpt)
                {//获取全部并有管理权限
                    return "";
                }
            }
            string ids = "";
            ids = this.GetDeptOrLocGlobalFilterID_HRpt(list, this.UserID, isDept, this.Report.InnerID.ToString());
            if (string.Compare(ids, FALSE_CONDITION, false) == 0)
            {//没有可用的ID
                return FALSE_CONDITION;
            }
            return string.Format(@"({0} in ({1}))", isDept ? DEPARTMENT_FIELD_NAME : LOCATION_FIELD_NAME, ids);
        }

        /// <summary>
        /// A null or whitespace answer from FifrsDTACL becomes FALSE_CONDITION, which the caller
        /// treats as no allowed IDs.
        /// </summary>
        private string GetDeptOrLocGlobalFilterID_HRpt(List<string> list, string userid, bool isDept,
            string rptIID)
        {
            string dept = this.FifrsDTACL.GetDeptOrLocGlobalFilterID_HRpt(list, isDept);
            if (!string.IsNullOrWhiteSpace(dept))
                return dept;
            return FALSE_CONDITION;
        }


        /// <summary>
        /// Always uses the MTD condition over BaseMonths to BaseMonthsTo, whatever the column type.
        /// </summary>
        protected string ConvertDateFilterToSQLConditionForFIC(ReportColumn col, int fromyear, int frommon, int toyear, int tomon)
        {

            var dt = new RptDateConvert(fromyear, frommon, toyear, tomon);
            return dt.GetMTDSQLCondition(col.BaseMonths, col.BaseMonthsTo);
        }

        /// <summary>
        /// Same short-circuits and joining order as GetQueryCondition, but with no date condition.
        /// </summary>
        protected string GetQueryConditionForFIC(ReportRow row, ReportColumn col, string addtionalFilter)
        {
            if (string.Compare(GlobalDepartmentsFilter, FALSE_CONDITION, true) == 0)
            {
                return FALSE_CONDITION;
            }
            if (string.Compare(GlobalLocationsFilter, FALSE_CONDITION, true) == 0)
            {
                return FALSE_CONDITION;
            }
            var accfilter = GetAccountFilter(row, col);
            if (string.Compare(accfilter, FALSE_CONDITION, true) == 0)
            {
                return FALSE_CONDITION;
            }
            //global depts & locs filter
            var gcond = CalculatorHelper.ConcatSQLCondition(this.GlobalDepartmentsFilter, this.GlobalLocationsFilter);

            //filter

            var cond = CalculatorHelper.ConcatSQLCondition(gcond, accfilter);
            if (!string.IsNullOrEmpty(addtionalFilter))
            {
                cond = CalculatorHelper.ConcatSQLCondition(cond, addtionalFilter);
            }
            return cond;

        }

        /// <summary>
        /// Merges src into dest by department and location, ignoring case. If dest starts empty,
        /// src is copied as-is without merging. Unmatched src objects are added by reference, so
        /// later sums change them. For example, dest (D1,L1,5) and src (d1,L1,3),(D2,L1,4) give
        /// (D1,L1,8),(D2,L1,4).
        /// </summary>
        protected static void SumOneCellValueDetailTable(List<ReportCellValue> dest, IEnumerable<ReportCellValue> src)
        {
            if (dest.Count == 0)
            {
                dest.AddRange(src);
                return;
            }
            var hasFind = false;
            foreach (ReportCellValue sr in src)
            {
                hasFind = false;
                foreach (ReportCellValue dr in dest)
                {
                    if (string.Compare(sr.DepartmentID, dr.DepartmentID, true) == 0
                        && string.Compare(sr.LocationID, dr.LocationID, true) == 0)
                    {
                        dr.FValue += sr.FValue;
                        hasFind = true;
                        break;
                    }
                }
                if (!hasFind)
                {
                    dest.Add(sr);
                }
            }
        }

        /// <summary>
        /// GetOrdinal throws when a required column is missing. The department and location columns
        /// must be non-null strings for GetString, and FVALUE must be a SQL decimal, although NULL
        /// values become 0.
        /// </summary>
        protected static ReportCellValue[] LoadReportCellValuesFromReader(SqlDataReader reader)
        {
            var list = new List<ReportCellValue>(1000);
            var idxDepartment = reader.GetOrdinal(DEPARTMENT_FIELD_NAME);
            var idxLocation = reader.GetOrdinal(LOCATION_FIELD_NAME);
            var idxFvalue = reader.GetOrdinal("FVALUE");
            while (reader.Read())
            {
                var rcv = new ReportCellValue();
                rcv.DepartmentID = reader.GetString(idxDepartment);
                rcv.LocationID = reader.GetString(idxLocation);
                rcv.FValue = reader.IsDBNull(idxFvalue) ? 0.0m : reader.GetDecimal(idxFvalue);
                list.Add(rcv);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Opens its own connection with a 100-second timeout and reads all rows before the
        /// connection is disposed. Unlike the helpers below, it does not retry.
        /// </summary>
        protected static ReportCellValue[] GetReportCellValueDetail(string sql)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(FIC.FICHostEnvironment.FrsDbConnectionString))
            {
                conn.Open();
                using (var cmd = new System.Data.SqlClient.SqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    using (var reader = cmd.ExecuteReader())
                    {
                        return ReportCalculator.LoadReportCellValuesFromReader(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Sum the rows of src into dest by department and location
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="src"></param>
        private static void SumOneCellValueDetailTable(DataTable dest, DataTable src)
        {
            // dest must already have the department, location and FVALUE columns. Values are read
            // through FIDbAccess with empty-string and zero defaults, so rows whose keys read the
            // same there merge, and their values add up.
            bool hasFind = false;
            foreach (DataRow sr in src.Rows)
            {
                string sd = Zenlanix.Data.FIDbAccess.GetFieldString(sr[DEPARTMENT_FIELD_NAME], string.Empty);
                string sl = Zenlanix.Data.FIDbAccess.GetFieldString(sr[LOCATION_FIELD_NAME], string.Empty);
                hasFind = false;

                foreach (DataRow dr in dest.Rows)
                {
                    string dd = Zenlanix.Data.FIDbAccess.GetFieldString(dr[DEPARTMENT_FIELD_NAME], string.Empty);
                    string dl = Zenlanix.Data.FIDbAccess.GetFieldString(dr[LOCATION_FIELD_NAME], string.Empty);
                    if (string.Compare(sd, dd, true) == 0
                        && string.Compare(sl, dl, true) == 0)
                    {
                        dr["FVALUE"] = Zenlanix.Data.FIDbAccess.GetFieldDecimal(dr["FVALUE"], 0.0m)
                                     + Zenlanix.Data.FIDbAccess.GetFieldDecimal(sr["FVALUE"], 0.0m);
                        hasFind = true;
                        break;
                    }
                }
                if (!hasFind)
                {
                    DataRow r0 = dest.NewRow();
                    r0[DEPARTMENT_FIELD_NAME] = sr[DEPARTMENT_FIELD_NAME];
                    r0[LOCATION_FIELD_NAME] = sr[LOCATION_FIELD_NAME];
                    r0["FVALUE"] = sr["FVALUE"];
                    dest.Rows.Add(r0);
                }
            }
        }

        /// <summary>
        /// Starts from an empty detail table and merges the tables in list order, so an empty list
        /// gives an empty table with the standard columns.
        /// </summary>
        protected static DataTable SumOneCellValueDetailTable(List<DataTable> tbs)
        {
            DataTable tb = CalculatorHelper.CreateEmptyCellValueDetailTable();
            foreach (DataTable tmp in tbs)
            {
                ReportCalculator.SumOneCellValueDetailTable(tb, tmp);
            }
            return tb;
        }

        /// <summary>
        /// Works like the hidden-report version, but checks permission in SQL. An empty selection
        /// without all-rights queries every ID from the root. For example, selected D1 with allowed
        /// descendants D11 and D12 gives "(DepartmentID in ('D11','D12'))".
        /// </summary>
        private string GetDeptOrLocGlobalFilterSQLCondition(List<string> list,
           bool isDept, bool userHaveAllRights)
        {
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (string.IsNullOrEmpty(list[i]) || list[i].Trim() == "")
                    {
                        list.RemoveAt(i);
                    }
                }
                if (list.Count == 0 && userHaveAllRights)
                {//获取全部并有管理权限
                    return "";
                }
            }
            string ids = "";
            ids = ReportCalculator.GetDeptOrLocGlobalFilterID(list, this.UserID, isDept, this.Report.InnerID.ToString());
            if (string.Compare(ids, FALSE_CONDITION, false) == 0)
            {//没有可用的ID
                return FALSE_CONDITION;
            }
            return string.Format(@"({0} in ({1}))", isDept ? DEPARTMENT_FIELD_NAME : LOCATION_FIELD_NAME, ids);
        }
        private static string GetDeptOrLocGlobalFilterID(List<string> list, string userid, bool isDept,
            string rptId)
        {
            // Keeps only IDs that are no row's pid, that is, entries with no children. Each
            // selected ID gets one such subquery, and they are joined with union.
            string sqlSub = @" select ID from dbo.GetDeptIDWithAllChild('{0}') where ID not in(select pid from Department) ";
            string sql =
               @"select distinct ID from({0}) a where dbo.UserCanUsesThisDepartment('{1}',ID,'{2}')=1  order by ID";
            if (!isDept)
            {
                sqlSub = @" select ID from dbo.GetLocIDWithAllChild('{0}') where ID not in(select pid from Location) ";
                sql =
                 @" select distinct ID from({0}) a where dbo.UserCanUsesThisLocation('{1}',ID,'{2}')=1  order by ID";
            }
            string sqlIn;
            StringBuilder sb = new StringBuilder();
            if (list == null || list.Count == 0)
            {
                {
                    sb.AppendFormat(sqlSub, "");
                }
            }
            else
            {

                foreach (var t in list)
                {
                    sqlIn = string.Format(sqlSub, EscapeSqlLiteral(t));
                    if (sb.Length == 0)
                    {
                        sb.AppendLine(sqlIn);
                    }
                    else
                    {
                        sb.AppendLine(" union ");
                        sb.AppendLine(sqlIn);
                    }
                }
            }
            // The final query removes duplicates, keeps only IDs the user-permission function
            // allows for this report, and sorts them. Each ID is then quoted and escaped into a
            // comma-separated list.
            sql = string.Format(sql, sb.ToString(), EscapeSqlLiteral(userid), rptId);
            var dt = FRPTService.GetDataTableBySQL(sql);
            if (dt.Rows.Count == 0)
            {//没有可用的ID
                return FALSE_CONDITION;
            }
            string ret = "";
            foreach (DataRow dr in dt.Rows)
            {
                if (ret == "")
                {
                    ret = string.Format("'{0}'", EscapeSqlLiteral(RPTPubFun.GetFieldStringValue(dr["ID"])));
                }
                else
                {
                    ret += string.Format(",'{0}'", EscapeSqlLiteral(RPTPubFun.GetFieldStringValue(dr["ID"])));
                }
            }
            return ret;
        }

        /// <summary>
        /// Must run after the filters are prepared, because both filter strings and the joined
        /// selections are part of the key. Any exception counts as a cache miss, and a hit needs
        /// both a result and a non-empty cache ID.
        /// </summary>
        private bool LoadCachedCalculateResult()
        {
            try
            {
                var cacheid = CalculatorHelper.GuidEmpty;
                string depts, locs;
                this.GetSelectedDeptsAndLocs(out depts, out locs);
                var rr = CalculatorHelper.LoadCachedCalculateResult(this.Report.InnerID.ToString(),
                    this.FromYear, this.FromMonth, this.ToYear, this.ToMonth,
                    this.UserID,
                    depts, locs, this.GlobalDepartmentsFilter, this.GlobalLocationsFilter,
                    out cacheid);
                if (rr != null && cacheid != CalculatorHelper.GuidEmpty)
                {
                    this.CalcID = cacheid;
                    this._CellResults = rr;
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Joins each list with commas in list order: ["A","B"] gives "A,B", and an empty list
        /// gives "". A different order yields a different string.
        /// </summary>
        private void GetSelectedDeptsAndLocs(out string depts, out string locs)
        {
            depts = "";
            locs = "";
            //选择的部门和地点
            foreach (var d in this.Departments)
            {
                depts = depts + "," + d;
            }
            if (depts != "") { depts = depts.Substring(1); }
            foreach (var d in this.Locations)
            {
                locs = locs + "," + d;
            }
            if (locs != "") { locs = locs.Substring(1); }

        }

        /// <summary>
        /// Runs on the background thread started by Calculate. Exceptions are swallowed so that
        /// thread never throws. The row is stored under CalcID with the same key fields that
        /// LoadCachedCalculateResult looks up.
        /// </summary>
        private void SaveCalculateResult()
        {
            try
            {
                string dp, lc;
                this.GetSelectedDeptsAndLocs(out dp, out lc);
                System.Data.DataTable tb = this._CellResults.ToTable();

                CalculatorHelper.SaveReportCalculateResult(this.CalcID, this.Report.InnerID.ToString(), this.FromYear,
                    this.FromMonth, this.ToYear, this.ToMonth, this.UserID, dp, lc,
                    this.GlobalDepartmentsFilter,
                    this.GlobalLocationsFilter, tb);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Polls the OpenCalcMutex procedure every 100 ms until it returns 0, then returns the new
        /// ID. The seconds value is passed as its third argument. Any exception returns an empty
        /// ID, and the caller goes on without the mutex.
        /// </summary>
        protected string OpenCalcMutex(int seconds)
        {
            string id = Guid.NewGuid().ToString();
            var sql = string.Format("exec OpenCalcMutex '{0}',1,{1}", id, seconds);
            try
            {
                while (FRPTService.GetDataRC1Int(sql) != 0)
                {
                    System.Threading.Thread.Sleep(100);
                }
                return id;
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Releases the mutex with a 120-second command timeout and ignores any error, including
        /// for an empty ID.
        /// </summary>
        protected void CloseCalcMutex(string id)
        {
            var sql = string.Format("exec CloseCalcMutex '{0}'", id);
            try
            {
                FRPTService.ExecDataSQL(sql, 120);
            }
            catch
            {
            }
        }
        /// <summary>
        /// 直接从SQLServer中取out的字段
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        protected static decimal GetRC1DecimalDirect(string sql)
        {
            // The connection is opened once and the scalar is tried up to six times, 10 ms apart;
            // the sixth failure is rethrown. No rows returns 0, while a NULL scalar fails the
            // conversion and counts as a failed attempt.
            using (var conn = new System.Data.SqlClient.SqlConnection(FIC.FICHostEnvironment.FrsDbConnectionString))
            {
                var cmd = new System.Data.SqlClient.SqlCommand(sql, conn);
                conn.Open();
                var i = 0;
                while (true)
                {
                    try
                    {
                        return Convert.ToDecimal(cmd.ExecuteScalar());
                    }
                    catch
                    {
                        i++;
                        if (i >= 6) { throw; }
                        System.Threading.Thread.Sleep(10);
                    }
                }
            }
        }

        /// <summary>
        /// Each attempt fills a fresh DataTable, so a partly filled failed attempt leaves nothing
        /// behind. The adapter opens and closes the connection itself, and the sixth failure is
        /// rethrown.
        /// </summary>
        protected static DataTable GetDataTableBySQLDirected(string sql)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(FIC.FICHostEnvironment.FrsDbConnectionString))
            {
                var da = new System.Data.SqlClient.SqlDataAdapter(
                    new System.Data.SqlClient.SqlCommand(sql, conn));
                var i = 0;
                while (true)
                {
                    i++;
                    try
                    {
                        DataTable rst = new DataTable();
                        da.Fill(rst);
                        return rst;
                    }
                    catch
                    {
                        if (i >= 6) { throw; }
                        System.Threading.Thread.Sleep(10);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first data source whose ID matches. Otherwise it returns a default with ID 0
        /// that points at the MonthlyData table.
        /// </summary>
        private FI.FIC.Contracts.DataObjects.FRS.GLDataSource
            GetGLDataSource(int i)
        {
            foreach (FI.FIC.Contracts.DataObjects.FRS.GLDataSource ls in GLDataSources)
            {
                if (i == ls.ID)
                {
                    return ls;
                }
            }
            return new FI.FIC.Contracts.DataObjects.FRS.GLDataSource()
            {
                ID = 0,
                Name = "GL",
                Tablename = "MonthlyData",
                Filter = ""
            };
        }

        /// <summary>
        /// Reads the scalar from dbo.GetConstValue with all three arguments escaped, using the same
        /// retry as GetRC1DecimalDirect.
        /// </summary>
        protected decimal GetConstValue(string constId, string deptId, string locId)
        {
            return ReportCalculator.GetRC1DecimalDirect(
                    string.Format("select dbo.GetConstValue('{0}','{1}','{2}')",
                        EscapeSqlLiteral(constId), EscapeSqlLiteral(deptId), EscapeSqlLiteral(locId)));
        }

        #region 报表计算结果相关

        /// <summary>
        /// Needs _CellResults, which exists only after Calculate gets past the access and extension
        /// steps.
        /// </summary>
        protected bool ExistCellValue(int rowidx, int colidx)
        {
            return this._CellResults.Exists(rowidx, colidx);
        }

        /// <summary>
        /// A missing cell reads as 0 with empty department and location lists, so formulas can
        /// refer to cells that have not been set.
        /// </summary>
        protected decimal GetCellValue(int rowidx, int colidx, out string depts, out string locs)
        {
            depts = string.Empty;
            locs = string.Empty;
            ReportResult rr = this._CellResults.GetCell(rowidx, colidx);
            if (rr == null)
            {
                return 0.0m;
            }
            depts = rr.Departments;
            locs = rr.Locations;
            return rr.Value;

        }
        protected void SetCellData(int rowidx, int colidx, decimal value, string strvalue, string depts, string locs)
        {
            this._CellResults.SetCellData(rowidx, colidx, value, strvalue, depts, locs);
        }

        /// <summary>
        /// Subclasses map a row and column to their indices and store the value there.
        /// </summary>
        protected abstract void SetCellData(ReportRow row, ReportColumn col, decimal v, string depts, string locs);

        #endregion

        /// <summary>
        /// For example, 2 digits give "#,##0.00", and 0 or fewer digits give "#,##0", which has no
        /// decimal part.
        /// </summary>
        protected static string GetDigitsFormatString(int digits)
        {
            string ssf = "#,##0";
            if (digits > 0)
            {
                string ss = "";
                ssf = ssf + "." + ss.PadRight(digits, '0');
            }
            return ssf;
        }
        /// <summary>
        /// Joins the non-empty filters with " or " and wraps them in parentheses. For example, two
        /// ranges give "(r1 or r2)", and all-empty filters give "".
        /// </summary>
        protected static string ConvertAccountFiltersToSQLCondition(AccountFilter[] afs)
        {
            var ret = "";
            var cond = "";
            foreach (var r in afs)
            {
                cond = ReportCalculator.ConvertAccountFilterToSQLCondition(r);
                if (cond == "") { continue; }
                if (ret == "")
                {
                    ret = cond;
                }
                else
                {
                    ret = ret + " or " + cond;
                }
            }
            if (ret != "") { ret = "(" + ret + ")"; }
            return ret;
        }
        /// <summary>
        /// Both bounds are inclusive string comparisons on FullAccount. From "1000" and To "1999"
        /// give "((FullAccount&gt;='1000') and (FullAccount&lt;='1999'))", and a filter with only
        /// one bound returns that single comparison.
        /// </summary>
        protected static string ConvertAccountFilterToSQLCondition(AccountFilter af)
        {
            if (af.IsEmpty) { return ""; }
            var fromAcc = af.From;
            if (fromAcc != "")
            {
                fromAcc = string.Format("({0}>='{1}')", ACCOUNT_FIELD_NAME, EscapeSqlLiteral(fromAcc));
            }
            var toAcc = af.To;
            if (toAcc != "") { toAcc = string.Format("({0}<='{1}')", ACCOUNT_FIELD_NAME, EscapeSqlLiteral(toAcc)); }
            if (fromAcc != "" && toAcc != "")
            {
                return "(" + fromAcc + " and " + toAcc + ")";
            }
            else if (fromAcc == "" && toAcc == "")
            {
                return "";
            }
            else if (fromAcc != "")
            {
                return fromAcc;
            }
            return toAcc;

        }

    }
}
