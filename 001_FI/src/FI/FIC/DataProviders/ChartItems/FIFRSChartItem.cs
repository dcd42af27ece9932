/*
 * Builds the data for a chart backed by one report from ReportService. It picks the report id from
 * the chart's Y entries, loads the user's department and location trees and the year and month
 * lists, and turns the chart filters into pivot choices. DoPrepareForLoadData runs PrepareData,
 * which fills the tables, the parent-to-children maps and the ID-form department and location
 * filters held in fields. DoCalculate reads those fields to resolve @first/@last, build a
 * ReportDisplayParam from the pivot selections, fetch the display data and fill the pivot result
 * tables. It then calls Clean, which drops that state, so a prepare must come before every
 * calculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Models;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Contracts.DataObjects.Chart;
using ChartFilter = FI.FIC.Contracts.DataObjects.BaseObject.ChartFilter;
using FI.FIC.FrsCalculator;

namespace FI.FIC.DataProviders.ChartItems
{
    /// <summary>
    /// This is for FRPT report data
    /// </summary>
    internal class FIFRSChartItem : CustomizableChartItem
    {
        /// <summary>
        /// Until GetFIRSYearMonthList replaces it, this holds the raw table from GetUserYears.
        /// GetALLYearMonthData reads that table's first column as the fiscal year. After the swap
        /// it is a one-column ID table of distinct calendar years left by the chart filters, sorted
        /// ascending. _monthDT goes through the same swap.
        /// </summary>
        private DataTable _yearDT;
        private DataTable _fiscalYearDT;
        private DataTable _monthDT;
        private DataTable _fiscalMonthDT;
        /// <summary>
        /// The period tables have a string ID column holding year*100+month as text, such as
        /// "202403". They are set only from the result of GetFIRSYearMonthList.
        /// </summary>
        private DataTable _periodDT;
        private DataTable _fiscalPeriodDT;
        /// <summary>
        /// Rows carry ID, PID and Description. PrepareData prunes this table with the
        /// ancestor-widened department filters, so every later lookup on it sees only the rows that
        /// passed them.
        /// </summary>
        private DataTable _depDT; //Department
        private DataTable _locDT; //Location

        /// <summary>
        /// Number of months between fiscal and calendar dates. GetALLYearMonthData subtracts it
        /// from each fiscal year/month to get the calendar year/month.
        /// </summary>
        private int _offset = 0; //fiscal year offset

        /// <summary>
        /// Created in PrepareData and set to null by Clean. DoCalculate only fetches report data
        /// and does its post-processing while this is present.
        /// </summary>
        private FrsCalculator.ReportService _frptServer;
        /// <summary>
        /// Set in PrepareData. Its UserID feeds the department and location queries and the userID
        /// of the report parameters.
        /// </summary>
        private UserItem _user;

        //Record the departments relationship
        private Dictionary<string, List<string>> _depChildren;
        /// <summary>
        /// Both maps take a lower-cased PID to the lower-cased IDs under it, so a key exists only
        /// for a node with at least one child. Roots sit under the key "". Later code uses
        /// ContainsKey to tell a parent from a leaf.
        /// </summary>
        private Dictionary<string, List<string>> _locChildren;

        //Indicate whether multi select is avaliable to select department or location
        private bool _CanMultiSelectLocation = false;
        /// <summary>
        /// Both flags default to false and are overwritten from the report's options in
        /// PrepareData. They trim pivot selections in SyncMultiSelectToFRPT and set CanMutiSelect
        /// in ConstructPivotResults.
        /// </summary>
        private bool _CanMultiSelectDepartment = false;

        /// <summary>
        /// Department filters rewritten to the ID column. IsValid uses them to check each candidate
        /// leaf ID in GetAnalyzedDepartmentID.
        /// </summary>
        private List<ChartFilter> _depFilters;  //dep filter except levels filter
        /// <summary>
        /// Clone of _depFilters whose values are widened with every ancestor and turned into "in"
        /// lists. FilterPivotResult uses it, so pruning keeps the path from a root down to each
        /// selected node.
        /// </summary>
        private List<ChartFilter> _depFilters2; //dep filter except levels filter backup
        /// <summary>
        /// Location counterparts of the two department filter lists, built the same way and used
        /// the same way.
        /// </summary>
        private List<ChartFilter> _locFilters;  //loc filter except levels filter
        private List<ChartFilter> _locFilters2; //loc filter except levels filter backup

        //record the FRPT report id
        private Guid _frptIID = Guid.Empty;

        /// <summary>
        /// build a ChartItem instance
        /// </summary>
        /// <param name="chartStructure"></param>
        public FIFRSChartItem(BaseChartStructure chartStructure)
            : base(chartStructure)
        {

        }

        /// <summary>
        /// DataTable instance cannot be serialized
        /// so, we re - retrieve the data when draw
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        protected override DataTableProvider.DataTableResult LoadDataFromDataSource(ChartResultData result)
        {
            // No data is read here. The report data is fetched in DoCalculate, so this override
            // only stamps LastDataLoadTime and returns null.
            LastDataLoadTime = DateTime.Now;
            return null;
        }

        /// <summary>
        /// DoPrepareForLoadData
        /// </summary>
        protected override void DoPrepareForLoadData()
        {
            // The filter helper is created for this user first, because PrepareData clones and
            // rewrites the chart filters through it. DoCalculate later depends on the fields
            // PrepareData fills.
            _filterHelper = new DataTableProvider.FiltersHelper(UserIID);
            InitPivotInfo();
            PrepareData();
        }

        /// <summary>
        /// 准备数据
        /// </summary>
        private void PrepareData()
        {
            //user
            //如果user为null则抛出异常，停止操作
            this._user = UserManager.GetUser(this.UserIID.ToString());
            // A missing user stops the load with an Unidentified error. The department and
            // location queries below need the user's UserID.
            if (this._user == null)
            {
                throw FIError.Exception((uint)FIErrors.Unidentified,"Login user is null.");
            }
            // The report id is reset on every prepare. It stays empty when the chart has no Y
            // entries, and CreateFIFRSException then raises its empty-id error after the
            // calculation.
            this._frptIID = Guid.Empty;
            this._frptServer = new ReportService();
            if (Data.YS != null && Data.YS.Count > 0)
            {
                Guid GivenYIID = Guid.Empty;
                if (Data.YS.Count > 0)
                {
                    // The wanted Y is Args.YIID, or Data.DefaultY parsed as a Guid when Args.YIID
                    // is empty. Each ChartY is matched by IID, ignoring case, and the matching
                    // one's CellExpression is parsed as the report id. When none matches, the
                    // first Y's CellExpression is used. new Guid throws FormatException for a
                    // string that is not a GUID, so a malformed DefaultY or CellExpression aborts
                    // the prepare.
                    GivenYIID = Args.YIID == Guid.Empty ? new Guid(Data.DefaultY) : Args.YIID;

                    foreach (ChartY cy in Data.YS)
                    {
                        if (cy.IID.ToUpper() == GivenYIID.ToString().ToUpper())
                        {
                            this._frptIID = new Guid(cy.CellExpression);
                            break;
                        }
                    }

                    if (this._frptIID == Guid.Empty)
                    {
                        this._frptIID = new Guid(Data.YS[0].CellExpression);
                    }
                }
            }

            // hidden stays 0 when there is no report id. Otherwise it takes IsHiddenReport's value
            // for this report in the default language and is passed to the department and location
            // queries.
            int hidden = 0;
            if (!_frptIID.Equals(Guid.Empty))
            {
                var frptIIDs = new List<Guid>() { this._frptIID };
                hidden = this._frptServer.IsHiddenReport(frptIIDs, FICUtility.DefaultLanguageCode);
            }
            bool multiDep, multiLoc;
            // The report's multi-select options are requested even when the report id is empty.
            // The out values go straight into the two flags.
            _frptServer.GetReportMutilSelectOption(_frptIID, out multiDep, out multiLoc);
            this._CanMultiSelectDepartment = multiDep;
            this._CanMultiSelectLocation = multiLoc;
            //department
            this._depDT = this._frptServer.GetUserDepartments(this._user.UserID, hidden, _frptIID.ToString());
            // Groups IDs under their PID, both lower-cased. Convert.ToString turns a DBNull PID
            // into "", so roots collect under the key "". Example: rows (A,""), (B,A), (C,A) give
            // {"": [a], "a": [b, c]}. The map is built before _depDT is pruned further down, so it
            // describes the user's full department tree.
            this._depChildren = (from it in this._depDT.AsEnumerable()
                                 group Convert.ToString(it["ID"]).ToLower()
                                       by Convert.ToString(it["PID"]).ToLower() into g
                                       select g).ToDictionary(g => g.Key, g => g.ToList());
            //location
            this._locDT = this._frptServer.GetUserLocations(this._user.UserID, hidden, _frptIID.ToString());
            // Same parent-to-children map for locations, with the same lower-casing and the same
            // empty key for roots. It is also built before _locDT is pruned.
            this._locChildren = (from it in this._locDT.AsEnumerable()
                                 group Convert.ToString(it["ID"]).ToLower()
                                       by Convert.ToString(it["PID"]).ToLower() into g
                                       select g).ToDictionary(g => g.Key, g => g.ToList());
            

            //year
            this._yearDT = this._frptServer.GetUserYears();
            //month
            this._monthDT = this._frptServer.GetUserMonths();
            //fiscalyearoffset
            this._offset = this._frptServer.GetFiscalPeriodOffset();

            ////prepare chart filters
            List<ChartFilter> tmpFilters = new List<ChartFilter>();
            if (Data.Filters != null)
            {
                // From here on only the list returned by the helper's Clone is edited. System
                // parameters in each filter are resolved on that list before the filters are split
                // by column. With no chart filters, the list stays empty and the time and tree
                // tables are kept whole.
                tmpFilters = this._filterHelper.Clone(Data.Filters);
                foreach (ChartFilter it in tmpFilters)
                {
                    this._filterHelper.ProcessSystemParamForFilter(it, true, this.UserIID.ToString());
                }
            }
            // The time filters are joined into one DataView row-filter expression, which is
            // evaluated against the year-month grid built below. Example: a year filter "between"
            // "2022,2023" and a month filter "=" "3" give "(year >= 2022 and year <= 2023) and
            // (month = 3)". A piece is appended only when it is not empty.
            string strfilter = "";
            string strfilter2 = "";
            //year
            var tmpList1 = this.GetSpecifiedFieldFilters(tmpFilters, "year");
            strfilter = GetFilterString(tmpList1, DBDataType.INT);
            //fiscalyear
            var tmpList2 = this.GetSpecifiedFieldFilters(tmpFilters, "fiscalyear");
            strfilter2 = this.GetFilterString(tmpList2, DBDataType.INT);
            if (!string.IsNullOrEmpty(strfilter2))
            {
                strfilter = string.IsNullOrEmpty(strfilter) ? strfilter2 : strfilter + " and " + strfilter2;
            }
            //month
            var tmpList3 = this.GetSpecifiedFieldFilters(tmpFilters, "month");
            strfilter2 = this.GetFilterString(tmpList3, DBDataType.INT);
            if (!string.IsNullOrEmpty(strfilter2))
            {
                strfilter = string.IsNullOrEmpty(strfilter) ? strfilter2 : strfilter + " and " + strfilter2;
            }
            //fiscalmonth
            var tmpList4 = this.GetSpecifiedFieldFilters(tmpFilters, "fiscalmonth");
            strfilter2 = this.GetFilterString(tmpList4, DBDataType.INT);
            if (!string.IsNullOrEmpty(strfilter2))
            {
                strfilter = string.IsNullOrEmpty(strfilter) ? strfilter2 : strfilter + " and " + strfilter2;
            }
            //period
            var tmpList5 = this.GetSpecifiedFieldFilters(tmpFilters, "period");
            // Period and fiscal period are built as strings, so their values are quoted. The
            // grid's Period and FiscalPeriod columns are string columns holding text such as
            // "202403".
            strfilter2 = this.GetFilterString(tmpList5, DBDataType.STRING);
            if (!string.IsNullOrEmpty(strfilter2))
            {
                strfilter = string.IsNullOrEmpty(strfilter) ? strfilter2 : strfilter + " and " + strfilter2;
            }
            //fiscalperiod
            var tmpList6 = this.GetSpecifiedFieldFilters(tmpFilters, "fiscalperiod");
            strfilter2 = this.GetFilterString(tmpList6, DBDataType.STRING);
            if (!string.IsNullOrEmpty(strfilter2))
            {
                strfilter = string.IsNullOrEmpty(strfilter) ? strfilter2 : strfilter + " and " + strfilter2;
            }

            // The year and month lists are crossed into every fiscal/calendar combination. The
            // filter expression keeps the matching rows, and the six time fields are replaced by
            // sorted distinct lists of what is left. A filter on one column therefore narrows the
            // other lists to values that still occur in a surviving row.
            DataTable ymDT = this.GetALLYearMonthData(this._yearDT, this._monthDT, this._offset);
            Dictionary<string, DataTable> ylst = this.GetFIRSYearMonthList(ymDT, strfilter);
            this._yearDT = ylst["year"];
            this._fiscalYearDT = ylst["fiscalyear"];
            this._monthDT = ylst["month"];
            this._fiscalMonthDT = ylst["fiscalmonth"];
            this._periodDT = ylst["period"];
            this._fiscalPeriodDT = ylst["fiscalperiod"];


            // Department filters can arrive on four columns. The name and type-name filters are
            // first turned into ID filters by looking up Description in _depDT. The lists hold the
            // same filter objects as tmpFilters, so the rewrites below change those objects in
            // place.
            var tmpDepIDFilters = this.GetSpecifiedFieldFilters(tmpFilters, "department");
            var tmpDepNameFilters = this.GetSpecifiedFieldFilters(tmpFilters, "departmentname");
            this.ConvertNameToIDFilter(tmpDepNameFilters, this._depDT);
            var tmpDepTypeFilters = this.GetSpecifiedFieldFilters(tmpFilters, "departmenttype");
            var tmpDepTypeNameFilters = this.GetSpecifiedFieldFilters(tmpFilters, "departmenttypename");
            this.ConvertNameToIDFilter(tmpDepTypeNameFilters, this._depDT);
            tmpDepIDFilters.AddRange(tmpDepNameFilters);
            tmpDepIDFilters.AddRange(tmpDepTypeFilters);
            tmpDepIDFilters.AddRange(tmpDepTypeNameFilters);

            foreach (ChartFilter itfilter in tmpDepIDFilters)
            {
                // ChangeFilterAndPivotValues works on the ID/PID tree of _depDT, and when it
                // returns a list, ChangeChartFilter applies it to the filter. Whether or not new
                // values came back, the column is then set to ID, so every department filter
                // targets the ID column of _depDT and the pivot tables.
                List<object> tempFilterValueNew = this._filterHelper.ChangeFilterAndPivotValues(itfilter.OperationString, itfilter.FilterValue, "ID", "PID", this._depDT, DBDataType.STRING);
                if (tempFilterValueNew != null)
                {
                    this._filterHelper.ChangeChartFilter(itfilter, tempFilterValueNew);
                }
                itfilter.ColumnName = "ID";
            }
            this._depFilters = tmpDepIDFilters;
            // Two filter sets are kept: _depFilters as rewritten above, and a clone widened with
            // ancestors. _depDT itself is then pruned with the widened set, which affects every
            // later use of the table. _depChildren still reflects the unpruned tree.
            this._depFilters2 = this._filterHelper.Clone(tmpDepIDFilters);
            foreach (ChartFilter cf in _depFilters2)
            {
                GetParentNodes(cf, _depChildren);
            }
            FilterPivotResult(this._depFilters2, this._depDT);

            // Locations follow the same path with only ID and name filters. The filters are
            // converted, rewritten to ID, kept in _locFilters, widened with ancestors into
            // _locFilters2, and used to prune _locDT.
            var tmpLocIDFilters = this.GetSpecifiedFieldFilters(tmpFilters, "location");
            var tmpLocNameFilters = this.GetSpecifiedFieldFilters(tmpFilters, "locationname");
            this.ConvertNameToIDFilter(tmpLocNameFilters, this._locDT);
            tmpLocIDFilters.AddRange(tmpLocNameFilters);
            foreach (ChartFilter itfilter in tmpLocIDFilters)
            {
                List<object> tempFilterValueNew = this._filterHelper.ChangeFilterAndPivotValues(itfilter.OperationString, itfilter.FilterValue, "ID", "PID", this._locDT, DBDataType.STRING);
                if (tempFilterValueNew != null)
                {
                    this._filterHelper.ChangeChartFilter(itfilter, tempFilterValueNew);
                }
                itfilter.ColumnName = "ID";
            }
            _locFilters = tmpLocIDFilters;
            this._locFilters2 = this._filterHelper.Clone(tmpLocIDFilters);
            foreach (ChartFilter cf in _locFilters2)
            {
                GetParentNodes(cf, _locChildren);
            }
            FilterPivotResult(this._locFilters2, this._locDT);
        }
        /// <summary>
        /// Rewrites one filter into an "in" list of its values plus all their ancestors. "in"
        /// values are split on commas; "is null", "is not null" and an "in" with a null value are
        /// left untouched. Any other operator is treated as a single value, so "=" or "&gt;" also
        /// become "in" lists. Example with {"": [a], "a": [b], "b": [c]}: "= c" becomes "in c,b,a".
        /// </summary>
        private void GetParentNodes(ChartFilter cf, Dictionary<string, List<string>> children)
        {
            string[] vals = null;
            if (string.Equals(cf.OperationString, "in", StringComparison.OrdinalIgnoreCase))
            {
                vals = cf.FilterValue == null ? null : cf.FilterValue.Split(',');
            }
            else if (!string.Equals(cf.OperationString, "is null", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(cf.OperationString, "is not null", StringComparison.OrdinalIgnoreCase))
            {
                vals = new string[] { cf.FilterValue };
            }
            if (vals != null)
            {
                // Each value comes first, followed by its ancestors. Distinct drops repeats when
                // values share ancestors. Ancestors come back lower-cased from the map while the
                // values keep their own casing; FilterPivotResult ignores case when matching.
                List<string> parentsAll = new List<string>();
                foreach (string str in vals)
                {
                    List<string> pareants = GetParentNodes(str, children);
                    parentsAll.Add(str);
                    parentsAll.AddRange(pareants);
                }
                cf.FilterValue = string.Join(",", parentsAll.Distinct().ToArray());
                cf.OperationString = "in";
            }
        }
        /// <summary>
        /// Walks upward by scanning every parent key whose child list holds str, ignoring case, and
        /// recursing on that key. The empty root key is skipped, so a root adds nothing. A node
        /// listed under several parents collects the ancestors of each, and an unknown value gives
        /// an empty list.
        /// </summary>
        private List<string> GetParentNodes(string str, Dictionary<string, List<string>> children)
        {
            List<string> res = new List<string>();
            foreach (KeyValuePair<string,List<string>> kp in children)
            {
                if (kp.Value.Exists(o=>o.Equals(str,StringComparison.OrdinalIgnoreCase)) && !string.IsNullOrEmpty(kp.Key))
                {
                    res.Add(kp.Key);
                    var pars = GetParentNodes(kp.Key, children);
                    res.AddRange(pars);
                }
            }
            return res;
        }
        /// <summary>
        /// 从filters中获取所有指定条件的的sql语句
        /// </summary>
        /// <param name="filters"></param>
        /// <param name="dbType"></param>
        /// <returns></returns>
        private string GetFilterString(List<ChartFilter> filters, DBDataType dbType)
        {
            string op_str = "";
            if (filters != null)
            {
                foreach (ChartFilter it in filters)
                {
                    if (string.IsNullOrEmpty(op_str))
                    {
                        op_str = this.GetFilterString(it, dbType);
                    }
                    else
                    {
                        string tempStr = this.GetFilterString(it, dbType);
                        if (!string.IsNullOrEmpty(tempStr))
                        {
                            op_str = op_str + " and " + tempStr;
                        }
                    }
                }
            }
            return op_str;
        }
        /// <summary>
        /// 获取指定条件的sql语句
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="dbType"></param>
        /// <returns></returns>
        private string GetFilterString(ChartFilter filter, DBDataType dbType)
        {
            string op_str = "";
            string[] strarray = null;
            if (filter != null)
            {
                switch (filter.OperationString.ToLower())
                {
                    case "is null":
                    case "is not null":
                        // Null tests ignore the value and keep the operator text as the filter
                        // wrote it.
                        op_str = "(" + filter.ColumnName + " " + filter.OperationString + ")";
                        break;
                    case "in":
                        if (dbType == DBDataType.INT)
                        {
                            op_str = "(" + filter.ColumnName + " " + filter.OperationString + "( " + filter.FilterValue + "))";
                        }
                        else
                        {
                            strarray = filter.FilterValue.Split(',');
                            op_str = "(" + filter.ColumnName + " " + filter.OperationString + " ('" + string.Join("','", strarray) + "'))";
                        }
                        break;
                    case "between":
                        if (dbType == DBDataType.INT)
                        {
                            strarray = filter.FilterValue.Split(',');
                            if (strarray.Length == 2)
                            {
                                // Between is written as two inclusive bounds. Example: "1,6" on
                                // month gives "(month >= 1 and month <= 6)".
                                op_str = "(" + filter.ColumnName + " >= " + strarray[0] + " and " + filter.ColumnName + " <= " + strarray[1] + ")";
                            }
                            else
                            {
                                op_str = "(" + filter.ColumnName + " = 0)";
                            }
                        }
                        else
                        {
                            strarray = filter.FilterValue.Split(',');
                            if (strarray.Length == 2)
                            {
                                op_str = "(" + filter.ColumnName + " >= '" + strarray[0] + "' and " + filter.ColumnName + " <= '" + strarray[1] + "')";
                            }
                            else
                            {
                                op_str = "(" + filter.ColumnName + " = '" + 0 + "')";
                            }
                        }
                        break;
                    default:
                        if (dbType == DBDataType.INT)
                        {
                            // Any other operator, such as "=" or ">=", is placed between column
                            // and value as written, so it has to be valid DataView expression
                            // syntax.
                            op_str = "(" + filter.ColumnName + " " + filter.OperationString + " " + filter.FilterValue + ")";
                        }
                        else
                        {
                            op_str = "(" + filter.ColumnName + " " + filter.OperationString + " '" + filter.FilterValue + "')";
                        }
                        break;
                }
            }
            return op_str;
        }
        /// <summary>
        /// 从chartfilters中获取指定字段的所有条件
        /// </summary>
        /// <param name="filters"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private List<ChartFilter> GetSpecifiedFieldFilters(List<ChartFilter> filters, string fieldName)
        {
            List<ChartFilter> li = new List<ChartFilter>();
            foreach (ChartFilter it in filters)
            {
                if (string.Equals(fieldName, it.ColumnName, StringComparison.OrdinalIgnoreCase))
                {
                    li.Add(it);
                }
            }
            return li;
        }
        /// <summary>
        /// 将chartfiltet中name的条件转成ID的条件
        /// </summary>
        /// <param name="filters"></param>
        /// <param name="sourceDT"></param>
        private void ConvertNameToIDFilter(List<ChartFilter> filters, DataTable sourceDT)
        {
            foreach (ChartFilter it in filters)
            {
                List<object> objarray = this.GetValueFieldValByDisplayField("ID", "Description", it.FilterValue, it.OperationString,
                    sourceDT, DBDataType.STRING, DBDataType.STRING);
                it.FilterValue = string.Join(",", objarray.Select(r => r.ToString()).ToArray());
            }
        }
        /// <summary>
        /// 通过显示字段的值获取对应的真实存储字段的值
        /// </summary>
        /// <param name="valField"></param>
        /// <param name="displayField"></param>
        /// <param name="value"></param>
        /// <param name="operationstring"></param>
        /// <param name="sourceDT"></param>
        /// <param name="idTyp"></param>
        /// <param name="desTyp"></param>
        /// <returns></returns>
        private List<object> GetValueFieldValByDisplayField(string valField, string displayField, string value, string operationstring,
    DataTable sourceDT, DBDataType idTyp, DBDataType desTyp)
        {
            if (value == null)
            {
                value = "";
            }

            List<object> result = new List<object>();
            if (string.IsNullOrEmpty(valField) || string.IsNullOrEmpty(valField.Trim()) || string.IsNullOrEmpty(displayField)
                || string.IsNullOrEmpty(displayField.Trim()) || sourceDT == null)
            {
                return result;
            }

            string[] vals = null;
            List<object> comparelist = new List<object>();
            // Only the switch uses the trimmed, lower-cased operator. The "between" and "in" steps
            // after the scan compare the original text, ignoring case.
            string tempop = operationstring.Trim().ToLower();
            switch (tempop)
            {
                case "=":
                case ">=":
                case "<=":
                case ">":
                case "<":
                case "<>":
                    comparelist.Add(value);
                    break;
                case "in":
                    vals = value.Split(',');
                    foreach (string s in vals)
                    {
                        comparelist.Add(s);
                    }
                    break;
                case "between":
                    vals = value.Split(',');
                    if (vals.Length != 2)
                    {
                        return result;
                    }
                    foreach (string s in vals)
                    {
                        comparelist.Add(s);
                    }
                    break;

            }

            // Every row is tested against every wanted value with CompareTwo on desTyp. Duplicate
            // descriptions therefore yield several IDs, and a row is added once for each value it
            // matches.
            foreach (DataRow dr in sourceDT.Rows)
            {
                foreach (object val in comparelist)
                {
                    if (this.CompareTwo(dr[displayField], val, desTyp) == 0)
                    {
                        result.Add(dr[valField]);
                    }
                }
            }

            // For "between" with two or more hits, the hits are reduced to their smallest and
            // largest under idTyp and returned as one "min,max" string. Example: "North,South"
            // matching IDs "7" and "3" compared as strings gives "3,7". With a single hit, that ID
            // is returned as it is.
            if (string.Equals(operationstring, "between", StringComparison.OrdinalIgnoreCase))
            {
                if (result.Count > 1)
                {
                    object obj1 = result[0];
                    object obj2 = result[1];
                    foreach (object obj in result)
                    {
                        if (this.CompareTwo(obj1, obj, idTyp) > 0)
                        {
                            obj1 = obj;
                        }
                        if (this.CompareTwo(obj2, obj, idTyp) < 0)
                        {
                            obj2 = obj;
                        }
                    }
                    result.Clear();
                    result.Add(obj1 + "," + obj2);
                }
            }
            else if (string.Equals(operationstring, "in", StringComparison.OrdinalIgnoreCase))
            {
                // For "in" the IDs are de-duplicated and joined into one comma string, so the list
                // ends with exactly one element. That element is "" when nothing matched.
                var templist = result.Select(r => r.ToString()).Distinct().ToArray();
                string templist_str = string.Join(",", templist);
                result.Clear();
                result.Add(templist_str);
            }

            return result;
        }
        /// <summary>
        /// 比较两个值
        /// </summary>
        /// <param name="val1"></param>
        /// <param name="val2"></param>
        /// <param name="typ"></param>
        /// <returns></returns>
        private int CompareTwo(object val1, object val2, DBDataType typ)
        {
            if (val1 == null || val1 is DBNull)
            {
                val1 = "";
            }
            if (val2 == null || val2 is DBNull)
            {
                val2 = "";
            }
            int res = -1;
            switch (typ)
            {
                case DBDataType.BOOLEAN:
                    bool tmp_bl1 = Convert.ToBoolean(val1);
                    bool tmp_bl2 = Convert.ToBoolean(val2);
                    if (tmp_bl1 && !tmp_bl2)
                    {
                        res = 1;
                    }
                    else if (!tmp_bl1 && tmp_bl2)
                    {
                        res = -1;
                    }
                    else
                    {
                        res = 0;
                    }
                    break;
                case DBDataType.DATETIME:
                    DateTime tmp_dt1 = Convert.ToDateTime(val1);
                    DateTime tmp_dt2 = Convert.ToDateTime(val2);
                    if (tmp_dt1 > tmp_dt2)
                    {
                        res = 1;
                    }
                    else if (tmp_dt1 < tmp_dt2)
                    {
                        res = -1;
                    }
                    else
                    {
                        res = 0;
                    }
                    break;
                case DBDataType.DOUBLE:
                    double tmp_do1 = Convert.ToDouble(val1);
                    double tmp_do2 = Convert.ToDouble(val2);
                    if (tmp_do1 > tmp_do2)
                    {
                        res = 1;
                    }
                    else if (tmp_do1 < tmp_do2)
                    {
                        res = -1;
                    }
                    else
                    {
                        res = 0;
                    }
                    break;
                case DBDataType.INT:
                    long tmp_int1 = Convert.ToInt64(val1);
                    long tmp_int2 = Convert.ToInt64(val2);
                    if (tmp_int1 > tmp_int2)
                    {
                        res = 1;
                    }
                    else if (tmp_int1 < tmp_int2)
                    {
                        res = -1;
                    }
                    else
                    {
                        res = 0;
                    }
                    break;
                default:
                    res = string.Compare(val1.ToString(), val2.ToString(), true);
                    break;
            }
            return res;
        }

        /// <summary>
        /// 根据数据源的处理类型，调用相应函数进行处理
        /// </summary>
        /// <param name="result"></param>
        protected override void DoCalculate(ChartResultData result)
        {
            // The multi-select trim runs only while the service from PrepareData is present. It
            // has to come before @first/@last resolution and the parameter build, because both
            // read the pivot value lists it trims.
            if (_frptServer != null)
            {
                SyncMultiSelectToFRPT();
            }
            //处理first和last的情况
            ProcessPivotFirstAndLast();

            //prepare parameters
            ReportDisplayParam param = this.ConstructReportDisplayParam();
            // Report id, language, time-zone offset and user are added to the parameters that
            // ConstructReportDisplayParam filled from the current department, location and time
            // selections.
            param.rptInnerID = _frptIID;
            param.languageID = this.Args.LangaugeID;
            param.timeZoneOffset = this.Args.TimeZoneOffset;
            if (_user != null)
            {
                param.userID = this._user.UserID;
            }

            if (this._frptServer != null)
            {
                // When the service returns data, its payload is wrapped in FIFRSResultData, and
                // its time becomes both result's refresh time and LastDataLoadTime. With null
                // data, result.Data is not set, but the pivot lists below are still rebuilt.
                FRPTReportData reportData = this._frptServer.GetReportDisplayData(param);
                if (reportData != null)
                {
                    FIFRSResultData frsResult = new FIFRSResultData();
                    frsResult.FIFRSData = reportData.FRTPData;
                    result.Data = frsResult;
                    result.DataTableLastRefreshDateTime = reportData.FRPTTime;
                    this.LastDataLoadTime = reportData.FRPTTime;
                }

                //construct PivotValues for result
                this.ConstructPivotResults(result);

                //当pivotvalues里面的key可以多选并且选中了两个以上的值的时候，设置为多选状态
                if (result !=null && result.PivotValues !=null)
                {
                    // A pivot is flagged MutiSelect only when multi-select is allowed and more
                    // than one value is selected. A pivot whose CanMutiSelect has no value is left
                    // unchanged.
                    foreach (KeyValuePair<PivotValue, PivotValueResult> kp in result.PivotValues)
                    {
                        if (kp.Key.CanMutiSelect.HasValue)
                        {
                            if (kp.Key.CanMutiSelect.Value && kp.Key.PValue != null && kp.Key.PValue.Count > 1)
                            {
                                kp.Key.MutiSelect = true;
                            }
                        }
                    }
                }

                    //对FIFRS特俗处理的field进行hardcode填充名称
                    foreach (var pi in this._Pivots)
                    {
                        // Each pivot's result table is post-processed in turn. Time fields get
                        // Name copied from ID, a table with more than FICParams.PivotValueMaxCount
                        // rows first gets a full copy in AllValueTable, the tables go through
                        // DistinctPivotDataTable, and the rows are ordered.
                        CalculationPivotValue tempFCP = pi.PivotValue;
                        PivotValueResult tempPVR = pi.PivotResult;
                        if (IsTheFIFRSSpecialField(pi.Pivot.FieldName))
                        {
                            this.SetNameIsID(tempPVR.Table);
                        }

                        // The copy is taken before the visible table is processed. AllValueTable
                        // starts from the rows as filled and goes through DistinctPivotDataTable
                        // with a different flag than the visible table.
                        if (tempPVR.Table.Rows.Count > FICParams.PivotValueMaxCount)
                        {
                            tempPVR.AllValueTable = tempPVR.Table.Copy();
                            this.DistinctPivotDataTable(tempPVR.AllValueTable, pi.Pivot, tempFCP.PValue, false ,false);
                        }
                        this.DistinctPivotDataTable(tempPVR.Table, pi.Pivot, tempFCP.PValue, true, false);
                        var fn = pi.Pivot.FieldName.ToLower();
                        // Department and location pivots in tree mode (ONLY_PARENT) keep the order
                        // FillPivotData built, reversed for a descending sort. In leaf mode they,
                        // like every other field, are sorted by ID.
                        if (fn == "department" || fn == "departmentname" || fn == "location" || fn == "locationname")
                        {
                            if (pi.Pivot.OptionMode != EOptionMode.ONLY_PARENT)
                            {
                                this.SortPivotDataTable(pi);
                            }
                            else
                            {
                                this.SortPivotDataTableByTree(pi);
                            }
                        }
                        else
                        {
                            this.SortPivotDataTable(pi);
                        }
                        
                    }
                
                if (result != null)
                {
                    // YFieldName carries the report id used for this result.
                    result.YFieldName = this._frptIID.ToString();
                }
                // Clean runs before the error check, so the prepared state is dropped even when an
                // exception follows. That exception is thrown after result has been filled.
                this.Clean();

                var fiEx = CreateFIFRSException(reportData);
                if (fiEx != null)
                {
                    throw fiEx;
                }
            }
        }

        /// <summary>
        /// Drops every table, tree map and filter list, the service and the user, so
        /// DoPrepareForLoadData must run again before the next DoCalculate. _frptIID, _offset and
        /// the two multi-select flags are kept.
        /// </summary>
        private void Clean()
        {
            //clean 
            this._yearDT = null;
            this._fiscalYearDT = null;
            this._monthDT = null;
            this._fiscalMonthDT = null;
            this._periodDT = null;
            this._fiscalPeriodDT = null;
            this._depDT = null;
            this._locDT = null;
            this._frptServer = null;
            this._user = null;
            this._depChildren = null;
            this._locChildren = null;
            this._depFilters = null;
            this._depFilters2 = null;
            this._locFilters = null;
            this._locFilters2 = null;
        }

        /// <summary>
        /// Turns the report outcome into an exception or null. An empty report id yields the
        /// empty-id error even when data came back. Otherwise null data gives no error, and only
        /// error codes 1, 2 and 8 from the display data map to their own FIErrors values; every
        /// other code, including 0, gives null.
        /// </summary>
        private Zenlanix.FIException CreateFIFRSException(FRPTReportData reportData)
        {
            Zenlanix.FIException fiException = null;
            if (this._frptIID.Equals(Guid.Empty))
            {
                fiException = FIError.Exception((uint)FIErrors.FIFRSReportIIDIsEmptyInReportDataService, "VALRITRA_Exception_E0X651FFFF8");
                return fiException;
            }
            if (reportData == null)
            {
                return null;
            }
            int errorCode = this.GetReportErrorCode(reportData);
            switch (errorCode)
            {
                case 1:
                    fiException = FIError.Exception((uint)FIErrors.notHaveAccess2DataSourceForReport, "VALRITRA_Exception_E0X6502638C");
                    break;
                case 2:
                    fiException = FIError.Exception((uint)FIErrors.notHaveAccess2DataSourceForReport2, "VALRITRA_Exception_E0X6502638B");
                    break;
                case 8:
                    fiException = FIError.Exception((uint)FIErrors.notValidIDInReportData, "VALRITRA_Exception_E0X6502638A");
                    break;
            }
            return fiException;
        }

        private int GetReportErrorCode(FRPTReportData reprotData)
        {
            // Reads ErrorCode only when the payload is an EReportDisplayData. Null data or any
            // other payload type counts as code 0.
            int result = 0;
            if (reprotData == null)
            {
                return result;
            }
            var rs = reprotData.FRTPData as EReportDisplayData;
            if (rs != null)
            {
                result = rs.ErrorCode;
            }
            return result;
        }

        /// <summary>
        /// Copies ID into Name on each row, so the time pivots, whose rows are filled with an ID
        /// only, show that value as their label. A null table is ignored.
        /// </summary>
        private void SetNameIsID(DataTable dt)
        {
            if (dt == null)
            {
                return;
            }
            foreach (DataRow dr in dt.Rows)
            {
                dr["Name"] = dr["ID"];
            }
        }

        /// <summary>
        /// 判断当前的column是否是FIFRS的特殊column
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        private bool IsTheFIFRSSpecialField(string column)
        {
            // True only for the six time fields, after trimming and lower-casing. Department and
            // location fields return false, and so does a null or empty name.
            bool result = false;
            if (string.IsNullOrEmpty(column))
            {
                return false;
            }
            string tempStr = column.Trim().ToLower();
            if (tempStr == "year" || tempStr == "fiscalyear" || tempStr == "month" || tempStr == "fiscalmonth"
                || tempStr == "period" || tempStr == "fiscalperiod")
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// 对FIFRS的数据进行排序
        /// </summary>
        /// <param name="pi"></param>
        private void SortPivotDataTable(PivotInfo pi)
        {
            // Sorts the pivot's rows by ID under the pivot's DataType, using only the first sort
            // entry; with no sort entries nothing changes. The rows are copied out, the table is
            // cleared and refilled column by column, so the same DataTable object stays attached
            // to PivotResult. AllValueTable gets the same treatment when it has rows.
            if (pi.Pivot.Sorts.Count <= 0)
            {
                return;
            }

            //1. summary data
            List<DataRow> all = pi.PivotResult.Table.Copy().AsEnumerable().ToList();
            ChartSort cs = new ChartSort() { SortField = "ID", SortDirection = pi.Pivot.Sorts[0].SortDirection };
            var cslist = new List<ChartSort>();
            cslist.Add(cs);
            var fieldTypes = new Dictionary<string, DBDataType>() { { "ID", (DBDataType)pi.Pivot.DataType } };
            DataRowCompareHelper drh = new DataRowCompareHelper(cslist) { FieldTypesDict = fieldTypes };
            all.Sort(drh);
            pi.PivotResult.Table.Rows.Clear();
            DataRow tempDR = null;
            foreach (DataRow dr in all)
            {
                tempDR = pi.PivotResult.Table.NewRow();
                pi.PivotResult.Table.Rows.Add(tempDR);
                foreach (DataColumn dc in pi.PivotResult.Table.Columns)
                {
                    tempDR[dc.ColumnName] = dr[dc.ColumnName];
                }
            }
            //2. all data
            if (pi.PivotResult.AllValueTable != null && pi.PivotResult.AllValueTable.Rows.Count > 0)
            {
                var all2 = pi.PivotResult.AllValueTable.Copy().AsEnumerable().ToList();
                cs = new ChartSort() { SortField = "ID", SortDirection = pi.Pivot.Sorts[0].SortDirection };
                cslist = new List<ChartSort>();
                cslist.Add(cs);
                fieldTypes = new Dictionary<string, DBDataType>() { { "ID", (DBDataType)pi.Pivot.DataType } };
                drh = new DataRowCompareHelper(cslist) { FieldTypesDict = fieldTypes };
                all2.Sort(drh);
                pi.PivotResult.AllValueTable.Rows.Clear();
                tempDR = null;
                foreach (DataRow dr in all2)
                {
                    tempDR = pi.PivotResult.AllValueTable.NewRow();
                    pi.PivotResult.AllValueTable.Rows.Add(tempDR);
                    foreach (DataColumn dc in pi.PivotResult.AllValueTable.Columns)
                    {
                        tempDR[dc.ColumnName] = dr[dc.ColumnName];
                    }
                }
            }
        }
        private void SortPivotDataTableByTree(PivotInfo pi)
        {
            // Tree mode does not re-sort. Rows keep the order FillPivotData built, and a "desc"
            // direction (any case) only reverses them, so [a, b, c] becomes [c, b, a]. Any other
            // direction leaves both tables unchanged, and with no sort entries the method returns
            // at once.
            if (pi.Pivot.Sorts.Count <= 0)
            {
                return;
            }
            DataTable tmpDT = pi.PivotResult.Table.Copy();
            if (pi.Pivot.Sorts[0].SortDirection.Equals("desc",StringComparison.OrdinalIgnoreCase))
            {
                pi.PivotResult.Table.Rows.Clear();
                for (int i = tmpDT.Rows.Count - 1; i >= 0; i--)
                {
                    DataRow dr = pi.PivotResult.Table.NewRow();
                    pi.PivotResult.Table.Rows.Add(dr);
                    foreach (DataColumn dc in pi.PivotResult.Table.Columns)
                    {
                        dr[dc.ColumnName] = tmpDT.Rows[i][dc.ColumnName];
                    }
                }
            }

            if (pi.PivotResult.AllValueTable != null && pi.PivotResult.AllValueTable.Rows.Count > 0)
            {
                tmpDT = pi.PivotResult.AllValueTable.Copy();
                if (pi.Pivot.Sorts[0].SortDirection.Equals("desc", StringComparison.OrdinalIgnoreCase))
                {
                    pi.PivotResult.AllValueTable.Rows.Clear();
                    for (int i = tmpDT.Rows.Count - 1; i >= 0; i--)
                    {
                        DataRow dr = pi.PivotResult.AllValueTable.NewRow();
                        pi.PivotResult.AllValueTable.Rows.Add(dr);
                        foreach (DataColumn dc in pi.PivotResult.AllValueTable.Columns)
                        {
                            dr[dc.ColumnName] = tmpDT.Rows[i][dc.ColumnName];
                        }
                    }
                }
            }
        }
        private DataTable SortPivotDataTable(DataTable dt, string sortDirection, int dataType)
        {
            // Returns a new table with the same columns, its rows sorted by ID compared as the
            // given DBDataType. The input is copied first and left as it was, and a null table
            // gives null.
            if (dt == null)
            {
                return null;
            }
            DataTable sourceDT = dt.Copy();
            DataTable resultDT = dt.Clone();

            //1. summary data
            List<DataRow> all = sourceDT.AsEnumerable().ToList();
            ChartSort cs = new ChartSort() { SortField = "ID", SortDirection = sortDirection };
            var cslist = new List<ChartSort>();
            cslist.Add(cs);
            var fieldTypes = new Dictionary<string, DBDataType>() { { "ID", (DBDataType)dataType } };
            DataRowCompareHelper drh = new DataRowCompareHelper(cslist) { FieldTypesDict = fieldTypes };
            all.Sort(drh);

            foreach (DataRow dr in all)
            {
                resultDT.ImportRow(dr);
            }

            return resultDT;
        }

        /// <summary>
        /// 将dt按照sortDirection排序
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="sortDirection"></param>
        /// <returns></returns>
        private DataTable SortPivotDataTable(DataTable dt, string sortDirection)
        {
            // Same as the ID sort above, but orders rows by their OrderIndex column compared as
            // integers. It is used for department and location tables when resolving @first/@last.
            if (dt == null)
            {
                return null;
            }
            DataTable sourceDT = dt.Copy();
            DataTable resultDT = dt.Clone();

            List<DataRow> all = sourceDT.AsEnumerable().ToList();
            ChartSort cs = new ChartSort() { SortField = "OrderIndex", SortDirection = sortDirection };
            var cslist = new List<ChartSort>();
            cslist.Add(cs);
            var fieldTypes = new Dictionary<string, DBDataType>() { { "OrderIndex", DBDataType.INT } };
            DataRowCompareHelper drh = new DataRowCompareHelper(cslist) { FieldTypesDict = fieldTypes };
            all.Sort(drh);

            foreach (DataRow dr in all)
            {
                resultDT.ImportRow(dr);
            }

            return resultDT;
        }
        private void SyncMultiSelectToFRPT()
        {
            // Applies the report's multi-select options to the current pivot selections. Location
            // pivots follow _CanMultiSelectLocation, and the four department pivots follow
            // _CanMultiSelectDepartment. Other pivots are left alone, and a null pivot list does
            // nothing.
            if (this._Pivots != null)
            {
                foreach (var it in this._Pivots)
                {
                    switch (it.PivotName.ToLower())
                    {
                        case "location":
                        case "locationname":
                            this.ProcessPivotValuesByReportMultiOption(it, this._CanMultiSelectLocation);
                            break;
                        case "department":
                        case "departmentname":
                        case "departmenttype":
                        case "departmenttypename":
                            this.ProcessPivotValuesByReportMultiOption(it, this._CanMultiSelectDepartment);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// 移除所有有子节点的项,leaf的显示和frpt的显示一致
        /// </summary>
        private void RemoveNodesHasChildren(DataTable dt, Dictionary<string, List<string>> children)
        {
            // Keeps only the leaves: a row is removed when its lower-cased ID is a key of the
            // children map, meaning it has at least one child. The table must have rows, at least
            // three columns, and both ID and PID, or it is left alone.
            if (dt == null || dt.Rows.Count <= 0)
            {
                return;
            }
            if (dt.Columns.Count < 3)
            {
                return;
            }
            if (!dt.Columns.Contains("ID") || !dt.Columns.Contains("PID"))
            {
                return;
            }
            string id = "";
            // The scan runs from the last row down, so RemoveAt does not shift rows that have not
            // been visited yet.
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                id = dt.Rows[i]["ID"] == null ? "" : dt.Rows[i]["ID"].ToString().ToLower();
                if (children.ContainsKey(id))
                {
                    dt.Rows.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// 移除所有无子节点的项,leaf的显示和frpt的显示不一致（i.e. there's no way to select the none leaf departments/locations in FRPT）
        /// </summary>
        private void RemoveNodesNoChildren(DataTable dt, Dictionary<string, List<string>> children)
        {
            // Removes rows whose lower-cased ID is a key of the children map with an empty child
            // list. It uses the same table checks and backward scan as RemoveNodesHasChildren.
            // FillPivotData calls it after filtering department and location pivots.
            if (dt == null || dt.Rows.Count <= 0)
            {
                return;
            }
            if (dt.Columns.Count < 3)
            {
                return;
            }
            if (!dt.Columns.Contains("ID") || !dt.Columns.Contains("PID"))
            {
                return;
            }
            string id = "";
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                id = dt.Rows[i]["ID"] == null ? "" : dt.Rows[i]["ID"].ToString().ToLower();
                if (children.ContainsKey(id) && children[id].Count <= 0 )
                {
                    dt.Rows.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// 根据FRPT report multi option, 清理掉多余的选择
        /// </summary>
        /// <param name="it"></param>
        /// <param name="bMultiSelect"></param>
        private void ProcessPivotValuesByReportMultiOption(PivotInfo it, bool bMultiSelect)
        {
            // When the report allows several values, only null entries are removed. Otherwise
            // everything after the first value is dropped, so [a, b, c] becomes [a]. CanMutiSelect
            // is set only when the pivot has a value list.
            if (it.PivotValue.PValue != null)
            {
                if (bMultiSelect)
                {
                    it.PivotValue.PValue.RemoveAll(r => r == null);
                }
                else
                {
                    if (it.PivotValue.PValue.Count > 1)
                    {
                        it.PivotValue.PValue.RemoveRange(1, it.PivotValue.PValue.Count - 1);
                    }
                }
                it.PivotValue.CanMutiSelect = bMultiSelect;
            }
        }

        /// <summary>
        /// Construct ReportDisplayParam
        /// </summary>
        /// <returns></returns>
        private ReportDisplayParam ConstructReportDisplayParam()
        {
            // Builds the report parameters from the current pivot selections. A department or
            // location selection that matches nothing sends the fixed no-match text as the ID
            // list. Otherwise selectedDept and selectedLoc carry the chosen IDs, or "" when every
            // related pivot is at @all, and departmentID and locationID carry the leaf IDs the
            // report covers.
            ReportDisplayParam param = new ReportDisplayParam();
            List<string> temp = this.GetSelectedDepartmentID();
            // for the 'No match department' situation, we need to set a special flag for the result
            if (temp == null)
            {
                param.departmentID = "No matched departments";
            }
            else
            {
                // GetSelectedDepartmentID has already widened the choice with descendants.
                // GetAnalyzedDepartmentID turns it into the leaves under it and checks them
                // against the department filters.
                param.selectedDept = this.IsSelectedDepOrLocationAll(true) ? "" : string.Join(",", temp.ToArray());
                param.departmentID = this.GetAnalyzedDepartmentID(temp);
            }
            List<string> temp2 = this.GetSelectedLocationID();
            // for the 'No match location' situation, we need to set a special flag for the result
            if (temp2 == null)
            {
                param.locationID = "No matched locations";
            }
            else
            {
                param.selectedLoc = this.IsSelectedDepOrLocationAll(false) ? "" : string.Join(",", temp2.ToArray());
                param.locationID = this.GetAnalyzedLocationID(temp2);
            }
            List<string> tempStrs = null;
            // Time pivots are read in _Pivots order, so when several set the same field, the last
            // one wins. Only the first value after GetPivotValues sorts them is used, and from and
            // to always get that same value.
            foreach (var it in this._Pivots)
            {
                string tempPivot = it.PivotName.ToLower();
                switch (tempPivot)
                {
                    case "month":
                        param.fromMonth = this.GetSelectedYearMonth("month", this._monthDT);
                        param.toMonth = param.fromMonth;
                        break;
                    case "fiscalmonth":
                        param.fromMonth = this.GetSelectedYearMonth("fiscalmonth", this._fiscalMonthDT);
                        param.toMonth = param.fromMonth;
                        break;
                    case "year":
                        param.fromYear = this.GetSelectedYearMonth("year", this._yearDT);
                        param.toYear = param.fromYear;
                        break;
                    case "fiscalyear":
                        param.fromYear = this.GetSelectedYearMonth("fiscalyear", this._fiscalYearDT);
                        param.toYear = param.fromYear;
                        break;
                    case "period":
                        // A period ID is year*100+month as text. An ID not in _periodDT is
                        // replaced by "190001", then the first four characters give the year and
                        // the rest the month. Example: "202403" gives fromYear 2024 and fromMonth
                        // 3, and an unknown ID gives 1900 and 1. With no selection, this case sets
                        // nothing.
                        tempStrs = this.GetPivotValues("period", this._periodDT, true);
                        if (tempStrs.Count > 0)
                        {
                            var idList = this._periodDT.AsEnumerable().Select(dr => Convert.ToString(dr["ID"]));
                            bool isvalid = false;
                            foreach (var id in idList)
                            {
                                if (id == tempStrs[0])
                                {
                                    isvalid = true;
                                    break;
                                }
                            }
                            if (!isvalid)
                            {
                                tempStrs[0] = "190001";
                            }
                            param.fromYear = Int32.Parse(tempStrs[0].Substring(0, 4));
                            param.toYear = param.fromYear;
                            param.fromMonth = Int32.Parse(tempStrs[0].Substring(4));
                            param.toMonth = param.fromMonth;
                        }
                        break;
                    case "fiscalperiod":
                        // Fiscal periods get the same check and split as periods, against
                        // _fiscalPeriodDT. Both write the same fromYear and fromMonth fields.
                        tempStrs = this.GetPivotValues("fiscalperiod", this._fiscalPeriodDT, true);
                        if (tempStrs.Count > 0)
                        {
                            var idList = this._fiscalPeriodDT.AsEnumerable().Select(dr => Convert.ToString(dr["ID"]));
                            bool isvalid = false;
                            foreach (var id in idList)
                            {
                                if (id == tempStrs[0])
                                {
                                    isvalid = true;
                                    break;
                                }
                            }
                            if (!isvalid)
                            {
                                tempStrs[0] = "190001";
                            }
                            param.fromYear = Int32.Parse(tempStrs[0].Substring(0, 4));
                            param.toYear = param.fromYear;
                            param.fromMonth = Int32.Parse(tempStrs[0].Substring(4));
                            param.toMonth = param.fromMonth;
                        }
                        break;
                }
            }
            return param;
        }

        /// <summary>
        /// 获得细节的节点列表
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private List<string> GetNodesDetailChildren(List<string> nodes, DataTable dt)
        {

            // For each node, collects what the filter helper returns for EChildNodeType.Leaves
            // over the ID/PID columns of dt. The IDs are lower-cased (null becomes "") and
            // duplicates across nodes are removed. A null or empty node list gives an empty list.
            List<string> temp = new List<string>();
            if (nodes != null && nodes.Count > 0)
            {
                var tempfilterhelper = new DataTableProvider.FiltersHelper();
                foreach (string str in nodes)
                {
                    List<string> temp2 = new List<string>();
                    temp2 = tempfilterhelper.GetNodeAllChildren("ID", "PID", str, dt, true, DataTableProvider.EChildNodeType.Leaves, DBDataType.STRING).Select(
                        r=>r==null?"":r.ToString().ToLower()).ToList();
                    temp.AddRange(temp2);
                }
                temp = temp.Distinct().ToList();
            }
            return temp;
        }

        /// <summary>
        /// 获得所有leaf的IDs
        /// </summary>
        /// <param name="deps"></param>
        /// <returns></returns>
        private string GetAnalyzedDepartmentID(List<string> deps)
        {

            // Produces the comma list sent as departmentID. With a selection, the leaves under it
            // are taken; with an empty list, every row of the pruned _depDT that has no key in
            // _depChildren. Each candidate must then pass all of _depFilters. Example: root a with
            // b and c under it, no selection and no filters give "b,c". An empty outcome gives the
            // no-match text.
            string id = "";
            List<string> temp = new List<string>();
            if (deps != null && deps.Count > 0)
            {
                temp = this.GetNodesDetailChildren(deps, this._depDT);
            }
            else
            {
                foreach (DataRow row in this._depDT.Rows)
                {
                    id = Convert.ToString(row["ID"]).ToLower();
                    if (!this._depChildren.ContainsKey(id))
                    {
                        temp.Add(id);
                    }
                }
            }
            //需要查漏
            for (int i = temp.Count - 1; i >= 0; i--)
            {
                // The check uses _depFilters, the filters before ancestor widening. The loop runs
                // backward so RemoveAt does not skip entries.
                if (!IsValid(temp[i], this._depFilters))
                {
                    temp.RemoveAt(i);
                }
            }
            id = temp.Count > 0 ? string.Join(",", temp.ToArray()) : "No matched departments";


            return id;
        }
        /// <summary>
        /// 判断ID的值是否符合filters条件
        /// </summary>
        /// <param name="id"></param>
        /// <param name="filters"></param>
        /// <returns></returns>
        private bool IsValid(string id, List<ChartFilter> filters)
        {
            // An ID passes only when it satisfies every filter in the list. A null or empty list
            // lets every ID pass.
            bool res = true;
            if (filters != null)
            {
                foreach (var f in filters)
                {
                    if (!IsValid(id, f))
                    {
                        res = false;
                        break;
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// 判断id的值是否符合chartfilter的条件
        /// </summary>
        /// <param name="id"></param>
        /// <param name="cf"></param>
        /// <returns></returns>
        private bool IsValid(string id,ChartFilter cf)
        {
            // Tests one ID against one filter as strings, ignoring case. Comparisons are lexical,
            // so "between" "100,199" accepts "150" but rejects "2", because "2" sorts after "199".
            // Both ends are inclusive, and a value without exactly two parts rejects the ID. An
            // operator not listed lets the ID pass, and a null FilterValue is compared as "".
            bool res = true;
            string[] vals=null;
            string val = cf.FilterValue ?? "";
            string ops=cf.OperationString.ToLower();
            switch(ops)
            {
                case "=":
                    res = string.Equals(id, val, StringComparison.OrdinalIgnoreCase) ? res : false;
                    break;
                case "<>":
                    res = !string.Equals(id, val, StringComparison.OrdinalIgnoreCase) ? res : false;
                    break;
                case ">":
                    res = string.Compare(id, val, true) > 0 ? res : false;
                    break;
                case ">=":
                    res = string.Compare(id, val, true) >= 0 ? res : false;
                    break;
                case "<":
                    res = string.Compare(id, val, true) < 0 ? res : false;
                    break;
                case "<=":
                    res = string.Compare(id, val, true) <= 0 ? res : false;
                    break;
                case "in":
                    vals = val.Split(',');
                    res = false;
                    foreach (var v in vals)
                    {
                        if (string.Equals(id, v, StringComparison.OrdinalIgnoreCase))
                        {
                            res = true;
                            break;
                        }
                    }
                    break;
                case "between":
                    vals = val.Split(',');
                    if (vals.Length != 2)
                    {
                        res = false;
                    }
                    else
                    {
                        res = string.Compare(id, vals[0], true) < 0 ? false : res;
                        res = string.Compare(id, vals[1], true) > 0 ? false : res;
                    }
                    break;
                case "is null":
                    if (id != null)
                    {
                        res = false;
                    }
                    break;
                case "is not null":
                    if (id == null)
                    {
                        res = false;
                    }
                    break;
            }
            return res;
        }

        /// <summary>
        /// get cross list
        /// </summary>
        /// <param name="list1"></param>
        /// <param name="list2"></param>
        /// <returns></returns>
        private List<string> GetCrossResult(List<string> list1, List<string> list2)
        {
            // Intersects two lists, treating an empty list as no restriction, so if either is
            // empty the other is returned. Otherwise list1 is sorted and list2 loses each entry
            // that a binary search does not find in it. Both arguments are changed, and the
            // returned list is list2 itself.
            if (list1.Count <= 0)
            {
                return list2;
            }
            if (list2.Count <= 0)
            {
                return list1;
            }
            list1.Sort();
            list2.RemoveAll(r => list1.BinarySearch(r) < 0);
            return list2;
        }

        /// <summary>
        /// 获得所有department的id
        /// </summary>
        /// <returns></returns>
        private List<string> GetSelectedDepartmentID()
        {
            // Returns the department IDs that satisfy the ID, name and type-name pivots together,
            // or null when they share nothing. A pivot with no values stands for every row of
            // _depDT. A pivot with values is widened with descendants through a map keyed by the
            // raw PID text, so choosing a parent or a type also covers what sits under it.
            List<string> ids = this.GetPivotValues("department", this._depDT, true);
            List<string> depsName = this.GetPivotValues("departmentname", this._depDT, false);
            List<string> depTypsName = this.GetPivotValues("departmenttypename", this._depDT, false);
            var mapChildren = this._depDT.Rows.Cast<DataRow>().GroupBy(r => Convert.ToString(r["PID"]), r => Convert.ToString(r["ID"])).ToDictionary(g => g.Key, g => g.ToList());
            // The loop bound is re-read on every pass, so any entries CustomAddRange appends to
            // lst are visited as well, and their own children are looked up in turn.
            Action<List<string>> tmplst = lst =>
              {
                  List<string> tmpchildren;
                  for (int i = 0; i < lst.Count; i++)
                  {
                      if (mapChildren.TryGetValue(lst[i], out tmpchildren))
                      {
                          CustomAddRange(lst, tmpchildren);
                      }
                  }
              };
            if (ids.Count <= 0)
            {
                ids = this.GetAllNodes(this._depDT);
            }
            else
            {
                tmplst(ids);
            }
            if (depsName.Count <= 0)
            {
                depsName = this.GetAllNodes(this._depDT);
            }
            else
            {
                tmplst(depsName);
            }
            if (depTypsName.Count <= 0)
            {
                depTypsName = this.GetAllNodes(this._depDT);
            }
            else
            {
                tmplst(depTypsName);
            }
            // BinarySearch needs the list sorted with the same default comparer. That comparer
            // treats differently cased IDs as different, so an ID survives only if it appears with
            // the same text in each list.
            depsName.Sort();
            ids.RemoveAll(it => depsName.BinarySearch(it) < 0);
            depTypsName.Sort();
            ids.RemoveAll(it => depTypsName.BinarySearch(it) < 0);

            // An empty intersection becomes null, which ConstructReportDisplayParam turns into the
            // no-match text. This method never returns an empty list.
            if (ids.Count <= 0)
            {
                ids = null;
            }
            return ids;
        }

        /// <summary>
        /// 获得细节的locationid
        /// </summary>
        /// <param name="locs"></param>
        /// <returns></returns>
        private string GetAnalyzedLocationID(List<string> locs)
        {

            // Location counterpart of GetAnalyzedDepartmentID. It takes the leaves under the
            // chosen locations, or every _locDT row without children when none are chosen, and
            // keeps them only if they pass _locFilters. An empty outcome gives the no-match text.
            string id = "";
            List<string> temp = new List<string>();
            if (locs != null && locs.Count > 0)
            {
                temp = this.GetNodesDetailChildren(locs, this._locDT);
            }
            else
            {
                foreach (DataRow row in this._locDT.Rows)
                {
                    id = Convert.ToString(row["ID"]).ToLower();
                    if (!this._locChildren.ContainsKey(id))
                    {
                        temp.Add(id);
                    }
                }
            }
            //需要查漏
            for (int i = temp.Count - 1; i >= 0; i--)
            {
                if (!IsValid(temp[i], this._locFilters))
                {
                    temp.RemoveAt(i);
                }
            }
            id = temp.Count > 0 ? string.Join(",", temp.ToArray()) : "No matched locations";

            return id;
        }

        /// <summary>
        /// 获得所有selected noleaf location idl集合
        /// </summary>
        /// <returns></returns>
        private List<string> GetSelectedLocationID()
        {
            // Locations have no type pivot and are not widened with descendants here. With neither
            // pivot set, an empty list is returned, which leads to every location leaf. A pivot
            // with no values stands for all rows. The ID list is intersected with the names, and
            // null is returned when nothing is in common.
            List<string> ids = this.GetPivotValues("location", this._locDT, true);
            List<string> locsName = this.GetPivotValues("locationname", this._locDT, false);
            //1. got all the locations, return empty list
            if (ids.Count <= 0 && locsName.Count <= 0)
            {
                return new List<string>();
            }
            //2. got no ids, then set it to all the locations
            if (ids.Count <= 0)
            {
                ids = this.GetAllNodes(this._locDT);
            }
            //3. got no names, then set it to all the locations
            if (locsName.Count <= 0)
            {
                locsName = this.GetAllNodes(this._locDT);
            }

            locsName.Sort();
            ids.RemoveAll(it => locsName.BinarySearch(it) < 0);
            if (ids.Count <= 0)
            {
                return null;
            }
            return ids;
        }

        /// <summary>
        /// 判断department/location下面的所有选项是否都是选中的，
        /// </summary>
        /// <param name="isDepOrLoc"></param>
        /// <returns></returns>
        private bool IsSelectedDepOrLocationAll(bool isDepOrLoc)
        {
            // Checks every pivot whose lower-cased name contains "department" or "location", so
            // the type pivots count for departments. The result is true only when each of their
            // values is "@all". Pivots with empty value lists, and a chart with no such pivot,
            // both give true.
            bool res = true;
            foreach (var it in this._Pivots)
            {
                if (it.PivotName.ToLower().Contains(isDepOrLoc ? "department" : "location"))
                {
                    foreach (string str in it.PivotValue.PivotValue.PValue)
                    {
                        if (!string.Equals(str, "@all", StringComparison.OrdinalIgnoreCase))
                        {
                            res = false;
                            break;
                        }
                    }
                }
                if (!res)
                {
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// 获得选定的年月
        /// </summary>
        /// <param name="field"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private int GetSelectedYearMonth(string field, DataTable dt)
        {
            // Resolves a single year or month selection to an integer. The first value after
            // sorting is parsed, 1900 is used when nothing is selected, and a value not among the
            // table's IDs becomes 0. No selection therefore gives 0 unless 1900 is in the table.
            // Example: "2023" against {2022, 2023} gives 2023, and "2030" gives 0.
            List<string> temp = this.GetPivotValues(field, dt, true);
            int fiscalYM = 1900; //default is 1900
            try
            {
                if (temp.Count > 0)
                {
                    fiscalYM = Convert.ToInt32(temp[0]);
                }
                //找到有效的ym值
                var values = dt.AsEnumerable().Select(dr => Convert.ToInt32(dr["ID"]));
                bool isvalid = false;
                foreach (Int32 ni in values)
                {
                    if (ni == fiscalYM)
                    {
                        isvalid = true;
                        break;
                    }
                }
                if (!isvalid)
                {
                    fiscalYM = 0;
                }
            }
            catch
            {
            }
            // Conversion errors are swallowed. An unparseable selection leaves 1900, and a failure
            // while reading the table IDs returns the parsed value without the membership check.
            return fiscalYM;
        }

        /// <summary>
        /// 获取列值
        /// </summary>
        /// <param name="field"></param>
        /// <param name="dtSource"></param>
        /// <param name="isID"></param>
        /// <returns></returns>
        private List<string> GetPivotValues(string field, DataTable dtSource,bool isID)
        {
            // Returns the sorted, distinct ID strings selected on the first pivot named field, or
            // an empty list when there is none. "@all" replaces what was gathered so far with
            // every ID of dtSource. With isID the values are used as they are; otherwise each is
            // looked up as a Description and replaced by the matching IDs, and an unmatched name
            // is kept as it is.
            List<string> res = new List<string>();
            foreach (var it in this._Pivots)
            {
                if (string.Equals(it.PivotName, field,StringComparison.OrdinalIgnoreCase))
                {
                    bool isAssigned = false;
                    //whether it is true or false, we need to make the all value to the datatable's all field
                    foreach (string str in it.PivotValue.PivotValue.PValue)
                    {
                        if (string.Equals(str, "@all",StringComparison.OrdinalIgnoreCase))
                        {
                            res = dtSource.AsEnumerable().Select(dr => dr["ID"] == null ? "" : dr["ID"].ToString()).ToList();
                        }
                        else if (isID)
                        {
                            res.Add(str);
                        }
                        else
                        {
                            var temp = this.GetValueFieldValByDisplayField("ID", "Description", str,
                                "=", dtSource, (DBDataType)it.Pivot.DataType, DBDataType.STRING);
                            if (temp.Count > 0)
                            {
                                foreach (var v in temp)
                                {
                                    res.Add(v == null ? "" : v.ToString());
                                }
                                isAssigned = true;
                            }
                            else
                            {
                                res.Add(str);
                            }
                        }
                    }
                    // When any name was converted, the pivot's own value list is overwritten with
                    // the gathered IDs, before sorting. ConstructPivotResults later uses that same
                    // value object as its key, so the result shows IDs.
                    if (isAssigned)
                    {
                        //将pivot取得的值改成ID的值;
                        it.PivotValue.PivotValue.PValue.Clear();
                        it.PivotValue.PivotValue.PValue.AddRange(res);
                    }
                    res.Sort();
                    break;
                }
            }
            res = res.Distinct().ToList();
            return res;
        }
        
        /// <summary>
        /// Every ID of dt as a string, in table order and without lower-casing. A null table gives
        /// an empty list.
        /// </summary>
        private List<string> GetAllNodes(DataTable dt)
        {
            if (dt == null)
            {
                return new List<string>();
            }
            return dt.AsEnumerable().Select(it => it["ID"] == null ? "" : it["ID"].ToString()).ToList();
        }

        /// <summary>
        /// 获得指定ID的名字
        /// </summary>
        /// <param name="id"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private string GetDescription(string id, DataTable dt)
        {
            // Returns the Description of the first row whose ID equals id ignoring case, or ""
            // when no row matches. FillPivotData uses it to fill parent names.
            string name = "";
            foreach (DataRow dr in dt.Rows)
            {
                if (string.Equals(id, dr["ID"].ToString(),StringComparison.OrdinalIgnoreCase))
                {
                    name = dr["Description"] == null ? "" : dr["Description"].ToString();
                    break;
                }
            }
            return name;
        }


        /// <summary>
        /// 根据department/location的过滤条件进行结果过滤
        /// </summary>
        /// <param name="list"></param>
        /// <param name="dt"></param>
        private void FilterPivotResult(List<ChartFilter> list, DataTable dt)
        {
            // Prunes dt in place, scanning from the end, and keeps only rows whose ID satisfies
            // every filter of the kinds "in", "=", "is null" and "is not null". Filters with other
            // operators, and "in" filters with a null value, are skipped. An empty or whitespace
            // ID counts as null. Example: with "in c,b,a", rows a, b, c and d lose only d.
            if (list == null || dt == null)
            {
                return;
            }
            string id = "";
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                id = dt.Rows[i]["ID"] == null ? "" : dt.Rows[i]["ID"].ToString();
                bool bl = true;
                foreach (ChartFilter cf in list)
                {
                    if (string.Equals(cf.OperationString, "in", StringComparison.OrdinalIgnoreCase))
                    {
                        if (cf.FilterValue == null)
                        {
                            continue ;
                        }
                        else
                        {
                            var tmparray = cf.FilterValue.Split(',');
                            bool bl2 = false;
                            foreach (string str in tmparray)
                            {
                                if (string.Equals(str, id, StringComparison.OrdinalIgnoreCase))
                                {
                                    bl2 = true;
                                    break;
                                }
                            }
                            if (bl2)
                            {
                                continue;
                            }
                            else
                            {
                                bl = false;
                                break;
                            }
                        }
                    }
                    if (string.Equals(cf.OperationString, "=", StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.Equals(cf.FilterValue ?? "", id, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        else
                        {
                            bl = false;
                            break;
                        }
                    }
                    if (string.Equals(cf.OperationString, "is null", StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(id.Trim()))
                        {
                            continue;
                        }
                        else
                        {
                            bl = false;
                            break;
                        }
                    }
                    if (string.Equals(cf.OperationString, "is not null", StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(id.Trim()))
                        {
                            bl = false;
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                if (!bl)
                {
                    dt.Rows.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// 假如pval为@all,@first,@last,之类的，则返回值为空列表
        /// 否则返回children
        /// </summary>
        /// <param name="pval"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        private List<string> GetSpecialChildren(string pval, string field)
        {
            // Returns the children of a department or location value from the lower-cased maps.
            // The tokens @all, @first and @last, and any other field name, give an empty list. A
            // value with no children gives null, because TryGetValue sets its out argument to null
            // when the key is missing.
            List<string> temp = new List<string>();
            if (!string.Equals(pval, "@all", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(pval, "@first", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(pval, "@last", StringComparison.OrdinalIgnoreCase))
            {
                if (string.Equals(field, "department", StringComparison.OrdinalIgnoreCase) || string.Equals(field, "departmentname", StringComparison.OrdinalIgnoreCase))
                {
                    this._depChildren.TryGetValue(pval.ToLower(), out temp);
                }
                else if (string.Equals(field, "location", StringComparison.OrdinalIgnoreCase) || string.Equals(field, "locationname", StringComparison.OrdinalIgnoreCase))
                {
                    this._locChildren.TryGetValue(pval.ToLower(), out temp);
                }
            }
            return temp;
        }


        /// <summary>
        /// _Pivots转成ChartResult.PivotValues
        /// </summary>
        /// <param name="resultData"></param>
        private void ConstructPivotResults(ChartResultData resultData)
        {
            // Rebuilds result.PivotValues from _Pivots. Each pivot's value object becomes the key
            // of its result, whose table gets a PName column if it lacks one and is then filled by
            // FillPivotData. In leaf mode the tree is flattened.
            resultData.PivotValues = new Dictionary<PivotValue, PivotValueResult>();
            PivotValue key = null;
            PivotValueResult val = null;
            DataTable dt = null;

            foreach(var pit in _Pivots)
            {
                key = pit.PivotValue.PivotValue;
                val = pit.PivotResult;
                dt = val.Table;
                if (!dt.Columns.Contains("PName"))
                {
                    dt.Columns.Add("PName", typeof(string));
                }
                // Dictionary.Add throws ArgumentException if two pivots share the same PivotValue
                // object, so each pivot needs its own key.
                resultData.PivotValues.Add(key, val);
                this.FillPivotData(dt, pit.PivotName);

                //假如是Leaf的话需要删掉pid
                if (pit.Pivot.OptionMode != EOptionMode.ONLY_PARENT && dt.Columns. Contains("PID"))
                {
                    // Leaf mode keeps only rows that are nobody's parent and clears their PID,
                    // giving a flat list. Example: a with no parent and b, c under a give pids
                    // {"", a}, so a is removed and b and c stay with an empty PID.
                    List<string> pids = dt.AsEnumerable().Select(dr => dr["PID"] == null ? "" : dr["PID"].ToString()).Distinct().ToList();
                    string id = "";
                    for (int i = dt.Rows.Count - 1; i >= 0; i--)
                    {
                        id = dt.Rows[i]["ID"] == null ? "" : dt.Rows[i]["ID"].ToString();
                        if (pids.Contains(id))
                        {
                            dt.Rows.RemoveAt(i);
                        }
                        else
                        {
                            dt.Rows[i]["PID"] = "";
                        }
                    }
                }
               
                
                // Only these department and location pivot names take the report's multi-select
                // option and get AllData set to true.
                switch (pit.PivotName.ToLower())
                {
                    case "department":
                    case "departmentname":
                    case "departmenttypename":
                        key.CanMutiSelect = this._CanMultiSelectDepartment;
                        val.AllData = true;
                        break;
                    case "location":
                    case "locationname":
                        key.CanMutiSelect = this._CanMultiSelectLocation;
                        val.AllData = true;
                        break;
                }
            }
        }

        /// <summary>
        /// get all combines of YMs
        /// </summary>
        /// <param name="YDT"></param>
        /// <param name="MDT"></param>
        /// <param name="Offset"></param>
        /// <returns></returns>
        private DataTable GetALLYearMonthData(DataTable YDT, DataTable MDT, int Offset)
        {
            // Crosses every year row with every month row, reading the first column of each as
            // fiscal year and fiscal month. The calendar date is derived by moving Offset months
            // back. Example: offset 3 and fiscal 2024/1 give FiscalPeriod 202401, and 2024-01-01
            // minus 3 months is 2023-10, so Year 2023, Month 10 and Period 202310. With offset 0
            // both sides are equal.
            DataTable rsltDT = new DataTable();
            rsltDT.Columns.Add("FiscalYear", typeof(int));
            rsltDT.Columns.Add("FiscalMonth", typeof(int));
            rsltDT.Columns.Add("FiscalPeriod", typeof(string));
            rsltDT.Columns.Add("Year", typeof(int));
            rsltDT.Columns.Add("Month", typeof(int));
            rsltDT.Columns.Add("Period", typeof(String));

            DataRow dr, drY, drM;
            foreach (DataRow tempYDR in YDT.Rows)
            {
                foreach (DataRow tempMDR in MDT.Rows)
                {
                    dr = rsltDT.NewRow();
                    drY = tempYDR;
                    drM = tempMDR;

                    dr["FiscalYear"] = drY[0];
                    dr["FiscalMonth"] = drM[0];
                    dr["FiscalPeriod"] = Convert.ToInt32(drY[0]) * 100 + Convert.ToInt32(drM[0]);
                    if (Offset != 0)
                    {
                        int trYear = Int32.Parse(drY[0].ToString());
                        int trMonth = Int32.Parse(drM[0].ToString());
                        // With a non-zero offset, a month outside 1 to 12 makes the DateTime
                        // constructor throw ArgumentOutOfRangeException. A negative offset moves
                        // the calendar date forward.
                        DateTime rslt = new DateTime(trYear, trMonth, 1).AddMonths(-Offset);

                        dr["Year"] = rslt.Year;

                        dr["Month"] = rslt.Month;
                        dr["Period"] = rslt.Year * 100 + rslt.Month;
                    }
                    else
                    {
                        dr["Year"] = drY[0];
                        dr["Month"] = drM[0];
                        dr["Period"] = dr["FiscalPeriod"];
                    }
                    rsltDT.Rows.Add(dr);
                }
            }
            rsltDT.AcceptChanges();
            return rsltDT;
        }

        /// <summary>
        /// 获得year,fiscalyear, month, fiscalmonth, period, fiscalperiod的列表
        /// </summary>
        /// <param name="YMDT"></param>
        /// <param name="strFilter"></param>
        /// <returns></returns>
        private Dictionary<string, DataTable> GetFIRSYearMonthList(DataTable YMDT, string strFilter)
        {
            // Applies the filter expression through the table's default view, where an empty
            // expression keeps every row. It then builds six one-column ID tables from the
            // distinct values of each column, sorted ascending as integers. The period tables have
            // string ID columns, so values such as "202310" are stored as text but keep numeric
            // order. The keys are the lower-case pivot names used throughout.
            Dictionary<string, DataTable> lsts = new Dictionary<string, DataTable>();
            YMDT.DefaultView.RowFilter = strFilter;
            DataTable ymTable = YMDT.DefaultView.ToTable();
            //year
            var templist1 = ymTable.Rows.Cast<DataRow>().Select(r => Int32.Parse(r["Year"].ToString())).Distinct().OrderBy(k => k).ToList();
            //month
            var templist2 = ymTable.Rows.Cast<DataRow>().Select(r => Int32.Parse(r["Month"].ToString())).Distinct().OrderBy(k=>k).ToList();
            //fiscalyear
            var templist3 = ymTable.Rows.Cast<DataRow>().Select(r => Int32.Parse(r["FiscalYear"].ToString())).Distinct().OrderBy(k => k).ToList();
            //fiscalmonth
            var templist4 = ymTable.Rows.Cast<DataRow>().Select(r => Int32.Parse(r["FiscalMonth"].ToString())).Distinct().OrderBy(k => k).ToList();
            //period
            var templist5 = ymTable.Rows.Cast<DataRow>().Select(r => Int32.Parse(r["Period"].ToString())).Distinct().OrderBy(k => k).ToList();
            //fiscalperiod
            var templist6 = ymTable.Rows.Cast<DataRow>().Select(r => Int32.Parse(r["FiscalPeriod"].ToString())).Distinct().OrderBy(k => k).ToList();

            DataTable yearDT = this.GetIntData(DBDataType.INT);
            foreach (Int32 itInt in templist1)
            {
                DataRow tempDR = yearDT.NewRow();
                tempDR[0] = itInt;
                yearDT.Rows.Add(tempDR);
            }
            DataTable monDT = this.GetIntData(DBDataType.INT);
            foreach (Int32 itInt in templist2)
            {
                DataRow tempDR = monDT.NewRow();
                tempDR[0] = itInt;
                monDT.Rows.Add(tempDR);
            }
            DataTable fYearDT = this.GetIntData(DBDataType.INT);
            foreach (Int32 itInt in templist3)
            {
                DataRow tempDR = fYearDT.NewRow();
                tempDR[0] = itInt;
                fYearDT.Rows.Add(tempDR);
            }
            DataTable fMonDT = this.GetIntData(DBDataType.INT);
            foreach (Int32 itInt in templist4)
            {
                DataRow tempDR = fMonDT.NewRow();
                tempDR[0] = itInt;
                fMonDT.Rows.Add(tempDR);
            }
            DataTable perDT = this.GetIntData(DBDataType.STRING);
            foreach (Int32 itInt in templist5)
            {
                DataRow tempDR = perDT.NewRow();
                tempDR[0] = itInt;
                perDT.Rows.Add(tempDR);
            }
            DataTable fPerDT = this.GetIntData(DBDataType.STRING);
            fPerDT.Rows.Clear();
            foreach (Int32 itInt in templist6)
            {
                DataRow tempDR = fPerDT.NewRow();
                tempDR[0] = itInt;
                fPerDT.Rows.Add(tempDR);
            }

            lsts.Add("year", yearDT);
            lsts.Add("month", monDT);
            lsts.Add("fiscalyear", fYearDT);
            lsts.Add("fiscalmonth", fMonDT);
            lsts.Add("period", perDT);
            lsts.Add("fiscalperiod", fPerDT);

            return lsts;
        }

        private DataTable GetIntData(DBDataType typ)
        {
            // Creates an empty table with one ID column, typed int for INT and string for any
            // other type.
            DataTable dt = new DataTable();

            if (typ == DBDataType.INT)
            {
                dt.Columns.Add("ID", typeof(int));
            }
            else
            {
                dt.Columns.Add("ID", typeof(string));
            }

            return dt;
        }

        #region first和last的操作
        /// <summary>
        /// 将first和last的情况进行处理
        /// 主要针对year, fiscalyear, month, fiscalmonth, period, fiscalperiod, department, location等字段
        /// </summary>
        private void ProcessPivotFirstAndLast()
        {
            // Replaces an @first or @last selection with a concrete ID before the report
            // parameters are built. The token is found anywhere in the first value, in any case,
            // and values after the first are not examined. Time fields are resolved by position in
            // their table sorted by ID. Pivots with no values or a blank first value are skipped.
            if (this.PivotValues == null || this.PivotValues.Count == 0)
            {
                return;
            }

            foreach (CalculationPivotValue cpv in this.PivotValues)
            {
                if (cpv.PValue.Count == 0)
                {
                    continue;
                }
                if (string.IsNullOrEmpty(cpv.PValue[0]))
                {
                    continue;
                }
                if (cpv.PValue[0].ToLower().Contains("@first") || cpv.PValue[0].ToLower().Contains("@last"))
                {

                    bool isTree = cpv.Pivot.OptionMode == EOptionMode.ONLY_PARENT;
                    DataTable tempDT;
                    // The direction comes from the pivot with the same name, or "" when none
                    // matches. The ID ordering inside GetFirstOrLastValue reverses for any
                    // direction other than "asc", which includes "".
                    var f_sort = this.GetSortDirection(cpv.Pivot.FieldName);
                    var fn = cpv.Pivot.FieldName.ToLower();
                    switch (fn)
                    {
                        case "month":
                            tempDT = this.SortPivotDataTable(this._monthDT, f_sort, cpv.Pivot.DataType);
                            cpv.PValue[0] = this.GetFirstOrLastValue(tempDT, cpv.PValue[0], isTree, false, f_sort);
                            break;
                        case "fiscalmonth":
                            tempDT = this.SortPivotDataTable(this._fiscalMonthDT, f_sort, cpv.Pivot.DataType);
                            cpv.PValue[0] = this.GetFirstOrLastValue(tempDT, cpv.PValue[0], isTree, false, f_sort);
                            break;
                        case "year":
                            tempDT = this.SortPivotDataTable(this._yearDT, f_sort, cpv.Pivot.DataType);
                            cpv.PValue[0] = this.GetFirstOrLastValue(tempDT, cpv.PValue[0], isTree, false, f_sort);
                            break;
                        case "fiscalyear":
                            tempDT = this.SortPivotDataTable(this._fiscalYearDT, f_sort, cpv.Pivot.DataType);
                            cpv.PValue[0] = this.GetFirstOrLastValue(tempDT, cpv.PValue[0], isTree, false, f_sort);
                            break;
                        case "period":
                            tempDT = this.SortPivotDataTable(this._periodDT, f_sort, cpv.Pivot.DataType);
                            cpv.PValue[0] = this.GetFirstOrLastValue(tempDT, cpv.PValue[0], isTree, false, f_sort);
                            break;
                        case "fiscalperiod":
                            tempDT = this.SortPivotDataTable(this._fiscalPeriodDT, f_sort, cpv.Pivot.DataType);
                            cpv.PValue[0] = this.GetFirstOrLastValue(tempDT, cpv.PValue[0], isTree, false, f_sort);
                            break;
                        case "department":
                        case "departmentname":
                            // In tree mode the table is ordered by OrderIndex and read through
                            // tree positions. Otherwise the unsorted table is built into a tree
                            // whose nodes are then ordered by ID.
                            if (isTree)
                            {
                                tempDT = this.SortPivotDataTable(this._depDT, f_sort);
                                cpv.PValue[0] = this.GetFirstOrLastValue(tempDT, cpv.PValue[0], true, true, f_sort);
                            }
                            else
                            {
                                cpv.PValue[0] = this.GetFirstOrLastValue(this._depDT, cpv.PValue[0], false, true, f_sort);
                            }
                            
                            break;
                        case "departmenttype":
                        case "departmenttypename":
                            // Department types are the rows whose lower-cased ID is a key of
                            // _depChildren, that is, departments with children. The empty ID is
                            // excluded because "" is the key under which roots are grouped. The
                            // copied rows are ordered by OrderIndex.
                            DataTable depTypDT = this._depDT.Clone();
                            foreach (DataRow dr in this._depDT.Rows)
                            {
                                if (this._depChildren.ContainsKey(dr["ID"].ToString().ToLower()) && !string.IsNullOrEmpty(dr["ID"].ToString().ToLower()))
                                {
                                    depTypDT.ImportRow(dr);
                                }
                            }
                            tempDT = this.SortPivotDataTable(depTypDT, f_sort);
                            cpv.PValue[0] = this.GetFirstOrLastValue(tempDT, cpv.PValue[0], isTree, false, f_sort);
                            break;
                        case "location":
                        case "locationname":
                            if (isTree)
                            {
                                tempDT = this.SortPivotDataTable(this._locDT, f_sort);
                                cpv.PValue[0] = this.GetFirstOrLastValue(tempDT, cpv.PValue[0], true, true, f_sort);
                            }
                            else
                            {
                                cpv.PValue[0] = this.GetFirstOrLastValue(this._locDT, cpv.PValue[0], false, true, f_sort);
                            }
                            
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 获得排好序的department或者location的datatable
        /// 与leaf不一样，需要知道first和last是什么
        /// </summary>
        /// <param name="sourceDT"></param>
        /// <param name="sort"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        private DataTable GetSortedDepartmentOrLoactionDataTable(DataTable sourceDT, string sort, int dataType)
        {
            // Orders rows by ID, then groups them. Ascending puts root rows (empty PID) first and
            // every other row after; descending puts the other rows first and the roots last. When
            // an IsLinkedID column exists, a root is included only if that column reads "true";
            // without the column every root is included. Non-root rows are always included.
            DataTable temp = this.SortPivotDataTable(sourceDT, sort, dataType);
            DataTable result = temp.Clone();
            if (sort.Equals("ASC", StringComparison.OrdinalIgnoreCase))
            {
                //先加根节点
                foreach (DataRow dr in temp.Rows)
                {
                    if (dr.Table.Columns.Contains("IsLinkedID") && dr["IsLinkedID"].ToString().Equals("true", StringComparison.OrdinalIgnoreCase)
                        || !dr.Table.Columns.Contains("IsLinkedID"))
                    {
                        if (string.IsNullOrEmpty(dr["PID"].ToString()))
                        {
                            result.ImportRow(dr);
                        }
                    }
                }
                //再加叶子
                foreach (DataRow dr in temp.Rows)
                {
                    if (!string.IsNullOrEmpty(dr["PID"].ToString()))
                    {
                        result.ImportRow(dr);
                    }
                }
            }
            else
            {
                //先加叶子
                foreach (DataRow dr in temp.Rows)
                {
                    if (!string.IsNullOrEmpty(dr["PID"].ToString()))
                    {
                        result.ImportRow(dr);
                    }
                }
                //再加根节点
                foreach (DataRow dr in temp.Rows)
                {
                    if (dr.Table.Columns.Contains("IsLinkedID") && dr["IsLinkedID"].ToString().Equals("true", StringComparison.OrdinalIgnoreCase)
                        || !dr.Table.Columns.Contains("IsLinkedID"))
                    {
                        if (string.IsNullOrEmpty(dr["PID"].ToString()))
                        {
                            result.ImportRow(dr);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 获得first和last的sort direction
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string GetSortDirection(string name)
        {
            // Returns the first sort direction of the pivot whose name equals name ignoring case,
            // or "" when none does. A matching pivot must have at least one sort entry, since
            // Sorts[0] is read directly.
            string Sort = string.Empty;

            foreach (var it in this._Pivots)
            {
                if (it.PivotName.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    Sort = it.Pivot.Sorts[0].SortDirection;
                    break;
                }
            }

            return Sort;
        }

        /// <summary>
        /// 当value为first或者是last的情况下，获得对应的first或者last的值
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="value"></param>
        /// <param name="isTree"></param>
        /// <param name="needBuildTree"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        private string GetFirstOrLastValue(DataTable dt, string value, bool isTree, bool needBuildTree,string sort)
        {
            // Resolves a @first/@last expression to an ID. GetFirstOrLastExpressResult is given
            // the last valid index and returns a position, which is then read from the tree nodes
            // or the rows. Any position outside the list gives "". Row IDs are trimmed at the end.
            // Without a tree, rows are read in the order dt already has, so the time tables are
            // passed in sorted.
            int firstOrLast = 0;
            string result = "";
            if (isTree)
            {
                if (dt.Columns.Contains("PID"))
                {
                    // Tree mode works only when the table has a PID column; otherwise rows are
                    // indexed in their current order.
                    // An empty table loads as no tree, which gives an empty node list.
                    TreeNode root = TreeNode.LoadFromDataTable(dt);
                    var nodes = root == null ? new List<TreeNode>() : root.GetChildren(-1);
                    // The helper is given the last valid index (count - 1) and returns the
                    // position to read. The node list is read only when that index is in range.
                    firstOrLast = DataTableProvider.FiltersHelper.GetFirstOrLastExpressResult(value, nodes.Count - 1);
                    if (firstOrLast >= 0 && firstOrLast < nodes.Count)
                    {
                        result = nodes[firstOrLast].ID;
                    }
                }
                else
                {
                    firstOrLast = DataTableProvider.FiltersHelper.GetFirstOrLastExpressResult(value, dt.Rows.Count - 1);
                     if (firstOrLast>=0 && firstOrLast < dt.Rows.Count)
                     {
                         result = dt.Rows[firstOrLast]["ID"] == null ? "" : dt.Rows[firstOrLast]["ID"].ToString().TrimEnd();
                     }
                }
            }
            else
            {
                if (needBuildTree)
                {
                    // An empty table loads as no tree, which gives an empty node list.
                    TreeNode root = TreeNode.LoadFromDataTable(dt);
                    var nodes = root == null ? new List<TreeNode>() : root.GetChildren(-1);
                    // Outside tree mode the nodes are ordered by ID ordinally and reversed for any
                    // direction other than "asc". With IDs b, a, c, a "desc" direction reads them
                    // as c, b, a.
                    nodes.Sort((TreeNode t1, TreeNode t2) =>
                    {
                        return string.Compare(t1.ID, t2.ID, StringComparison.Ordinal);
                    });
                    if (!sort.Equals("asc", StringComparison.OrdinalIgnoreCase))
                    {
                        nodes.Reverse();
                    }
                    firstOrLast = DataTableProvider.FiltersHelper.GetFirstOrLastExpressResult(value, nodes.Count - 1);
                    if (firstOrLast >= 0 && firstOrLast < nodes.Count)
                    {
                        result = nodes[firstOrLast].ID;
                    }
                }
                else
                {
                    firstOrLast = DataTableProvider.FiltersHelper.GetFirstOrLastExpressResult(value, dt.Rows.Count - 1);
                    if (firstOrLast >= 0 && firstOrLast < dt.Rows.Count)
                    {
                        result = dt.Rows[firstOrLast]["ID"] == null ? "" : dt.Rows[firstOrLast]["ID"].ToString().TrimEnd();
                    }
                    
                }
            }

            return result;
        }
        #endregion



        /// <summary>
        /// Appends the pivot's selectable rows to dt from the prepared tables; pivot names not
        /// listed below append nothing. Department and location rows carry ID, Name from
        /// Description, PID, the parent's description as PName, IsEnd when the ID has no children,
        /// and HasData false. They are then pruned with the ancestor-widened filters. Time pivots
        /// get only their ID, in ascending order.
        /// </summary>
        public void FillPivotData(DataTable dt, string pivotName)
        {
            DataRow dr = null;
            string pid = "";
            Dictionary<string, string> pidnamelkup = new Dictionary<string, string>();

            switch (pivotName.ToLower())
            {
                case "department":
                case "departmentname":
                    foreach (DataRow bdr in this._depDT.Rows)
                    {
                        dr = dt.NewRow();

                        dr["ID"] = bdr["ID"];
                        dr["Name"] = bdr["Description"];
                        dr["PID"] = bdr["PID"];
                        // Parent names are cached by PID text, so GetDescription scans the table
                        // once per distinct parent. A root's empty PID looks up the Description of
                        // a row with an empty ID, or "" when there is none.
                        pid = dr["PID"] == null ? "" : dr["PID"].ToString();
                        if (pidnamelkup.ContainsKey(pid))
                        {
                            dr["PName"] = pidnamelkup[pid];
                        }
                        else
                        {
                            pidnamelkup.Add(pid, this.GetDescription(pid, this._depDT));
                            dr["PName"] = pidnamelkup[pid];
                        }
                        // IsEnd is true when the lower-cased ID has no key in the unpruned map, so
                        // a parent whose children were all filtered out still counts as not
                        // ending.
                        if (this._depChildren.ContainsKey(bdr["ID"].ToString().ToLower()))
                        {
                            dr["IsEnd"] = false;
                        }
                        else
                        {
                            dr["IsEnd"] = true;
                        }
                        dr["HasData"] = false;
                        dt.Rows.Add(dr);
                    }
                    //filter the result
                    this.FilterPivotResult(this._depFilters2,dt);
                    this.RemoveNodesNoChildren(dt, this._depChildren);
                    break;
                // Type names list only departments with children, flattened with PID "" and IsEnd
                // false. They are pruned with the same widened department filters, and the
                // leaf-mode flattening later finds no parents among them.
                case "departmenttypename":
                    foreach (DataRow bdr in this._depDT.Rows)
                    {
                        if (this._depChildren.ContainsKey(bdr["ID"].ToString().ToLower()) && !string.IsNullOrEmpty(bdr["ID"].ToString().ToLower()))
                        {
                            dr = dt.NewRow();
                            dr["ID"] = bdr["ID"];
                            dr["Name"] = bdr["Description"];
                            dr["PID"] = "";
                            dr["HasData"] = false;
                            dr["IsEnd"] = false;
                            dt.Rows.Add(dr);
                        }
                    }
                    //filter the result
                    this.FilterPivotResult(this._depFilters2, dt);
                    break;
                case "location":
                case "locationname":
                    foreach (DataRow bdr in this._locDT.Rows)
                    {
                        dr = dt.NewRow();

                        dr["ID"] = bdr["ID"];
                        dr["Name"] = bdr["Description"];
                        dr["PID"] = bdr["PID"];
                        pid = dr["PID"] == null ? "" : dr["PID"].ToString();
                        if (pidnamelkup.ContainsKey(pid))
                        {
                            dr["PName"] = pidnamelkup[pid];
                        }
                        else
                        {
                            pidnamelkup.Add(pid, this.GetDescription(pid, this._locDT));
                            dr["PName"] = pidnamelkup[pid];
                        }
                        if (this._locChildren.ContainsKey(bdr["ID"].ToString().ToLower()))
                        {
                            dr["IsEnd"] = false;
                        }
                        else
                        {
                            dr["IsEnd"] = true;
                        }
                        dr["HasData"] = false;
                        dt.Rows.Add(dr);
                        
                    }
                    //filter the result
                    this.FilterPivotResult(this._locFilters2, dt);
                    this.RemoveNodesNoChildren(dt, this._locChildren);
                    break;
                // Time rows come from the filtered, ascending tables built in PrepareData. Name is
                // filled later by SetNameIsID, since only ID is set here.
                case "year":
                    foreach (DataRow bdr in this._yearDT.Rows)
                    {
                        dr = dt.NewRow();
                        dr["ID"] = bdr["ID"];
                        dt.Rows.Add(dr);
                    }
                    break;
                case "fiscalyear":
                    foreach (DataRow bdr in this._fiscalYearDT.Rows)
                    {
                        dr = dt.NewRow();
                        dr["ID"] = bdr["ID"];
                        dt.Rows.Add(dr);
                    }
                    break;
                case "month":
                    foreach (DataRow bdr in this._monthDT.Rows)
                    {
                        dr = dt.NewRow();
                        dr["ID"] = bdr["ID"];
                        dt.Rows.Add(dr);
                    }
                    break;
                case "fiscalmonth":
                    foreach (DataRow bdr in this._fiscalMonthDT.Rows)
                    {
                        dr = dt.NewRow();
                        dr["ID"] = bdr["ID"];
                        dt.Rows.Add(dr);
                    }
                    break;
                case "period":
                    foreach (DataRow bdr in this._periodDT.Rows)
                    {
                        dr = dt.NewRow();
                        dr["ID"] = bdr["ID"];
                        dt.Rows.Add(dr);
                    }
                    break;
                case "fiscalperiod":
                    foreach (DataRow bdr in this._fiscalPeriodDT.Rows)
                    {
                        dr = dt.NewRow();
                        dr["ID"] = bdr["ID"];
                        dt.Rows.Add(dr);
                    }
                    break;
            }
        }
    }
}
