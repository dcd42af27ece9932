/*
 * Builds a free-form grid report in which each cell holds fixed text, an aggregate over filtered
 * data-table rows, or a formula over other cells. LoadDataFromDataSource loads each accessible
 * data table, indexes the cells by spreadsheet-style position in DicCell, and caches one filtered
 * copy of a table per distinct cell filter in DTFieldCellData. DoCalculate then rebuilds pivot
 * value lists from those cached tables and narrows the tables by the chosen pivot values. It then
 * evaluates the cells through CreateCellData, which memoizes results so formulas can compute the
 * cells they reference on demand. GetConditionHashCode and CachedResultExpired decide when a
 * cached result can be reused.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FreeChartCell = FI.FIC.Contracts.DataObjects.BaseObject.FreeChartCell;
using ChartFilter = FI.FIC.Contracts.DataObjects.BaseObject.ChartFilter;
using FI.FIC.DataProviders.DataTableProvider;
using FI.FIC.DataProviders.HelpClass;
using FI.FIC.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.DataProviders.ChartItems
{
    /// <summary>
    /// 自由格式报表
    /// </summary>
    class FreeChartItem : CustomizableChartItem
    {
        //Dictionary<单元格位置,单元格>
        readonly Dictionary<string, FI.FIC.Contracts.DataObjects.BaseObject.FreeChartCell> DicCell = new Dictionary<string, FI.FIC.Contracts.DataObjects.BaseObject.FreeChartCell>();

        public FreeChartItem(BaseChartStructure data) : base(data) { }

        /// <summary>
        /// 缓存是否过期
        /// </summary>
        /// <param name="cacheTime">开始缓存时间</param>
        /// <returns></returns>
        protected override bool CachedResultExpired(DateTime cacheTime)
        {
            // With no data tables, the cached result is treated as never expiring.
            if (this.DTStructures == null || this.DTStructures.Count == 0)
            {
                return false;
            }
            else
            {
                // Tracks the shortest refresh span across the tables, in seconds, since it is
                // compared with TotalSeconds below. For example, spans of 300 and 60 give 60. If
                // every span is 0, the comparison against 0 seconds makes the result expire at
                // once.
                decimal timespan = 0.0M;
                foreach (KeyValuePair<Guid, DataTableStructure> kvp in this.DTStructures)
                {
                    if (timespan == 0.0M)
                        timespan = kvp.Value.RefreshTimeSpan;
                    else
                    {
                        if (timespan > kvp.Value.RefreshTimeSpan)
                            timespan = kvp.Value.RefreshTimeSpan;
                    }
                }

                // Both times are converted to UTC before subtracting, so local and UTC inputs are
                // compared on one clock. With a 60-second span, a result cached 59 seconds ago is
                // kept and one cached 60 seconds ago is reloaded.
                return (DateTime.Now.ToUniversalTime() - cacheTime.ToUniversalTime()).TotalSeconds >= (Double)timespan;
            }

        }

        /// <summary>
        /// 计算条件哈希值
        /// </summary>
        /// <returns></returns>
        protected override string GetConditionHashCode()
        {
            // The key text collects every input that changes the rendered result, with each part
            // on its own line, and the whole text is then hashed.
            string hashStr;
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            s.AppendLine(Args.Item.IID.ToString());

            foreach (var pivot in _Pivots)
            {
                // Pivot values are lower-cased, so selections differing only in letter case share
                // one cached result. Each value is followed by a comma, so a pivot named Region
                // with values a and b adds "Region=a,b,".
                hashStr = string.Format("{0}=", pivot.PivotName);
                foreach (string value in pivot.PivotValue.PValue)
                    hashStr += string.Format("{0},", value.ToLower());
                s.AppendLine(hashStr);
                s.AppendLine(pivot.PivotValue.MutiSelect.ToString());
            }

            // Drill-down mode, preview mode and language each change the output, so each is part
            // of the key.
            s.AppendLine(Args.IsDrilldownChart ? "yes" : "no");
            s.AppendLine(Args.IsPreview ? "yes" : "no");
            s.AppendLine(Args.LangaugeID);

            if (DTStructures != null)
            {
                // hasParam is shared across all data tables, so the user id enters the key at most
                // once, whether a system parameter or an extended table triggered it.
                bool hasParam = false;
                foreach (KeyValuePair<Guid, DataTableStructure> kvp in this.DTStructures)
                {
                    //全局过滤条件
                    var _helper = new FI.FIC.DataProviders.DataTableProvider.FiltersHelper(UserIID, new Guid(kvp.Value.IID));
                    // AnalyzeDTAndGlobalFilter must run before UserDTAndGlobalFilter is read. Each
                    // filter is then flattened into one line made of its brackets, column,
                    // operator, value and join word.
                    _helper.AnalyzeDTAndGlobalFilter();
                    foreach (ChartFilter _filter in _helper.UserDTAndGlobalFilter)
                    {
                        hashStr = _filter.LeftChar + _filter.ColumnName + _filter.OperationString + _filter.FilterValue + _filter.RightChar + _filter.JoinChar;
                        s.AppendLine(hashStr);
                    }

                    if (!hasParam && kvp.Value != null)//需要考虑解析数据源后产生的新的数据表,SQLDataProvider设置数据表参数含有SysParams参数的问题
                    {
                        if (kvp.Value.TableParams != null)
                        {
                            foreach (TableParams tp in kvp.Value.TableParams)
                            {
                                // A table parameter whose default value mentions any of these five
                                // system parameters makes the user id part of the key. Parameters
                                // mentioning none of them are skipped, and the first match ends
                                // the scan.
                                if (tp.ParaDefValue.IndexOf(SysParam.CUserID.ToString(), StringComparison.OrdinalIgnoreCase) < 0
                                    && tp.ParaDefValue.IndexOf(SysParam.CUserIID.ToString(), StringComparison.OrdinalIgnoreCase) < 0
                                    && tp.ParaDefValue.IndexOf(SysParam.CUserName.ToString(), StringComparison.OrdinalIgnoreCase) < 0
                                    && tp.ParaDefValue.IndexOf(SysParam.USERTODAY.ToString(), StringComparison.OrdinalIgnoreCase) < 0
                                    && tp.ParaDefValue.IndexOf(SysParam.UserMonthStart.ToString(), StringComparison.OrdinalIgnoreCase) < 0)
                                {
                                    continue;
                                }
                                s.AppendLine(UserIID.ToString());
                                hasParam = true;
                                break;
                            }
                        }
                    }

                    // Global filter values enter the key only for a non-empty user id whose user
                    // is neither admin nor super admin. The value is appended for every related
                    // table the helper lists.
                    if (UserIID != Guid.Empty)
                    {
                        //检查全局过滤条件
                        if (UserManager.GetUser(UserIID.ToString()).UserIsAdminOrSuperAdmin == false)
                        {
                            if (_helper.ListAllReationDataTableIID.Count > 0)
                            {
                                foreach (var t in _helper.ListAllReationDataTableIID)
                                {
                                    s.Append(FI.FIC.DataProviders.DataTableProvider.FiltersHelper.GetUserGlobalFilterValue(t, UserIID));
                                }
                            }
                        }
                    }

                    //扩展数据表与用户相关
                    if (!hasParam)
                    {
                        // An embedded extended table, or a structure that contains one, also makes
                        // the result depend on the user. The user id is therefore appended unless
                        // a parameter already added it.
                        if ((kvp.Value.EmbedDataTable != null && FICUtility.IsExtendDataTableExceptExcel(kvp.Value.EmbedDataTable.IID)) || FICUtility.ContainExtendDT(kvp.Value))
                        {
                            s.AppendLine(UserIID.ToString());
                            hasParam = true;
                        }
                    }
                }

            }
            // The hex SHA-256 of the UTF-8 key text is the condition hash, so identical inputs
            // always give identical hashes.
            return Zenlanix.FIUtility.ToHex(Zenlanix.Security.SecurityHelper.ComputeSHA256(System.Text.Encoding.UTF8.GetBytes(s.ToString())));
        }

        /// <summary>
        /// Cache of filtered tables keyed "tableIID@filterKey", where the filter key comes from
        /// GetCellFilterKey. Cells with the same table and filter key share one entry. Entries are
        /// filled in LoadDataFromDataSource and replaced by pivot-filtered copies in DoCalculate.
        /// </summary>
        private readonly Dictionary<string, DataTable> DTFieldCellData = new Dictionary<string, DataTable>();

        /// <summary>
        /// 加载数据表数据
        /// </summary>
        /// <param name="resultData">返回数据</param>
        /// <returns>数据表加载结果</returns>
        protected override DataTableProvider.DataTableResult LoadDataFromDataSource(ChartResultData resultData)
        {
            // Holds the result of the last table loaded, which is what the method returns. It
            // stays null when no table is accessible.
            DataTableProvider.DataTableResult dataTableResult = null;

            foreach (var ds in DTStructures)
            {
                // Tables without a filter helper, or whose helper denies access, are skipped, so
                // their entries in DTFieldNameData are not updated in this pass.
                if (_filterHelpers.ContainsKey(ds.Key) && _filterHelpers[ds.Key].CanAccessThisDT)
                {
                    // The provider is disposed at the end of each table's block.
                    using (var fProvider = FI.FIC.DataProviders.DataTableProvider.FDataTableProvider.Create(ds.Value, UserIID))
                    {
                        fProvider.ChartIID = new Guid(Data.IID);

                        //数据表格式化参数格式化
                        if (FormatedParameter != null)
                        {
                            // Each formatted parameter must pass validation, and the first failing
                            // one aborts the whole load with an exception. Valid values are copied
                            // only onto parameters the provider already exposes.
                            foreach (var para in FormatedParameter.Parameters)
                            {
                                if (para.DataValidate)
                                {
                                    if (fProvider[para.ID] != null)
                                    {
                                        fProvider[para.ID].Value = para.Value;
                                    }

                                }
                                else
                                {
                                    throw FIError.Exception(0x65071010u, "VALRITRA_Exception_E0X65071010");
                                }

                            }
                            if (FormatedParameter.Filter != null)
                            {
                                // The formatted filter joins the provider's filter items before
                                // LoadData, so it applies to the rows loaded.
                                fProvider.DatatableFilter.Items.Add(FormatedParameter.Filter);
                            }
                        }

                        initExtendDataTableProviderOtherArgs(fProvider, ds.Value);
                        dataTableResult = fProvider.LoadData(ds.Value.IsFifrsDT || Args.RefreshDataImmediate, -1, false);
                        // Only this one error code is copied onto resultData; any other code in
                        // the table result is not passed on here.
                        if (dataTableResult.ErrorCode == 0x65028020u)
                        {
                            resultData.ErrorCode = dataTableResult.ErrorCode;
                        }
                        DataTable dt = dataTableResult.Data;
                        // Only keys already present in DTFieldNameData receive the loaded table.
                        // The per-cell lookup by table IID therefore relies on that dictionary
                        // already holding each table key.
                        if (DTFieldNameData.ContainsKey(ds.Key))
                            DTFieldNameData[ds.Key] = dt;

                        // LastDataLoadTime keeps the earliest refresh time among the loaded
                        // tables. For example, tables refreshed at 10:05 and 10:00 leave 10:00.
                        if (this.LastDataLoadTime == DateTime.MinValue)
                            LastDataLoadTime = dataTableResult.RefreshTime;
                        else
                            LastDataLoadTime = (LastDataLoadTime > dataTableResult.RefreshTime) ? dataTableResult.RefreshTime : LastDataLoadTime;

                    }
                }
            }

            // When no table loaded, the current time is used so the value is not left at MinValue.
            if (LastDataLoadTime == DateTime.MinValue)
                LastDataLoadTime = DateTime.Now;

            foreach (FI.FIC.Contracts.DataObjects.BaseObject.FreeChartCell cell in this.Data.FCells)
            {
                FormulaParser fp = new FormulaParser();
                // The key is the letter form of the 1-based column index followed by the 1-based
                // row number, the same form formula references resolve to in CreateCellData. Two
                // cells at one position make Add throw.
                string key = fp.IndexToLetter(cell.ColumnIndex + 1) + (cell.RowIndex + 1).ToString();
                DicCell.Add(key, cell);
            }

            //取数据表数据
            foreach (var kvp in DicCell)
            {
                // Only data-item cells need a filtered table. CellValue is split as
                // "tableIID.column", and a first part that is not a Guid throws here, whereas
                // CreateCellData uses TryParse.
                if (kvp.Value.CellType == FreeChartCellType.DataItem)
                {
                    var dtInfos = kvp.Value.CellValue.Split('.');
                    Guid dtIID = new Guid(dtInfos[0]);
                    GetDataTableByFilter(kvp.Value, dtInfos, dtIID);
                }
            }

            return dataTableResult;
        }

        /// <summary>
        /// 数据计算
        /// </summary>
        /// <param name="resultData">返回数据</param>
        protected override void DoCalculate(ChartResultData resultData)
        {

            //处理pivot中useally
            foreach (PivotInfo p in this._pivotsFromDataTable)
            {
                // Value lists for data-table pivots are rebuilt from the distinct values found in
                // the cached cell tables, replacing the rows held before.
                DataTable dt = GetPivotResutTable(p);
                p.PivotResult.Table.Clear();
                foreach (DataRow dr in dt.Rows)
                {
                    p.PivotResult.Table.ImportRow(dr);
                }

                // A first value containing "@first" or "@last" is replaced by the ID at the row
                // index that GetFirstOrLastExpressResult picks, given the last row index. With no
                // rows, the value becomes empty. "@all" is left unchanged.
                if (p.PivotValue.PValue.Count > 0)
                {
                    string value = p.PivotValue.PValue[0];
                    if (!value.Equals("@all"))
                    {
                        if (value.IndexOf("@first", StringComparison.OrdinalIgnoreCase) >= 0 || value.IndexOf("@last", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            if (p.PivotResult.Table.Rows.Count > 0)
                            {
                                int index = FI.FIC.DataProviders.DataTableProvider.FiltersHelper.GetFirstOrLastExpressResult(value, p.PivotResult.Table.Rows.Count - 1);
                                // The chosen ID has its trailing spaces trimmed before it becomes
                                // the selected value.
                                p.PivotValue.PValue[0] = p.PivotResult.Table.Rows[index]["ID"] == null ? "" : p.PivotResult.Table.Rows[index]["ID"].ToString().TrimEnd();
                            }
                            else
                            {
                                p.PivotValue.PValue[0] = "";
                            }
                        }
                    }
                }
            }


            //处理pivot中非数据表字段的透视值
            foreach (PivotInfo p in this._pivotsFromDataSource)
            {
                // Tree pivots not based on a field get their selection widened to include every
                // descendant, so the table filtering below also matches child rows. PValue is
                // later reset from Values when Values is set.
                if (p.Pivot.IsFieldPivot != 1 && p.Pivot.IsTree)
                {
                    p.PivotValue.PValue = GetPivotValueFromDataSource(p, null);
                }
            }

            //根据透视值过滤条件取数据
            foreach (string dtID in this.DTFieldCellData.Keys.ToList())
            {
                // ToList takes a snapshot of the keys so entries can be reassigned inside the
                // loop. The part before '@' is the table IID, and only non-field pivots on that
                // table narrow it. This step must follow the pivot value resolution above and
                // precede cell computation.
                Guid dtIID = new Guid(dtID.Split('@')[0]);
                var pivotList = _Pivots.Where(m => m.Pivot.ParamDTIID == dtIID.ToString() && m.Pivot.IsFieldPivot == 0).ToList();
                if (pivotList.Count > 0)
                {
                    DTFieldCellData[dtID] = GetDataTableByFilter(pivotList, DTFieldCellData[dtID]);
                }
            }

            // dicResult is shared by all cells, so each cell is computed once and formulas can
            // read cells computed earlier. Entries go into resultList in computation order, so
            // cells a formula references can appear before it.
            var resultList = new List<FreeChartDisplayData>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();

            foreach (var kvp in DicCell)
            {
                CreateCellData(kvp.Key, kvp.Value, dicResult, resultList);
            }
            resultData.Data = resultList.ToArray();

            //透视值计算
            resultData.PivotValues = new Dictionary<PivotValue, PivotValueResult>();
            foreach (var p in _Pivots)
            {
                if (p.Pivot.IsFieldPivot != 1 && p.Pivot.IsTree && p.PivotValue.Values != null)
                    p.PivotValue.PValue = p.PivotValue.Values;


                CalculationPivotValue pv = p.PivotValue;
                PivotValueResult pivotResult = p.PivotResult;
                // When there are more pivot values than FICParams.PivotValueMaxCount, an
                // unfiltered copy goes to AllValueTable before the main table is reduced. The two
                // DistinctPivotDataTable calls differ only in their fourth argument.
                if (pivotResult.Table.Rows.Count > FICParams.PivotValueMaxCount)
                {
                    //获取所有透视值（未筛选）
                    pivotResult.AllValueTable = pivotResult.Table.Copy();
                    DistinctPivotDataTable(pivotResult.AllValueTable, p.Pivot, pv.PValue, false, false);
                }
                DistinctPivotDataTable(pivotResult.Table, p.Pivot, pv.PValue, true, false);

                // Add throws if two pivots share the same PivotValue key.
                resultData.PivotValues.Add(pv.PivotValue, pivotResult);
            }
        }

        /// <summary>
        /// 从选择的数据源中取透视值
        /// </summary>
        /// <param name="item"></param>
        /// <param name="fromdrs"></param>
        /// <returns></returns>
        private List<string> GetPivotValueFromDataSource(PivotInfo item, DataRow[] fromdrs)
        {
            DataTable dt = item.PivotResult.Table;
            List<string> PIds = new List<string>();

            // When fromdrs is null, the pivot's current selection is expanded. In recursive calls,
            // the IDs of the child rows found one level up are used instead.
            List<string> values = fromdrs != null ? fromdrs.Select(m => m["ID"].ToString()).ToList() : item.PivotValue.PValue;
            foreach (string v in values)
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Children are found by PID, with single quotes doubled for the filter syntax,
                    // and are listed before their parent. Selecting 1 with rows (ID 2, PID 1) and
                    // (ID 3, PID 2) gives 3, 2, 1. PID links must not form a cycle, because each
                    // level recurses again.
                    var drs = dt.Select(string.Format("[PID]='{0}'", (v ?? "").Replace("'", "''")));
                    if (drs.Length > 0)
                    {
                        PIds.AddRange(GetPivotValueFromDataSource(item, drs));
                    }
                    PIds.Add(v);
                }
                else
                {
                    PIds.Add(v);
                }
            }
            // Distinct drops values reached through more than one selected parent and keeps the
            // first occurrence.
            return PIds.Distinct().ToList();
        }

        /// <summary>
        /// Collects the distinct values of the pivot's field, plus the fields of pivots related to
        /// it, from every cached cell table of the same data table. Returns them as rows whose ID
        /// and Name both hold the value, in the pivot result's schema.
        /// </summary>
        private DataTable GetPivotResutTable(PivotInfo pivotInfo)
        {
            string colName = string.Empty;
            // Clone copies only the columns, so the table starts without rows.
            DataTable dt = pivotInfo.PivotResult.Table.Clone();
            List<object> values = new List<object>();
            List<string> objs = new List<string>();
            Dictionary<string, string> pivotDTIIDColumnName = new Dictionary<string, string>();
            InitPivotDTIIDColumnName(pivotInfo, pivotDTIIDColumnName);
            foreach (string key in this.DTFieldCellData.Keys)
            {
                foreach (string dtIIDName in pivotDTIIDColumnName.Keys)
                {
                    string dtIID = dtIIDName.Split('.')[0];
                    colName = pivotDTIIDColumnName[dtIIDName];
                    // Cache keys begin with the table IID, so a case-insensitive prefix test finds
                    // every filtered variant of that table.
                    if (key.ToLower().StartsWith(dtIID.ToLower()))
                    {
                        DataTable dtFieldCellDates = DTFieldCellData[key];

                        if (dtFieldCellDates.Columns.Contains(colName))
                        {
                            // Pivot sorts apply only when exactly one table and column pair is
                            // involved. Sort fields missing from the table are dropped, and the
                            // trailing comma is cut before the sort string is set on the view.
                            if (pivotInfo.Pivot.Sorts.Count > 0 && pivotDTIIDColumnName.Count == 1)
                            {
                                string sortExpress = "";
                                foreach (var cs in pivotInfo.Pivot.Sorts)
                                {
                                    if (dtFieldCellDates.Columns.Contains(cs.SortField))
                                    {
                                        sortExpress += string.Format(" {0} {1},", cs.SortField, cs.SortDirection);
                                    }
                                }
                                if (!string.IsNullOrEmpty(sortExpress))
                                {
                                    DataView dv = DTFieldCellData[key].DefaultView;
                                    sortExpress = sortExpress.Substring(0, sortExpress.Length - 1);
                                    dv.Sort = sortExpress;
                                    dtFieldCellDates = dv.ToTable();
                                }
                            }
                            foreach (DataRow dr in dtFieldCellDates.Rows)
                            {
                                // DBNull, or an empty string in a numeric or DateTime column, is
                                // collected as the marker "@null". An empty string in other
                                // columns is kept as "". Both markers are held apart from real
                                // values so they can be placed first.
                                if (dr[colName] is DBNull || (columnTypeIsNumber(dtFieldCellDates, colName) && dr[colName].ToString() == ""))
                                {
                                    if (!objs.Contains("@null"))
                                        objs.Add("@null");
                                    continue;
                                }

                                if (dr[colName].ToString() == "")
                                {
                                    if (!objs.Contains(""))
                                        objs.Add("");
                                    continue;
                                }

                                object o = dr[colName];
                                // Contains compares with object equality, so the same value read
                                // from two cached tables is listed once.
                                if (!values.Contains(o))
                                {
                                    values.Add(o);
                                }
                            }
                        }
                    }
                }
            }
            // Values are sorted in their natural order only when the pivot defines no sorts;
            // otherwise the order of the sorted view is kept.
            if (pivotInfo.Pivot.Sorts.Count == 0)
                values.Sort();
            // Each marker is inserted at position 0, so markers end up in reverse collection
            // order. Collecting "@null" then "" yields "", "@null", followed by the values.
            if (objs.Count > 0)
            {
                foreach (string obj in objs)
                {
                    values.Insert(0, obj);
                }
            }

            foreach (var v in values)
            {
                DataRow dr = dt.NewRow();
                dr["ID"] = v;
                dr["Name"] = v;
                dt.Rows.Add(dr);
            }

            return dt;
        }

        /// <summary>
        /// 获取透视关系
        /// </summary>
        /// <param name="pivotInfo"></param>
        /// <param name="pivotDTIIDColumnName"></param>
        private void InitPivotDTIIDColumnName(PivotInfo pivotInfo, Dictionary<string, string> pivotDTIIDColumnName)
        {
            // Only field pivots on a data table (IsFieldPivot and UseDataSource both 0) contribute
            // a "tableIID.field" entry, and pivots related to this one are then added recursively.
            // Add throws if two pivots in the chain map the same table and field, and relation
            // links must not loop.
            if (pivotInfo.Pivot.IsFieldPivot == 0 && pivotInfo.Pivot.UseDataSource == 0)
            {
                pivotDTIIDColumnName.Add(string.Format("{0}.{1}", pivotInfo.Pivot.ParamDTIID.ToString(), pivotInfo.Pivot.FieldName), pivotInfo.Pivot.FieldName);
            }
            var pivots = _Pivots.Where(m => m.Pivot.PivotRelation == pivotInfo.Pivot.IID).ToList();
            if (pivots.Count > 0)
            {
                foreach (PivotInfo _pivotInfo in pivots)
                {
                    InitPivotDTIIDColumnName(_pivotInfo, pivotDTIIDColumnName);
                }
            }
        }

        /// <summary>
        /// 生成单元格数据
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        private void CreateCellData(string cellKey, FreeChartCell cell, Dictionary<string, object> dicResult, List<FreeChartDisplayData> list)
        {
            // Cells already present in dicResult are skipped. This lets formulas compute
            // referenced cells on demand without computing any cell twice.
            if (!dicResult.ContainsKey(cellKey))
            {
                switch (cell.CellType)
                {
                    case FreeChartCellType.CommonText://普通文本
                        // Text is chosen for the request's language, with the fallbacks that
                        // FindDefaultText applies.
                        string cellText = GetCommonText(Args.LangaugeID, cell);
                        dicResult.Add(cellKey, cellText);
                        list.Add(GetNewDisplayData(cell, cellText));
                        break;
                    case FreeChartCellType.DataItem://数据项
                        var dtInfos = cell.CellValue.Split('.');
                        Guid dtIID;
                        // A first part that is not a Guid yields an empty value instead of an
                        // error.
                        string dtDataValue = Guid.TryParse(dtInfos[0], out dtIID) ? GetDataByFilterCalc(cell, dtInfos, dtIID) : "";
                        dicResult.Add(cellKey, dtDataValue);
                        list.Add(GetNewDisplayData(cell, dtDataValue));
                        break;
                    case FreeChartCellType.Formula://如果是公式   
                        List<FormulaParamInfo> formulaParams;
                        string cellValue = cell.CellValue;
                        FormulaParser fp = new FormulaParser();
                        // Each parameter info returned by ParseFormulaCells with IsFormula set is
                        // resolved to a number and substituted into the formula text.
                        formulaParams = fp.ParseFormulaCells(cellValue);
                        // Placeholder while this cell is being computed.
                        dicResult[cellKey] = 0m;
                        //解析该单元格内含有的字符
                        //每一个字符的所有值直接先缓存起来
                        //之后根据最终之前替换掉
                        foreach (FormulaParamInfo info in formulaParams)
                        {
                            if (info.IsFormula)
                            {
                                // References are converted to the same letter-plus-row key form
                                // used by DicCell.
                                string loc = fp.IndexToLetter(info.ColumnIndex + 1) + (info.RowIndex + 1).ToString();
                                if (!dicResult.ContainsKey(loc))
                                {
                                    // A reference to a position without a cell counts as 0.
                                    if (!DicCell.ContainsKey(loc))
                                    {
                                        info.Value = 0;
                                    }
                                    else
                                    {
                                        // A formula that refers back to itself, directly or
                                        // through other cells, reads the placeholder 0 stored
                                        // in dicResult while its computation is still running.
                                        CreateCellData(loc, DicCell[loc], dicResult, list);
                                        decimal temp = 0;
                                        // Results that are not numeric, such as ordinary text
                                        // cells, become 0, because TryParse sets temp to 0 on
                                        // failure.
                                        decimal.TryParse(dicResult[loc].ToString(), out temp);
                                        info.Value = temp;
                                    }
                                }
                                else
                                {
                                    decimal temp = 0;
                                    decimal.TryParse(dicResult[loc].ToString(), out temp);
                                    info.Value = temp;
                                }
                                // The reference text is replaced by its numeric value. For
                                // example, a sum of a cell holding 5 and an empty position is
                                // evaluated as 5+0.
                                cellValue = fp.ReBuildFormula(info.OriginalString, cellValue, info.Value.ToString());
                            }
                        }
                        decimal curResult = 0;
                        try
                        {
                            DataTable dt = new DataTable();
                            // DataTable.Compute evaluates the substituted text as an expression. A
                            // syntax error or a non-numeric result leaves 0, since the exception
                            // is swallowed and TryParse fails to 0.
                            decimal.TryParse(dt.Compute(cellValue, "").ToString(), out curResult);
                        }
                        catch (Exception)
                        {
                        }
                        // The final value overwrites the placeholder, so cells computed later read
                        // the real result.
                        dicResult[cellKey] = curResult;
                        list.Add(GetNewDisplayData(cell, curResult));
                        break;
                    default:
                        // An unknown cell type stops the whole calculation with an exception.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// 根据过滤条件获取数据表
        /// </summary>
        /// <param name="pviotFilter">KeyValuePair Key为过滤条件字段,Value为过滤条件值</param>
        /// <param name="dataTable">数据表</param>
        /// <returns></returns>
        private DataTable GetDataTableByFilter(List<PivotInfo> pviotFilter, DataTable dataTable)
        {
            // Without rows or applicable conditions, a full copy is returned, so the caller can
            // replace its cached entry either way.
            DataTable result = dataTable.Copy();
            if (dataTable.Rows.Count > 0)
            {
                string where = "";
                foreach (PivotInfo pitem in pviotFilter)
                {
                    string columnName = pitem.Pivot.FieldName;
                    // Pivots whose column is absent from this table, or whose selection is empty,
                    // add no condition.
                    if (dataTable.Columns.Contains(columnName) && pitem.PivotValue.PValue.Count > 0)
                    {
                        // Several values become an IN list. The values are joined with commas and
                        // split again in GetStrings, so a value containing a comma becomes two
                        // entries.
                        if (pitem.PivotValue.PValue.Count > 1)
                        {
                            where += string.Format(" [{0}] in ({1}) AND ", columnName, GetStrings(string.Join(",", pitem.PivotValue.PValue.ToArray()), columnName, dataTable.Columns));
                        }
                        else if (!pitem.PivotValue.PValue[0].Equals("@all", StringComparison.OrdinalIgnoreCase))
                        {
                            // A single "@all" adds nothing. "@null", or an empty value on a
                            // numeric or DateTime column, becomes Is null. Any other value becomes
                            // an equality with a typed literal.
                            if (pitem.PivotValue.PValue[0].Equals("@null", StringComparison.OrdinalIgnoreCase) || (string.IsNullOrEmpty(pitem.PivotValue.PValue[0]) && columnTypeIsNumber(dataTable, columnName)))
                            {
                                where += string.Format(" [{0}] Is null AND ", columnName);
                            }
                            else
                            {
                                where += string.Format(" [{0}] = {1} AND ", columnName, GetObjectByColumnName(pitem.PivotValue.PValue[0], columnName, dataTable.Columns));
                            }
                        }
                    }
                }
                // Cutting four characters removes the final "AND " and leaves a trailing space, so
                // " [Year] = 2020 AND " becomes " [Year] = 2020 ". ToTable on the filtered default
                // view returns the matching rows as a new table.
                if (!string.IsNullOrEmpty(where))
                {
                    where = where.Substring(0, where.Length - 4);
                    DataView dv = dataTable.DefaultView;
                    dv.RowFilter = where;
                    result = dv.ToTable();
                }
            }
            return result;
        }

        /// <summary>
        /// Tests the lower-cased .NET type name of the column. DateTime counts as numeric here, and
        /// a missing column gives false.
        /// </summary>
        public bool columnTypeIsNumber(DataTable dt, string columnname)
        {
            bool result = false;

            if (dt.Columns.Contains(columnname))
            {
                switch (dt.Columns[columnname].DataType.Name.ToLower())
                {
                    case "datetime":
                    case "int16":
                    case "int32":
                    case "int64":
                    case "float":
                    case "decimal":
                    case "single":
                    case "double":
                        result = true;
                        break;
                    default:
                        result = false;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// 根据过滤条件获取数据表
        /// </summary>
        /// <param name="cell">属性格单元</param>
        private void GetDataTableByFilter(FreeChartCell cell, string[] dtInfos, Guid dtIID)
        {
            //检查该数据表是否已经取过
            string key = string.Format("{0}@{1}", dtIID, GetCellFilterKey(cell));
            // The first cell with a given table and filter key builds the entry; later cells with
            // the same key reuse it. GetCellFilterKey has already normalized this cell's filter
            // objects by this point.
            if (this.DTFieldCellData.Keys.Contains(key))
            {
                return;
            }

            string columnName = dtInfos[1];
            // The unfiltered table comes from DTFieldNameData, and a table IID absent from it
            // throws KeyNotFoundException.
            DataTable dt = DTFieldNameData[dtIID];
            DataTable result = new DataTable();
            result = dt.Clone();
            System.Text.StringBuilder setFilter = new System.Text.StringBuilder();
            bool getError = false;
            string preJoinChar = "";
            string result1 = "";

            // Sum and Avg exclude rows whose own column is null, and preJoinChar records the
            // trailing AND so it can be cut if nothing follows. For example, a Sum on Amount with
            // no filters ends as "[Amount] IS NOT NULL".
            if (cell.CellCalcType == FreeChartCellCalcType.Sum || cell.CellCalcType == FreeChartCellCalcType.Avg)
            {
                //需要考虑后面有没有操作符嵌套括号的情况例如 (( A>4  or B=6) or C is not null)
                if (dt.Columns.Contains(columnName))
                {
                    setFilter.Append(string.Format(" [{0}] IS NOT NULL AND ", columnName));
                    preJoinChar = "AND";
                }
            }



            if (cell.DataFilters != null && cell.DataFilters.Count > 0)
            {
                #region 数据过滤
                try
                {
                    // Normal filters are written first, in OrderIndex order, followed by group
                    // filters inside one outer pair of parentheses. Filters on columns absent from
                    // the table are skipped.
                    var data =
                        cell.DataFilters.Where(a => a.FilterType == EMFilterType.NomalFilter).OrderBy(a => a.OrderIndex).ToList();
                    var groupData =
                        cell.DataFilters.Where(a => a.FilterType == EMFilterType.GroupFilter).OrderBy(a => a.OrderIndex).ToList();
                    if (data.Count > 0)
                    {
                        foreach (var filter in data)
                        {
                            if (dt.Columns.Contains(filter.ColumnName))
                            {
                                string tem = string.Empty;
                                // An empty join word defaults to AND, and the default is written
                                // back onto the cell's filter object.
                                if (string.IsNullOrEmpty(filter.JoinChar))
                                {
                                    filter.JoinChar = "AND";
                                }
                                //判断过滤的 字段类型
                                if (dt.Columns[filter.ColumnName].DataType.Name.Equals("Boolean") && filter.OperationString.ToLower().IndexOf("null") <= 0 && !filter.OperationString.Trim().ToLower().Equals("=") && !filter.OperationString.Trim().ToLower().Equals("<>"))
                                {
                                    // On Boolean columns, any operator other than =, <> or a null
                                    // test becomes =. The change stays on the filter object.
                                    filter.OperationString = "=";
                                }
                                // Each filter becomes one fragment: its LeftChar, the bracketed
                                // column, the operator, a typed literal, its RightChar and its
                                // join word.
                                if (filter.OperationString.ToLower().Equals("in"))
                                {
                                    tem = string.Format(" {0} [{1}] in ( {2} ) {3} {4} ", filter.LeftChar, filter.ColumnName, GetStrings(filter.FilterValue, filter.ColumnName, dt.Columns), filter.RightChar, filter.JoinChar);
                                }
                                else if (filter.OperationString.ToLower().Equals("between"))
                                {
                                    // between needs two non-empty comma-separated bounds.
                                    // Otherwise no fragment is written and preJoinChar keeps its
                                    // earlier value.
                                    var strs = filter.FilterValue.Split(',');
                                    if (strs.Length >= 2 && strs[0] != null && !string.IsNullOrEmpty(strs[0]) && strs[1] != null && !string.IsNullOrEmpty(strs[1]))
                                    {
                                        tem = string.Format(" ( {0} [{1}] >= {2} AND [{3}] <= {4} {5} ) {6} ", filter.LeftChar, filter.ColumnName, GetStrings(strs[0], filter.ColumnName, dt.Columns), filter.ColumnName, GetStrings(strs[1], filter.ColumnName, dt.Columns), filter.RightChar, filter.JoinChar);
                                    }
                                }
                                else if (filter.OperationString.ToLower().IndexOf("null") > 0)//is null 或 is not null
                                {
                                    // A null test takes no value. The IndexOf > 0 test matches
                                    // operators such as "is null" and "is not null", where "null"
                                    // follows other text.
                                    tem = string.Format(" {0}  [{1}] {2} {3}  {4} ", filter.LeftChar, filter.ColumnName, filter.OperationString, filter.RightChar, filter.JoinChar);
                                }
                                else
                                {
                                    tem = string.Format(" {0} [{1}] {2} {3} {4} {5} ", filter.LeftChar, filter.ColumnName, filter.OperationString, GetStrings(filter.FilterValue, filter.ColumnName, dt.Columns), filter.RightChar, filter.JoinChar);
                                }

                                // Only written fragments update preJoinChar, so it holds the join
                                // word of the last fragment written.
                                if (!string.IsNullOrEmpty(tem))
                                {
                                    preJoinChar = filter.JoinChar;
                                    setFilter.Append(tem);
                                }
                            }
                        }
                    }

                    //写分组过滤
                    if (groupData != null && groupData.Count > 0)
                    {
                        // Inside the outer group parentheses, each group filter is also wrapped in
                        // its own parentheses.
                        setFilter.Append("(");
                        foreach (var filter in groupData)
                        {
                            if (dt.Columns.Contains(filter.ColumnName))
                            {
                                string tem = string.Empty;
                                if (string.IsNullOrEmpty(filter.JoinChar))
                                {
                                    filter.JoinChar = "AND";
                                }
                                //判断过滤的 字段类型
                                if (dt.Columns[filter.ColumnName].DataType.Name.Equals("Boolean") && filter.OperationString.ToLower().IndexOf("null") <= 0 && !filter.OperationString.Trim().ToLower().Equals("=") && !filter.OperationString.Trim().ToLower().Equals("<>"))
                                {
                                    filter.OperationString = "=";
                                }
                                if (filter.OperationString.ToLower().Equals("in"))
                                {
                                    tem = string.Format(" {0} ( [{1}] in ( {2} ) ) {3} {4} ", filter.LeftChar, filter.ColumnName, GetStrings(filter.FilterValue, filter.ColumnName, dt.Columns), filter.RightChar, filter.JoinChar);
                                }
                                else if (filter.OperationString.ToLower().Equals("between"))
                                {
                                    var strs = filter.FilterValue.Split(',');
                                    if (strs.Length >= 2 && strs[0] != null && !string.IsNullOrEmpty(strs[0]) && strs[1] != null && !string.IsNullOrEmpty(strs[1]))
                                    {
                                        tem = string.Format(" ( {0} [{1}] >= {2} AND [{3}] <= {4} {5} ) {6} ", filter.LeftChar, filter.ColumnName, GetStrings(strs[0], filter.ColumnName, dt.Columns), filter.ColumnName, GetStrings(strs[1], filter.ColumnName, dt.Columns), filter.RightChar, filter.JoinChar);
                                    }
                                }
                                else if (filter.OperationString.ToLower().IndexOf("null") > 0)//is null 或 is not null
                                {
                                    tem = string.Format(" {0} ( [{1}] {2} {3} ) {4} ", filter.LeftChar, filter.ColumnName, filter.OperationString, filter.RightChar, filter.JoinChar);
                                }
                                else
                                {
                                    tem = string.Format(" {0} ( [{1}] {2} {3} {4} ) {5} ", filter.LeftChar, filter.ColumnName, filter.OperationString, GetStrings(filter.FilterValue, filter.ColumnName, dt.Columns), filter.RightChar, filter.JoinChar);
                                }

                                if (!string.IsNullOrEmpty(tem))
                                {
                                    preJoinChar = filter.JoinChar;
                                    setFilter.Append(tem);
                                }
                            }
                        }
                        setFilter.Append(")");
                    }
                    // If the text ends in the last join word, that word is cut. If it ends in ")",
                    // it is cut back to the last join word and the parenthesis is restored. For a
                    // group A = 1 AND B = 2, "( ( [A] = 1 ) AND ( [B] = 2 ) AND )" becomes "( (
                    // [A] = 1 ) AND ( [B] = 2 ))" (spaces collapsed).
                    result1 = setFilter.ToString().Trim();
                    string result1End = result1;
                    if (!string.IsNullOrEmpty(preJoinChar) && result1End.EndsWith(preJoinChar))
                    {
                        result1 = result1End.Substring(0, result1End.Length - preJoinChar.Length);
                    }
                    if (!string.IsNullOrEmpty(preJoinChar) && result1End.EndsWith(")"))
                    {
                        result1 = string.Format("{0})", result1End.Substring(0, result1End.LastIndexOf(preJoinChar)).Trim());

                    }
                    // RowFilter is set on the table's DefaultView, and ToTable copies the matching
                    // rows into a new table.
                    DataView dv = dt.DefaultView;
                    dv.RowFilter = result1;
                    result = dv.ToTable();
                }
                catch (Exception ex)
                {
                    // A filter that fails to parse or evaluate is logged, and the cell falls back
                    // to the whole table. The cell still shows a value, computed over the
                    // unfiltered rows.
                    WriteLog("Error", GetType().FullName + ".GetDataTableByFilter(FreeChartCell cell, string[] dtInfos, Guid dtIID)", ex.Message, ex.ToString());
                    getError = true;
                }
                if (getError)
                {
                    result = dt.Copy();
                }
                #endregion
            }
            else
            {

                #region 普通逻辑
                try
                {
                    // Without cell filters, only the Sum/Avg null check can be present, and an
                    // empty filter gives a full copy.
                    result1 = setFilter.ToString().Trim();
                    if (string.IsNullOrEmpty(result1))
                    {
                        result = dt.Copy();
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(preJoinChar) && result1.EndsWith(preJoinChar))
                        {
                            result1 = result1.Substring(0, result1.Length - preJoinChar.Length);
                        }
                        DataView dv = dt.DefaultView;
                        dv.RowFilter = result1;
                        result = dv.ToTable();
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("Error", GetType().FullName + ".GetDataTableByFilter(FreeChartCell cell, string[] dtInfos, Guid dtIID)", "Filter:" + result1, ex.ToString());
                    getError = true;
                }
                if (getError)
                {
                    result = dt.Copy();
                }
                #endregion
            }

            // Add cannot collide here, because the key was checked at the top.
            this.DTFieldCellData.Add(key, result);
        }

        /// <summary>
        /// 获取单元格的过滤键值
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        private string GetCellFilterKey(FreeChartCell cell)
        {
            // Sum and Avg also filter out nulls in their own column, so that column is part of the key.
            string notNullKey = (cell.CellCalcType == FreeChartCellCalcType.Sum || cell.CellCalcType == FreeChartCellCalcType.Avg) ? string.Format("{0}#", cell.CellValue) : "";
            // Here data holds the group filters in OrderIndex order, wrapped in parentheses, and
            // groupdata holds the normal filters sorted by column name. Each filter is written as
            // brackets, column, operator, value and join word with no separators. A Sum on
            // "tableIID.Amount" filtered Region = East gives "tableIID.Amount#region=eastand".
            if (cell.DataFilters != null && cell.DataFilters.Count > 0)
            {
                System.Text.StringBuilder result = new System.Text.StringBuilder();
                var data = cell.DataFilters.Where(m => m.FilterType == EMFilterType.GroupFilter).OrderBy(m => m.OrderIndex).ToList();
                var groupdata = cell.DataFilters.Where(m => m.FilterType == EMFilterType.NomalFilter).OrderBy(m => m.ColumnName).ToList();
                if (data.Count > 0)
                {
                    result.Append("(");
                    foreach (var d in data)//分组过滤条件
                    {
                        // Empty join, left and right parts are written back onto the filter
                        // objects as "and", "" and "". The filter-building code that runs after
                        // this therefore sees these defaults.
                        d.JoinChar = string.IsNullOrEmpty(d.JoinChar) ? "and" : d.JoinChar;
                        d.LeftChar = string.IsNullOrEmpty(d.LeftChar) ? "" : d.LeftChar;
                        d.RightChar = string.IsNullOrEmpty(d.RightChar) ? "" : d.RightChar;
                        result.AppendFormat("{0}{1}{2}{3}{4}{5}",
                            d.LeftChar.Trim(),
                            d.ColumnName.Trim(),
                            d.OperationString.Trim(),
                            d.FilterValue.Trim(), d.RightChar.Trim(), d.JoinChar.Trim()
                            );
                    }
                    result.Append(")");
                }
                if (groupdata.Count > 0)
                {
                    foreach (var d in groupdata)//一般性条件过滤
                    {
                        d.JoinChar = string.IsNullOrEmpty(d.JoinChar) ? "and" : d.JoinChar;
                        d.LeftChar = string.IsNullOrEmpty(d.LeftChar) ? "" : d.LeftChar;
                        d.RightChar = string.IsNullOrEmpty(d.RightChar) ? "" : d.RightChar;
                        result.AppendFormat("{0}{1}{2}{3}{4}{5}",
                            d.LeftChar.Trim(), d.ColumnName.Trim(), d.OperationString.Trim(), d.FilterValue.Trim(), d.RightChar.Trim(), d.JoinChar.Trim()
                            );
                    }
                }
                // Only the filter part is lower-cased, so filters differing only in letter case
                // share one cached table, while notNullKey keeps its case.
                return notNullKey + result.ToString().ToLower();
            }
            else
            {
                // Cells without filters share the key "empty", and therefore one table, unless
                // Sum or Avg adds its column.
                return notNullKey + "empty";
            }
        }

        private string GetDataByFilterCalc(FreeChartCell cell, string[] dtInfos, Guid dtIID)
        {
            string result = string.Empty;
            string cloumnName = dtInfos[1];
            var filter = string.Format("{0}@{1}", dtIID, GetCellFilterKey(cell));
            // Looks up the entry built for this cell in LoadDataFromDataSource using the same key.
            // By now DoCalculate may have narrowed it by pivot values.
            DataTable dt = this.DTFieldCellData[filter];
            if (dt.Columns.Contains(cloumnName))
            {
                try
                {
                    // Any exception during calculation is swallowed and leaves an empty result. A
                    // column missing from the table also gives an empty result.
                    switch (cell.CellCalcType)
                    {
                        case FreeChartCellCalcType.StaticValue://静态值
                            // StaticValue takes the first row remaining after filtering, so row
                            // order decides the value.
                            result = dt.Rows.Count > 0 ? dt.Rows[0][cloumnName].ToString() : string.Empty;
                            break;
                        case FreeChartCellCalcType.Sum://合计
                            // Sum and Avg use DataTable.Compute over all remaining rows, whose
                            // nulls the IS NOT NULL filter already removed. An empty table yields
                            // DBNull, whose text is empty.
                            result = dt.Compute(string.Format("Sum({0})", cloumnName), "").ToString();
                            break;
                        case FreeChartCellCalcType.Avg://平均值
                            result = dt.Compute(string.Format("Avg({0})", cloumnName), "").ToString();
                            break;
                        case FreeChartCellCalcType.Count://计数
                            // Count counts the filtered rows, including rows whose column is null.
                            result = dt.Rows.Count.ToString();
                            break;
                        case FreeChartCellCalcType.LatestValue:
                            if (dt.Rows.Count > 0)
                            {
                                // LatestValue and OldestValue take the largest and smallest
                                // non-null value by the column's own ordering. For example, 3,
                                // null and 7 give 7 and 3.
                                var row = dt.AsEnumerable().Where(dr => dr[cloumnName] != DBNull.Value).OrderByDescending(dr => dr[cloumnName]).FirstOrDefault();
                                if (row != null)
                                {
                                    result = row[cloumnName].ToString();
                                }
                            }
                            break;
                        case FreeChartCellCalcType.OldestValue:
                            if (dt.Rows.Count > 0)
                            {
                                DataRow row = dt.AsEnumerable().Where(dr => dr[cloumnName] != DBNull.Value).OrderBy(dr => dr[cloumnName]).FirstOrDefault();
                                if (row != null)
                                {
                                    result = row[cloumnName].ToString();
                                }
                            }
                            break;
                        default:
                            result = string.Empty;
                            break;
                    }
                }
                catch { }
            }
            return result;
        }

        /// <summary>
        /// 根据数据库类型不同,对特殊的字符进行特殊处理
        /// </summary>
        /// <param name="str">要处理的字符</param>
        /// <returns>处理完成后的字符</returns>
        public static string GetStrings(string str, string columnName, DataColumnCollection cloumns)
        {
            // Each comma-separated part becomes a literal for the column's type, and the parts are
            // rejoined with commas. "1,2" gives 1,2 on an Int32 column and '1','2' on a string
            // column.
            string result = string.Empty;
            string[] values = str.Split(',');
            if (values.Length != 0)
            {
                foreach (string value in values)
                {
                    object v = GetObjectByColumnName(value, columnName, cloumns);
                    result += string.Format("{0},", v);
                }

                // Split returns at least one element, so the result here always ends with a comma
                // to cut.
                result = result.Substring(0, result.Length - 1);
                return result;
            }
            return str;
        }

        /// <summary>
        /// 根据字段取值样式定义
        /// </summary>
        /// <param name="defaultValue"></param>
        /// <param name="columnName"></param>
        /// <param name="cloumns"></param>
        /// <returns></returns>
        public static object GetObjectByColumnName(string defaultValue, string columnName, DataColumnCollection cloumns)
        {
            // Single quotes are doubled so the text stays one literal in a filter expression: it's
            // becomes 'it''s'.
            string escapedValue = defaultValue == null ? null : defaultValue.Replace("'", "''");
            object result = string.Format("'{0}'", escapedValue);
            if (cloumns.Contains(columnName))
            {
                // If parsing fails, the quoted text set above is returned. DateTime and decimal
                // parsing use the current culture.
                try
                {
                    // Typed columns get typed literals: Boolean as a bool, DateTime between #
                    // signs with millisecond precision, and integer, Decimal and Double as a
                    // decimal. Other types, including Single, stay quoted.
                    switch (cloumns[columnName].DataType.Name)
                    {
                        case "Boolean":
                            result = bool.Parse(defaultValue);
                            break;
                        case "DateTime":
                            result = string.Format("#{0}#", DateTime.Parse(defaultValue).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                            break;
                        case "Decimal":
                        case "Int16":
                        case "Int32":
                        case "Int64":
                        case "Double":
                            result = decimal.Parse(defaultValue);
                            break;
                        default:
                            result = string.Format("'{0}'", escapedValue);
                            break;
                    }
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Display entries carry the cell's position and IID together with the computed value. That
        /// value is text for text and data-item cells and a decimal for formulas.
        /// </summary>
        private FreeChartDisplayData GetNewDisplayData(FreeChartCell cell, object data)
        {
            return new FreeChartDisplayData()
            {
                ColumnIndex = cell.ColumnIndex,
                RowIndex = cell.RowIndex,
                CellIID = cell.IID,
                Data = data
            };
        }

        /// <summary>
        /// Uses the request language first, then the default language code from FICUtility.
        /// </summary>
        private string GetCommonText(string languageCode, FreeChartCell cell)
        {
            return FindDefaultText(cell.Languages, languageCode, FICUtility.DefaultLanguageCode);
        }


        /// <summary>
        /// Returns the entry for languageCode; failing that, the default-language entry; failing
        /// that, the first entry. Returns empty when the list is null or empty. With entries en
        /// "Hi" and de "Hallo", asking for fr with default en gives "Hi".
        /// </summary>
        public string FindDefaultText(List<FreeChartCellLanguage> list, string languageCode, string defaultCode)
        {
            string result = string.Empty;
            string curResult = string.Empty;
            if (list != null)
            {
                foreach (var l in list)
                {
                    // result is still empty at every check before the break, so the last
                    // default-language entry seen before a match is the one kept.
                    if (l.LanguageCode.Equals(defaultCode) && string.IsNullOrEmpty(result))
                    {
                        curResult = l.CellValue;
                    }
                    if (l.LanguageCode.Equals(languageCode))
                    {
                        result = l.CellValue;
                        break;
                    }
                }
            }
            // A matching entry with an empty value also falls through to the default, because
            // emptiness is tested rather than whether a match was found.
            if (string.IsNullOrEmpty(result))
            {
                if (string.IsNullOrEmpty(curResult))
                {
                    curResult = list != null && list.Count > 0 ? list[0].CellValue : "";
                }
                result = curResult;
            }
            return result;
        }
    }
}
